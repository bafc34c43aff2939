/*
 * Window contract for the nutrient form. SetServices hands in a food service, a nutrient
 * repository, a food-default repository and a nutrient service. SetFood passes a Food with
 * nutrient restrictions keyed by string, and ShowDialog opens the form.
 */
using System.Collections.Generic;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface INutrientFormPage : IWindow
    {
        void ShowDialog();
        void SetFood(Food food, IDictionary<string, Nutrient> nutrientRestriction);
        void SetServices(IFoodService foodNutrientService, INutrientRepository nutrientRepository, IFoodDefaultRepository foodDefaultRepository, INutrientService nutrientService);
    }
}
