/*
 * Window contract shaped like INutrientFormPage: it takes a Food with string-keyed nutrient
 * restrictions and shows a dialog, but SetServices receives an IFoodDefaultService instead of an
 * IFoodDefaultRepository.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using System.Collections.Generic;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface ISpecialFoodFormPage : IWindow
    {
        void ShowDialog();
        void SetFood(Food food, IDictionary<string, Nutrient> nutrientRestriction);
        void SetServices(IFoodService foodNutrientService, INutrientRepository nutrientRepository, IFoodDefaultService foodDefaultService, INutrientService nutrientService);
    }
}
