/*
 * Attached Placeholder property that writes a fallback text into a TextBox when it loses focus
 * while empty or whitespace. Setting a non-null value hooks LostFocus; setting null unhooks it and
 * clears the property. The placeholder is written into Text itself rather than drawn over the box.
 */
namespace TELRAVIK.Formulation.Presentation.Pages.Converter
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public static class PlaceholderConverter
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached("Placeholder", typeof(string), typeof(PlaceholderConverter), new FrameworkPropertyMetadata((s, e) =>
        {
            var textBox = s as TextBox;
            var placeholderValue = e.NewValue as string;

            // With the handler removed, a box that is emptied stays empty after losing focus.
            if (placeholderValue == null)
            {
                textBox.LostFocus -= LostFocus;
                textBox.ClearValue(PlaceholderProperty);
            }
            else
            {
                textBox.SetValue(PlaceholderProperty, placeholderValue);
                textBox.LostFocus += LostFocus;
            }
        }));       

        /// <summary>
        /// Standard attached-property accessors. A null TextBox throws ArgumentNullException.
        /// </summary>
        public static string GetPlaceholder(TextBox textBox)
        {
            if (textBox == null)
                throw new ArgumentNullException("textBox.");

            return textBox.GetValue(PlaceholderProperty) as string;
        }

        public static void SetPlaceholder(TextBox textBox, string placeholder)
        {
            if (textBox == null)
                throw new ArgumentNullException("textBox.");

            textBox.SetValue(PlaceholderProperty, placeholder);
        }

        private static void GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = e.Source as TextBox;
            if (sender != null && textBox.Text == textBox.GetValue(PlaceholderProperty).ToString())
                textBox.Text = "";
        }

        private static void LostFocus(object sender, RoutedEventArgs e)
        {
            // Uses e.Source, the element that raised the event, rather than sender.
            var textBox = e.Source as TextBox;
            
            // Whitespace-only text counts as empty, so "  " is replaced by the placeholder too.
            if (string.IsNullOrWhiteSpace(textBox.Text))
                textBox.Text = textBox.GetValue(PlaceholderProperty).ToString();
        }
    }
}
