/*
 * Declares optimization: constraint strings from an OptimizationRestrictionDTO, an objective
 * function string from an OptimizationObjectiveDTO, and Optimize over an OptimizationDTO for a
 * FormulationnEnum.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Enums;
    using System.Collections.Generic;

    public interface IOptimizationService
    {
        ICollection<string> PrepareConstraint(OptimizationRestrictionDTO restrictions);

        string PrepareObjectiveFunction(OptimizationObjectiveDTO objective);

        void Optimize(OptimizationDTO optimization, FormulationnEnum formulationn);
    }
}
