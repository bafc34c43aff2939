/*
 * Declares file export and import of default restrictions by file name, a read of all entries, and
 * updates from a DTO list, optionally with a NutritionalRestrictionsUpdate.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    public interface IRestrictionDefaultService
    {
        void Export(string fileName);

        void Import(string filename);

        void UpdateRestrictions(List<RestrictionDefaultImportDTO> restrictions);

        void UpdateRestrictions(List<RestrictionDefaultImportDTO> restrictions, NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate);

        List<RestrictionDefaultImportDTO> GetAll();
    }
}
