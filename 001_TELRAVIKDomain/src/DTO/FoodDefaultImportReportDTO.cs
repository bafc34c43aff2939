using Resources.Languages;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Result of a food library CSV import. Error is keyed by the CSV row index and starts
    /// empty, never null.
    /// </summary>
    public class FoodDefaultImportReportDTO
    {
        public FoodDefaultImportReportDTO()
        {
            Error = new Dictionary<int, ErrorReportDTO<Food>>();
        }

        public IDictionary<int, ErrorReportDTO<Food>> Error { get; set; }

        /// <summary>
        /// Without errors, the library-updated text. Otherwise the not-updated text followed by
        /// one line per failing row, in row order: "row - food name: message" (the name is left
        /// out when the row gave no food).
        /// </summary>
        public string ShowMessage()
        {
            if (Error == null || Error.Count == 0)
            {
                return StringsWords.UpdatedVersionFoodBanc;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(StringsWords.NotUpdateFoodBanc);
            sb.Append(Environment.NewLine);
            foreach (var error in Error.OrderBy(e => e.Key))
            {
                sb.Append(Environment.NewLine);
                sb.Append(error.Key);
                if (error.Value != null && error.Value.Model != null && !string.IsNullOrWhiteSpace(error.Value.Model.Name))
                {
                    sb.AppendFormat(" - {0}", error.Value.Model.Name);
                }
                sb.AppendFormat(": {0}", error.Value != null ? error.Value.ExceptionMessage : StringsWords.ErrorInternal);
            }

            return sb.ToString();
        }
    }
}
