/*
 * Base for dialog pages: hands each page the MainWindow and a CloseDialog method.
 */
namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IWindow
    {
        void SetMainWindow(MainWindow mainWindow);
        void CloseDialog();
    }
}
