/*
 * Regex checks for e-mail addresses, whole numbers of up to six digits and numbers in the current
 * culture's format. ValidDouble builds its pattern on each call from the culture's decimal and
 * group separators and a digit count, which defaults to 6.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TELRAVIK.Infrastructure.Validation
{
    public static class ValidationUtil
    {
        public static bool ValidEmail(string email)
        {
            if (email == null)
                return false;
            Regex reg = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
            return reg.Match(email).Success;
        }

        public static bool ValidDouble(string value)
        {
            return ValidDouble(value, 6);
        }

        public static bool ValidDouble(string value, int decimalQuantity)
        {
            if (value == null)
                return false;

            var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            var groupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;

            // Only "." needs escaping; other separators, such as "," or a non-breaking space, are
            // already literal in a regex.
            if (decimalSeparator == ".")
                decimalSeparator = @"\.";

            if (groupSeparator == ".")
                groupSeparator = @"\.";

            StringBuilder stringRegex = new StringBuilder();

            // The pattern has three alternatives. Form 1 is an optional 1-2 digits with a group
            // separator, then 1-3 digits, the decimal separator and up to decimalQuantity+1
            // decimals. Form 2 is an optional 1-3 digits with a group separator, then up to
            // decimalQuantity digits, the decimal separator and 1-2 decimals. Form 3 is digits
            // only, up to decimalQuantity+6 of them. With en-US and 6, "1,234.5678901",
            // "123,456789.12" and "123456789012" match forms 1, 2 and 3 in turn, while "-1" and ""
            // fail.
            stringRegex.Append(@"^((\d{1,2}");
            stringRegex.Append($"{groupSeparator}");
            stringRegex.Append(@")?\d{1,3}");

            //XXX.XX

            //Separador decimal
            stringRegex.Append($"{decimalSeparator}");
            stringRegex.Append(@"\d{1,");
            stringRegex.Append(decimalQuantity + 1);
            stringRegex.Append("}");

            //XX.XXX,XX
            stringRegex.Append(@")$|^((\d{1,3}");
            stringRegex.Append($"{groupSeparator}");
            stringRegex.Append(@")?\d{1,");
            stringRegex.Append(decimalQuantity);
            stringRegex.Append("}");

            //Separador decimal
            stringRegex.Append($"{decimalSeparator}");
            stringRegex.Append(@"\d{1,2})$|^(\d{1,");
            stringRegex.Append(decimalQuantity + 6);
            stringRegex.Append("})$");

            Regex reg = new Regex(stringRegex.ToString());
            return reg.Match(value).Success;
        }

        public static bool ValidInt(string value)
        {
            if (value == null)
                return false;

            // Accepts 1 to 6 digits with no sign, so "-5" and "1234567" both fail.
            Regex reg = new Regex(@"^(\d{1,6})$");
            return reg.Match(value).Success;
        }
    }
}
