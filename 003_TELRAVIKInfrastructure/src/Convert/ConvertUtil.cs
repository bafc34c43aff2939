/*
 * Converts between numeric strings and nullable int or double values and formats numbers for
 * display using the current culture's decimal and group separators. The parsers return null for
 * blank text and throw InvalidCastException when parsing fails. FormatDouble uses a scaled-integer
 * approach: it strips the separators from a standard "N" rendering, then rebuilds the text by
 * inserting a decimal separator and at most one group separator. ExcelFormatDouble validates and
 * range-checks a value before passing it to FormatDouble.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TELRAVIK.Infrastructure.Culture;

namespace TELRAVIK.Infrastructure.Convert
{
  public static class ConvertUtil
  {
    /// <summary>
    /// Blank input gives null. AllowThousands alone rejects signs, decimal points and surrounding
    /// whitespace, so "-5" or "1.5" throw InvalidCastException.
    /// </summary>
    public static int? ToInt32(string text)
    {
      if (!string.IsNullOrWhiteSpace(text))
      {
        var style = NumberStyles.AllowThousands;
        var value = 0;

        if (!int.TryParse(text, style, CultureInfoUtil.GetProvider(), out value))
        {
          throw new InvalidCastException();
        }

        return value;
      }

      return null;
    }

    /// <summary>
    /// Accepts digits, group separators and one decimal point under the CultureInfoUtil provider.
    /// Signs, exponents and whitespace make parsing fail, which throws.
    /// </summary>
    public static double? ToDouble(string text)
    {
      if (!string.IsNullOrWhiteSpace(text))
      {
        double value = 0;
        var style = NumberStyles.AllowDecimalPoint
                    | NumberStyles.AllowThousands;

        if (!double.TryParse(text, style, CultureInfoUtil.GetProvider(), out value))
        {
          throw new InvalidCastException();
        }

        return value;
      }

      return null;
    }

    public static string ToString(double? value)
    {
      return ToString(value, 2);
    }

    public static string ToString(double? value, int decimalQuantity)
    {
      if (!value.HasValue)
        return "";

      // The "n" format adds group separators and rounds to decimalQuantity places, e.g. 1234.567
      // with 2 gives "1,234.57" in an en-US culture.
      return value.Value.ToString(string.Format("n{0}", decimalQuantity));
    }

    public static string ToString(int? value)
    {
      if (!value.HasValue)
        return "";

      return value.ToString();
    }

    public static string ToString(int? value, bool useGroupSeparator)
    {
      if (!value.HasValue)
        return "";

      if (useGroupSeparator)
        return value.Value.ToString(string.Format("n{0}", 0));

      return value.ToString();
    }

    /// <summary>
    /// Leaves only the digits of a formatted number, so "1,234.50" becomes "123450", the value
    /// times ten to the power of the decimal count.
    /// </summary>
    private static string RemoveCharacters(string value)
    {
      var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
      var groupseparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
      return value.Replace(groupseparator, "").Replace(decimalSeparator, "");
    }

    public static string FormatDouble(string value)
    {
      return FormatDouble(value, 2);
    }

    /// <summary>
    /// With isNullable, text that does not parse or lies outside min..max becomes empty. Otherwise
    /// unparsable text is treated as 0.
    /// </summary>
    public static string ExcelFormatDouble(string value, int decimalQuantity, bool isNullable = false, double min = 0, double max = 999999)
    {
      if (isNullable && !IsValidDouble(value, min, max))
        value = string.Empty;
      else
      {
        double valueAux = IsValidDouble(value) ? ToDouble(value).Value : 0;

        value = valueAux.ToString(string.Format("N{0}", decimalQuantity));

        value = FormatDouble(value, decimalQuantity);
      }

      return value;
    }

    public static bool IsValidDouble(string value, double min = 0, double max = 999999)
    {
      double doubleValue = 0;

      // Text with a carriage return or space is rejected before parsing.
      if (value.Contains('\r') || value.Contains(' '))
        return false;

      bool valid = Double.TryParse(value, out doubleValue);

      bool interval = doubleValue >= min && doubleValue <= max;

      return valid && interval;
    }

    /*
     * Aplica separador de agrupamento de milhar e decimais
     * Segue formatação de acordo com configuração regional.
     */

    public static string FormatDouble(string value, int decimalQuantity)
    {
      // Example with 2 decimals: "1234.5" becomes "1,234.50" and then 123450 once the separators
      // are stripped.
      value = RemoveCharacters(ToDouble(value).Value.ToString(string.Format("N{0}", decimalQuantity)));

      double Value = System.Convert.ToDouble(value);
      
      var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
      var groupseparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;

      StringBuilder maxValue = new StringBuilder();
      StringBuilder zeroDecimalQuantity = new StringBuilder();

      // maxValue ends up as 10 followed by decimalQuantity zeros, e.g. 1000 for 2 decimals, which
      // means the real value is below 10.
      maxValue.Append("10");

      for (var i = 0; i < decimalQuantity; i++)
      {
        maxValue.Append("0");
        zeroDecimalQuantity.Append("0");
      }

      if (Value < System.Convert.ToInt32(maxValue.ToString()))
        value = Value.ToString($"0\\{decimalSeparator}{zeroDecimalQuantity}");
      else
      {
        value = Value.ToString();

        // Raising the bound by 100 separates values below 1000 (e.g. 12345 becomes "123.45") from
        // larger ones, which get a group separator.
        for (var i = 0; i < 2; i++)
          maxValue.Append("0");

        if (Value < System.Convert.ToInt32(maxValue.ToString()))
          value = $"{value.Substring(0, value.Length - decimalQuantity)}{decimalSeparator}{value.Substring(value.Length - decimalQuantity, decimalQuantity)}";
        else
          value = $"{value.Substring(0, value.Length - (3 + decimalQuantity))}{groupseparator}{value.Substring(value.Length - (3 + decimalQuantity), 3)}{decimalSeparator}{value.Substring(value.Length - decimalQuantity, decimalQuantity)}";
      }

      return value;
    }

    public static string FormatInt(string value)
    {
      var groupseparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
      value = RemoveCharacters(value);

      // Inserts a separator every three digits counting from the right, e.g. "1234567" gives
      // "1,234,567".
      if (System.Convert.ToDouble(value) > 999)
        for (var pos = value.Length - 3; pos > 0; pos -= 3)
          value = value.Insert(pos, groupseparator);

      return value;
    }

    /// <summary>
    /// Trunca valor para quantidade de casas decimais parametrizada
    /// </summary>
    public static double Truncate(double value, int decimalQuantity)
    {
      var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
      var groupseparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;

      // Splitting the default rendering on the decimal separator drops extra fraction digits
      // without rounding. For example, 3.14159 with 2 gives "3" and "14159", then 3.14.
      string[] values = value.ToString().Split(decimalSeparator.ToCharArray());

      if (values.Length == 1)
        return System.Convert.ToDouble(values[0]);

      decimalQuantity = decimalQuantity > values[1].Length ? values[1].Length : decimalQuantity;

      return System.Convert.ToDouble($"{values[0]}{decimalSeparator}{values[1].Substring(0, decimalQuantity)}");
    }

    /*
     * Retorna a string, sem acentos.
     * String text = "Maçã, Pêra, Pêssego, Abacaxi."; De: Maçã, Pêra, Pêssego, Abacaxi. Para: Maca, Pera, Pessego, Abacaxi.
     *
     */
    public static string RemoveDiacritics(string text)
    {
      // FormD splits accented letters into a base letter plus combining marks. The marks are
      // dropped, and FormC recomposes whatever remains.
      var normalizedString = text.Normalize(NormalizationForm.FormD);
      var stringBuilder = new StringBuilder();
      foreach (var c in normalizedString)
      {
        var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
        if (unicodeCategory != UnicodeCategory.NonSpacingMark)
          stringBuilder.Append(c);
      }
      return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
    }
  }
}
