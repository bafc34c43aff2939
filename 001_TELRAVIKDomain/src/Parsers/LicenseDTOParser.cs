/*
 * Wraps License models in LicenseDTO objects, singly or for a collection. A null collection yields
 * an empty list, and the collection version builds each DTO directly instead of calling the single
 * Parse.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Parsers
{
    public class LicenseDTOParser
    {
        public static LicenseDTO Parse(License license)
        {
            return new LicenseDTO(license);
        }

        public static ICollection<LicenseDTO> Parse(ICollection<License> list)
        {
            ICollection<LicenseDTO> lstDto = new List<LicenseDTO>();

            if (list != null)
            {
                foreach (License item in list)
                {
                    LicenseDTO dto = new LicenseDTO(item);
                    lstDto.Add(dto);
                }
            }

            return lstDto;
        }
    }
}
