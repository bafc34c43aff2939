/*
 * Declares the ration counterpart: Restriction objects keyed by int for a ProfileEnum and
 * RationFormulationn, and an export list of RestrictionRationDefaultImportDTO.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Data.SQLite;

    public interface IRestrictionRationDefaultRepository
    {
        IDictionary<int, Restriction> List(ProfileEnum profile, RationFormulationn rationFormulationn);

        List<RestrictionRationDefaultImportDTO> GetRestrictionRationDefaultExport();
    }
}
