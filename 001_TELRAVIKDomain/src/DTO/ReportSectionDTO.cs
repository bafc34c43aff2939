/*
 * Carries one report section: its type, display name and whether it is selected.
 */
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.DTO
{
    public class ReportSectionDTO
    {
        public ReportSectionTypeEnum ReportSectionType { get; set; }
        public bool IsSelected { get; set; }
        public string Name { get; set; }
    }
}
