/*
 * Declares a contract through which a page is given the application's MainWindow instance.
 */
namespace TELRAVIK.Update.Presentation.Pages
{
    public interface IWindow
    {
        void SetMainWindow(MainWindow mainWindow);
    }
}
