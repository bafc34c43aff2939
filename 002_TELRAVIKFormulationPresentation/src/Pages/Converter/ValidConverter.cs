/*
 * Attached Mask property that checks TextBox input against a keyword. double, coin and percentage
 * accept any text that ValidationUtil.ValidDouble accepts; int accepts what ValidInt accepts once
 * commas and dots are removed. Setting Mask stores it as a Regex, whose pattern string the
 * handlers read back, and hooks handlers for typing, pasting and text changes. Typed or pasted
 * input is rejected when the resulting text fails Match, and after each text change the caret
 * moves to the end. Unlike MaskingConverter, there is no decimal limit, no attribute keyword and
 * no reformat on focus loss.
 */
namespace TELRAVIK.Formulation.Presentation.Pages.Converter
{
    using System;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TELRAVIK.Infrastructure.Culture;
    using TELRAVIK.Infrastructure.Validation;
    using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Domain.DTO;

    public class ValidConverter
    {
        /// <summary>
        /// Read-only attached property that holds the compiled mask; only this class can set it,
        /// through the key.
        /// </summary>
        private static readonly DependencyPropertyKey _maskExpressionPropertyKey = DependencyProperty.RegisterAttachedReadOnly("MaskExpression", typeof(Regex), typeof(ValidConverter), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty MaskProperty = DependencyProperty.RegisterAttached("Mask", typeof(string), typeof(ValidConverter), new FrameworkPropertyMetadata((s, e) =>
        {
            var textBox = s as TextBox;
            var maskValue = e.NewValue as string;

            // Remove the handler first, so that we don't register more than once.
            textBox.PreviewTextInput -= textBox_PreviewTextInput;
            // The typing and text-change handlers are both detached before being attached again,
            // so setting Mask a second time still leaves one subscription of each.
            textBox.TextChanged -= TextChanged;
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
                // The mask is compiled as a regular expression, so a value that is not a valid
                // pattern throws ArgumentException.
                SetMaskExpression(textBox, new Regex(maskValue, RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace));

                // Register the handlers.
                textBox.PreviewTextInput += textBox_PreviewTextInput;
                textBox.TextChanged += TextChanged;

                DataObject.AddPastingHandler(textBox, Pasting);
            }
        })); 

        public static readonly DependencyProperty MaskExpressionProperty = _maskExpressionPropertyKey.DependencyProperty;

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
                throw new ArgumentNullException("textBox.");

            // Reads the stored Regex back as its pattern text, which equals the Mask value.
            return textBox.GetValue(MaskExpressionProperty).ToString();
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

            if (!Match(maskExpression, proposedText))
                e.Handled = true;
        }

        private static void Pasting(object sender, DataObjectPastingEventArgs e)
        {
            var textBox = sender as TextBox;
            var maskExpression = GetMaskExpression(textBox);

            if (maskExpression == null)
                return;

            // Pasted data with no string format is cancelled. String data is checked like typed
            // input.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var pastedText = e.DataObject.GetData(typeof(string)) as string;
                var proposedText = GetProposedText(textBox, pastedText);

                if (!Match(maskExpression, proposedText))
                   e.CancelCommand();
            }
            else
                e.CancelCommand();
        }

        /// <summary>
        /// Removes any selected span, then inserts the new text at the caret. Example: "12" with
        /// the caret at 2 and input ",5" gives "12,5".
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

        private static void TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            var text = textBox.Text;

            var maskExpression = GetMaskExpression(textBox);

            if (maskExpression == null || string.IsNullOrWhiteSpace(text))
                return;

            maskExpression = maskExpression.ToLower();

            textBox.TextChanged -= TextChanged;
            // When the text is not blank, the caret is moved after the last character; for "12,5"
            // it ends at 4. The handler is detached around this assignment.
            textBox.CaretIndex = text.Length;
            textBox.TextChanged += TextChanged;
            
        }

        private static bool Match(string maskExpression, string value)
        {
            maskExpression = maskExpression.ToLower();
 
            switch (maskExpression)
            {
                case "double":

                    return ValidationUtil.ValidDouble(value);

                case "int":

                    // Commas and dots are removed first, so "1,000" is validated as "1000".
                    value = value.Replace(",", "").Replace(".", "");

                    return ValidationUtil.ValidInt(value);

                case "coin":

                    return ValidationUtil.ValidDouble(value);

                case "percentage":

                    return ValidationUtil.ValidDouble(value);

                // Any mask without a case, including attribute, returns false and blocks all
                // input.
                default:
                    return false;
            }
        }
    }
}
