/*
 * Window contract that adds only ShowDialog to IWindow's members.
 */
namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IFormulationnMenuPage : IWindow
    {
        void ShowDialog();
    }
}
