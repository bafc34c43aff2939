/*
 * Declares one call that returns report sections keyed by ReportSectionTypeEnum for a
 * Formulationn.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;

    public interface IPDFService
    {
        IDictionary<ReportSectionTypeEnum, ReportSectionDTO> GetSections(Formulationn formulationn);
    }
}
