/*
 * Window contract that binds farms from a Customer, shows the dialog and returns the selected
 * Farm.
 */
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IFarmMenuPage : IWindow
    {
        void ShowDialog();
        void BindFarm(Customer customer);
        Farm GetSelectedFarm();
    }
}
