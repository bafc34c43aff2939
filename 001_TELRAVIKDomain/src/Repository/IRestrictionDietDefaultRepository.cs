/*
 * Declares reads of restrictions for a ProfileEnum, returned as Restriction objects keyed by int,
 * for a DietFormulationn or a ConsolidatedDietFormulationn, plus an export as import DTOs.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Data.SQLite;

    public interface IRestrictionDietDefaultRepository
    {
        IDictionary<int, Restriction> List(ProfileEnum profile, DietFormulationn dietFormulationn);

        IDictionary<int, Restriction> List(ProfileEnum profile, ConsolidatedDietFormulationn consolidatedDietFormulationn);

        List<RestrictionDietDefaultImportDTO> GetRestrictionDietDefaultExport();
    }
}
