/*
 * Declares nutrient helpers. GetNutrientList takes three nutrient dictionaries, GetItemSource
 * returns NutrientDTO items for a User and Formulationn with a show-all flag, and AutoCalc takes
 * FoodNutrientDTO items with a food and foodDefault.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;

    public interface INutrientService
    {
        void GetNutrientList(IDictionary<string, Nutrient> _nutrient, IDictionary<string, Nutrient> _nutrientRestriction, IDictionary<string, Nutrient> nutrientDic);

        ICollection<NutrientDTO> GetItemSource(IDictionary<string, Nutrient> _nutrient, bool _showAllNutrients, User user, Formulationn formulationn);

        void AutoCalc(ICollection<FoodNutrientDTO> foodNutrient, Food food, Food foodDefault);
    }
}
