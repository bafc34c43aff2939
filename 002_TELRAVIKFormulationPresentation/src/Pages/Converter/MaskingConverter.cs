/*
 * Attached properties that restrict a TextBox to a numeric format chosen by a keyword mask:
 * double, coin, percentage, attribute or int. Setting Mask stores the mask and hooks handlers for
 * typing, pasting, text changes and focus loss. The typing and paste handlers build the text that
 * would result and reject it when Match fails. TextChanged strips spaces, and LostFocus reformats
 * the value once after a FoodDTO edit. The mask is kept in a Regex only as storage: every handler
 * reads it back as its pattern string and compares that with the keywords.
 */
namespace TELRAVIK.Formulation.Presentation.Pages.Converter
{
    using System;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TELRAVIK.Infrastructure.Culture;
    using TELRAVIK.Infrastructure.Convert;
    using TELRAVIK.Infrastructure.Validation;
    using TELRAVIK.Domain.DTO;

    public static class MaskingConverter
    {
        /// <summary>
        /// Read-only attached property that holds the Regex built from Mask. Only this class can
        /// set it, through the key. GetMaskExpression returns its pattern string, which equals the
        /// Mask value.
        /// </summary>
        private static readonly DependencyPropertyKey _maskExpressionPropertyKey = DependencyProperty.RegisterAttachedReadOnly("MaskExpression", typeof(Regex), typeof(MaskingConverter), new FrameworkPropertyMetadata());

        /// <summary>
        /// The callback treats the target as a TextBox. On a null mask it clears both properties
        /// and leaves the box with the typing and paste handlers removed.
        /// </summary>
        public static readonly DependencyProperty MaskProperty = DependencyProperty.RegisterAttached("Mask", typeof(string), typeof(MaskingConverter), new FrameworkPropertyMetadata((s, e) =>
        {           
            var textBox = s as TextBox;
            var maskValue = e.NewValue as string;

            // Remove the handler first, so that we don't register more than once.
            textBox.PreviewTextInput -= textBox_PreviewTextInput;
            DataObject.RemovePastingHandler(textBox, Pasting);

            if (maskValue == null)
            {
                textBox.ClearValue(MaskProperty);
                textBox.ClearValue(_maskExpressionPropertyKey);
            }
            else
            {
                // Set the attached properties.
                textBox.SetValue(MaskProperty, maskValue);
                // The mask is compiled as a regular expression, so a Mask value that is not a
                // valid pattern throws ArgumentException here. Keyword masks such as double are
                // valid patterns.
                SetMaskExpression(textBox, new Regex(maskValue, RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace));

                // Register the handler.
                textBox.PreviewTextInput += textBox_PreviewTextInput;
                textBox.TextChanged += TextChanged;

                // Add a loss focus event
                textBox.LostFocus += LostFocus;

                DataObject.AddPastingHandler(textBox, Pasting);
            }
        }));       

        /// <summary>
        /// Public read access to the stored Regex; writes go only through the private key.
        /// </summary>
        public static readonly DependencyProperty MaskExpressionProperty = _maskExpressionPropertyKey.DependencyProperty;
      
        /// <summary>
        /// Standard attached-property accessors used from XAML. A null TextBox throws
        /// ArgumentNullException.
        /// </summary>
        public static string GetMask(TextBox textBox)
        {
            if (textBox == null)
                throw new ArgumentNullException("textBox.");

            return textBox.GetValue(MaskProperty) as string;
        }

        public static void SetMask(TextBox textBox, string mask)
        {
            if (textBox == null)
                throw new ArgumentNullException("textBox.");

            textBox.SetValue(MaskProperty, mask);
        }

        public static string GetMaskExpression(TextBox textBox)
        {
            if (textBox == null)
                throw new ArgumentNullException("textBox");

            // Returns null when no expression is stored, which the handlers treat as having no
            // mask. Otherwise Regex.ToString gives back the pattern text.
            return textBox.GetValue(MaskExpressionProperty)?.ToString();
        }

        private static void SetMaskExpression(TextBox textBox, Regex regex)
        {
            textBox.SetValue(_maskExpressionPropertyKey, regex);
        }

        private static void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Get the data associated to the event.
            var textBox = sender as TextBox;
            var maskExpression = GetMaskExpression(textBox);

            // If there's no mask associated, then let normal user input continue.
            if (maskExpression == null)
                return;

            // Form the proposed text if the edit (update, insert, or delete) occurs.
            var proposedText = GetProposedText(textBox, e.Text);
            
            // Setting Handled drops the typed characters, so they do not reach the TextBox.
            if (!Match(maskExpression, proposedText))
                e.Handled = true;
        }

