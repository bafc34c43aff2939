/*
 * Groups imported entries of type T into three string-keyed dictionaries, Success, Error and
 * Existing. The constructor creates all three empty, so they start out empty rather than null.
 */
using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Domain.DTO
{
    public class BaseImportReportDTO<T> where T : EntryModel
    {
        public BaseImportReportDTO()
        {
            Success = new Dictionary<string, T>();
            Error = new Dictionary<string, T>();
            Existing = new Dictionary<string, T>();
        }

        public IDictionary<string, T> Success { get; set; }

        public IDictionary<string, T> Error { get; set; }

        public IDictionary<string, T> Existing { get; set; }
    }
}
