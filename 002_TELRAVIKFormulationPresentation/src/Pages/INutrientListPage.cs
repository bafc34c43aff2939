/*
 * Window contract that takes a Food and an IFoodDefaultService, and shows the dialog.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Services;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface INutrientListPage : IWindow
    {
        void ShowDialog();
        void SetFood(Food food);
        void SetServices(IFoodDefaultService foodDefaultService);
    }
}