        private static void Pasting(object sender, DataObjectPastingEventArgs e)
        {
            var textBox = sender as TextBox;
            var maskExpression = GetMaskExpression(textBox);

            if (maskExpression == null)
                return;

            // When a mask is set, pasted data with no string format is cancelled outright. String
            // data is checked the same way as typed input.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var pastedText = e.DataObject.GetData(typeof(string)) as string;
                var proposedText = GetProposedText(textBox, pastedText);

                if (!Match(maskExpression, proposedText))
                {                   
                    e.CancelCommand();
                }
            }
            else
                e.CancelCommand();
        }

        /// <summary>
        /// Builds the text as it would be after the edit: the selected span is removed first, then
        /// the new text is inserted at the caret. Example: text "1234" with no selection, caret at
        /// 2 and input "9" gives "12934".
        /// </summary>
        private static string GetProposedText(TextBox textBox, string newText)
        {
            var text = textBox.Text;

            // If there's a selection, then take it into account.
            if (textBox.SelectionStart != -1)
                text = text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            
            text = text.Insert(textBox.CaretIndex, newText);
            
            return text;
        }


        /// <summary>
        /// Runs only when the DataContext is a FoodDTO whose TextChanged flag is true. It rewrites
        /// the text into its final format once and then clears the flag.
        /// </summary>
        private static void LostFocus(object sender, RoutedEventArgs e)
        {
            var food = (sender as FrameworkElement).DataContext as FoodDTO;

            if (food != null && food.TextChanged == true)
            {
                var textBox = sender as TextBox;
                var text = textBox.Text;
                var maskExpression = GetMaskExpression(textBox);

                if (maskExpression == null || string.IsNullOrWhiteSpace(text))
                    return;

                maskExpression = maskExpression.ToLower();

                // double, coin and percentage are formatted with the argument 2, and attribute
                // with 3; these are the same numbers Match uses as decimal limits while typing.
                // int goes through FormatInt.
                if (maskExpression == "double" || maskExpression == "coin" || maskExpression == "percentage")
                    text = ConvertUtil.ExcelFormatDouble(text, 2, false, 0, 999999);

                else if (maskExpression == "attribute")
                    text = ConvertUtil.ExcelFormatDouble(text, 3, false, 0, 999999);
                else if (maskExpression == "int")
                    text = ConvertUtil.FormatInt(text) ;

                // TextChanged is detached while the text is replaced, so the space-stripping
                // handler does not run on this assignment.
                textBox.TextChanged -= TextChanged;
                textBox.Text = text;
                textBox.TextChanged += TextChanged;

                food.TextChanged = false;
            }
        }

        /// <summary>
        /// For the numeric masks, removes every space from the text and moves the caret back one
        /// position, even when several spaces were removed. Example: "12 3" with the caret at 3
        /// becomes "123" with the caret at 2.
        /// </summary>
        private static void TextChanged(object sender, TextChangedEventArgs e)
        {

            var textBox = sender as TextBox;
            var text = textBox.Text;
            int cursor = textBox.CaretIndex;

            var maskExpression = GetMaskExpression(textBox);
        
            if (maskExpression == null || string.IsNullOrWhiteSpace(text))
                return;

            maskExpression = maskExpression.ToLower();

            if ((maskExpression == "percentage" || maskExpression == "coin" || maskExpression == "double"
                || maskExpression == "attribute" || maskExpression == "int") && text.Contains(" "))
            {
                    text = text.Replace(" ", "");
                    cursor--;
            }

            // The text is written back for any mask, whether it changed or not. The handler is
            // detached during the write so the assignment does not call it again.
            textBox.TextChanged -= TextChanged;
            textBox.Text = text;
            textBox.CaretIndex = cursor;
            textBox.TextChanged += TextChanged;
        }

        /// <summary>
        /// A mask with no matching case returns false, which blocks all typed and pasted input.
        /// </summary>
        private static bool Match(string maskExpression, string value)
        {
            maskExpression = maskExpression.ToLower();


            switch (maskExpression)
            {
                case "percentage":
                case "coin":
                case "double":

                    // To pass, the value must format to a non-empty string at least as long as the
                    // input and have at most 2 decimals. Any failure rejects the edit.
                    var formattedDouble = ConvertUtil.ExcelFormatDouble(value, 2, true, 0, 999999);
                    var doubleDecimals = CultureInfoUtil.GetNumberOfDecimals(value);
                    
                    if (formattedDouble != string.Empty && formattedDouble.Length >= value.Length)
                    {
                        return doubleDecimals <= 2;
                    }

                    else
                    {
                        return false;
                    }

                case "attribute":

                    var formattedAttribute = ConvertUtil.ExcelFormatDouble(value, 3, true, 0, 999999);
                    var attributeDecimals = CultureInfoUtil.GetNumberOfDecimals(value);

                    if (formattedAttribute != string.Empty && formattedAttribute.Length >= value.Length)
                        return attributeDecimals <= 3;

                    else
                        return false;


                case "int":

                    // Commas and dots are removed before the integer check, so "1.234" is checked
                    // as "1234".
                    value = value.Replace(",", "").Replace(".", "");

                    return ValidationUtil.ValidInt(value);


                default:
                    return false;
            }
        }
    }
}
