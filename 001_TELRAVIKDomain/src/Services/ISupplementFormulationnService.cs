/*
 * Declares supplement formulation management: create, update, delete by id, search, and Formulate
 * with clearMixer and isValidated flags.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;

    public interface ISupplementFormulationnService
    {
        void Create(SupplementFormulationn supplementFormulationn);

        void Update(SupplementFormulationn supplementFormulationn);

        void Delete(int id);

        ICollection<SupplementFormulationn> List(string search);

        /// <summary>
        /// Returns strings keyed by int for a category and period; GetProductType takes the same
        /// period and category together with an int consumption.
        /// </summary>
        IDictionary<int, string> GetConsumption(SupplementCategoryEnum supplementCategory, PeriodFormulationnEnum period);

        SupplementProductTypeEnum GetProductType(PeriodFormulationnEnum periodFormulation, SupplementCategoryEnum supplementCategory, int consumption);

        void Formulate(SupplementFormulationn supplementFormulationn, bool clearMixer, bool isValidated);
    }
}
