/*
 * Helpers for building CSV text: WriteColumn wraps one value in double quotes and appends the
 * separator, and the getters return the list, group and decimal separators of the current culture,
 * so the output follows the user's regional settings.
 */
using System.Globalization;

namespace TELRAVIK.Infrastructure.CSV
{
    public static class CSVUtil
    {
        /// <summary>
        ///Write a string value followed by a separator, surrounded by delimiters  
        /// </summary>
        public static string WriteColumn(string column, string separator)
        {
            string finalString = null;

            // A null value becomes an empty quoted field, so a row keeps its column count; for
            // example, null with ";" gives "";.
            if (column == null)
            {
                finalString = $"\"\"{ separator}";
            }
            else
            {
                // For example, abc with "," gives "abc", so a caller builds a row by joining such
                // columns.
                finalString = $"\"{ column}\"{ separator}";
            }

            return finalString;
        }

        public static string GetListSeparatorCSV()
        {
            return CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        }

        public static string GetGroupSeparatorCSV()
        {
            return CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
        }

        public static string GetDecimalSeparatorCSV()
        {
            return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }
    }
}
