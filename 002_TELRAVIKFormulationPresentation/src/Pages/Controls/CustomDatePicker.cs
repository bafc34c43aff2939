using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace TELRAVIK.Formulation.Presentation.Pages.Controls
{
    /// <summary>
    /// Date picker of the formulation forms. The forms read its Text back with DateTime.TryParse in
    /// the thread's culture, while WPF formats the date with the element's Language (en-US unless
    /// set), so the picker shows its date in the thread's culture.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
        public CustomDatePicker()
        {
            this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
        }
    }
}
