/*
 * Gives access to number formatting that depends on culture: the current thread's culture, a
 * culture given by name, or en-US as a fixed default. It also supplies a format string that avoids
 * scientific notation and counts the digits after the current decimal separator.
 * SetPrecisionDoubleConvertStringValue replaces the current culture with a copy whose currency
 * negative pattern is changed.
 */
using System;
using System.Globalization;
using System.Threading;

namespace TELRAVIK.Infrastructure.Culture
{
    public static class CultureInfoUtil
    {
        public static NumberFormatInfo NumberFormat()
        {
            return Thread.CurrentThread.CurrentCulture.NumberFormat;
        }

        public static IFormatProvider GetProvider()
        {
            return Thread.CurrentThread.CurrentCulture;
        }

        public static NumberFormatInfo NumberFormat(string culture)
        {
            return CultureInfoUtil.GetProvider(culture).NumberFormat;
        }

        /// <summary>
        /// GetCultureInfo returns a cached read-only culture and throws CultureNotFoundException
        /// for an unknown name.
        /// </summary>
        public static CultureInfo GetProvider(string culture)
        {
            return CultureInfo.GetCultureInfo(culture);
        }

        public static NumberFormatInfo NumberFormatDefault()
        {
            return CultureInfoUtil.NumberFormat("en-US");
        }

        public static CultureInfo GetProviderDefault()
        {
            return CultureInfoUtil.GetProvider("en-US");
        }

        /// <summary>
        /// Used with string.Format: the pattern prints up to ten fractional digits and drops
        /// trailing zeros, so 1E-05 prints as 0.00001.
        /// </summary>
        public static string FormatToStringWithoutScientificNotation()
        {
            return "{0:0.##########}";
        }

        public static void SetPrecisionDoubleConvertStringValue(int value)
        {
            // CreateSpecificCulture returns a writable copy, which is needed because the current
            // culture may be read-only; the assignment affects only the current thread.
            CultureInfo ci = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name);
            ci.NumberFormat.CurrencyNegativePattern = value;
            CultureInfo.CurrentCulture = ci;
        }

        /// <summary>
        /// Get the number of decimals based on the value
        /// </summary>
        public static int GetNumberOfDecimals(string value)
        {
            int decimalQuantity = 0;

            if (!Convert.ConvertUtil.IsValidDouble(value))
                return decimalQuantity;

            char[] delimiter = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray();

            // The value is split into at most two parts. With "," as separator, "12,345" gives
            // "12" and "345", so 3 is returned; a value with no separator, or one rejected by
            // IsValidDouble, gives 0.
            String[] sDouble = value.Split(delimiter, 2);

            if (sDouble.Length == 2)
            {
                decimalQuantity = sDouble[1].Length;
            }

            return decimalQuantity;
        }

    }
}
