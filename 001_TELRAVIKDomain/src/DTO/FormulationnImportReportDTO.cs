using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Import report typed to Formulationn. All of its behaviour comes from the base report.
    /// </summary>
    public class FormulationnImportReportDTO : BaseImportReportDTO<Formulationn>
    {
        public FormulationnImportReportDTO()
        {
        }
    }
}
