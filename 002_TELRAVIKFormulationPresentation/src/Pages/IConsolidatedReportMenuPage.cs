/*
 * Extends IWindow with showing the dialog and returning int diet ids mapped to strings.
 */
using System.Collections.Generic;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IConsolidatedReportMenuPage : IWindow
    {
        void ShowDialog();
        IDictionary<int, string> GetDietIds();
    }
}
