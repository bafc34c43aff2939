/*
 * Declares the supplement counterpart: Restriction objects keyed by int for a ProfileEnum and
 * SupplementFormulationn, plus an export of RestrictionSupplementDefaultImportDTO.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Data.SQLite;

    public interface IRestrictionSupplementDefaultRepository
    {
        IDictionary<int, Restriction> List(ProfileEnum profile, SupplementFormulationn supplementFormulationn);

        List<RestrictionSupplementDefaultImportDTO> GetRestrictionSupplementDefaultExport();
    }
}
