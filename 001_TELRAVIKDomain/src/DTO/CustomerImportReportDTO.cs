/*
 * An import report type bound to Customer that adds nothing to BaseImportReportDTO.
 */
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.DTO
{
    public class CustomerImportReportDTO : BaseImportReportDTO<Customer>
    {
        public CustomerImportReportDTO()
        {
        }
    }
}
