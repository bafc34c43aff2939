/*
 * Lets callers show the blend form and get a bool back from ShowDialog.
 */
namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IBlendFormPage
    {
        bool ShowDialog();
    }
}
