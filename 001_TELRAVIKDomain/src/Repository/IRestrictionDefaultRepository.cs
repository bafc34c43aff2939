/*
 * Declares an update from a list of RestrictionDefaultImportDTO and a read of all entries into
 * one.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;

    public interface IRestrictionDefaultRepository
    {
        void UpdateRestrictions(List<RestrictionDefaultImportDTO> restrictions);

        List<RestrictionDefaultImportDTO> GetAll();
    }
}
