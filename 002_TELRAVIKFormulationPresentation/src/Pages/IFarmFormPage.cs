/*
 * Shows the farm form and loads the farm with the given id.
 */
namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IFarmFormPage
    {
        void ShowDialog();
        void GetFarm(int id);
    }
}
