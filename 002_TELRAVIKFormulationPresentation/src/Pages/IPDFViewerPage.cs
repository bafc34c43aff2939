/*
 * Window contract that receives a BasePDFReportDTO with its Formulationn and shows the dialog.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IPDFViewerPage : IWindow
    {
        void ShowDialog();
        void SetData(BasePDFReportDTO report, Formulationn formulationn);
    }
}
