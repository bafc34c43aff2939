using Resources.Languages;
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// The foods stored in a formulation (not the food library).
    /// </summary>
    public class FoodService : ServiceBase, IFoodService
    {
        private readonly IFoodRepository _foodRepository;

        public FoodService(IFoodRepository foodRepository)
        {
            _foodRepository = foodRepository;
        }

        /// <summary>
        /// Saves the display name, dry matter and nutrient values the user typed for a food of the
        /// formulation. The food then counts as an edited food; the category it came from stays
        /// as its default category.
        /// </summary>
        public void Update(Food food, FormulationnEnum formulationnEnum)
        {
            ValidateSave(food);

            if (food.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Edited_Food)
            {
                food.FoodCategory.FoodCategoryDefaultTypeEnum = food.FoodCategory.FoodCategoryTypeEnum;
                food.FoodCategory.FoodCategoryTypeEnum = FoodCategoryTypeEnum.Edited_Food;
            }

            try
            {
                _foodRepository.Update(food);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// The repository lists every displayed nutrient. NDT and moisture are worked out by the
        /// formulations from the food's energy and dry matter, so the food does not carry them.
        /// </summary>
        public Food GetById(int id)
        {
            try
            {
                Food food = _foodRepository.GetById(id);
                if (food != null && food.Nutrient != null)
                {
                    foreach (var derived in food.Nutrient.Where(n => n.Value.Nutrient.NutrientTypeEnum == NutrientTypeEnum.NDT || n.Value.Nutrient.NutrientTypeEnum == NutrientTypeEnum.Humidity).ToList())
                    {
                        food.Nutrient.Remove(derived.Key);
                    }
                }
                return food;
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public ICollection<Food> GetById(int[] id)
        {
            try
            {
                return _foodRepository.GetById(id);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        #region -> Validadores <-

        private void ValidateSave(Food food)
        {
            if (food == null || food.FoodCategory == null || food.Nutrient == null)
            {
                throw new ValidationException(StringsWords.EmptyFood);
            }

            // A food added to the formulation has no row until the formulation is saved.
            if (food.Id <= 0)
            {
                throw new ValidationException(StringsWords.MustSaveFormulationBefore);
            }

            FoodAttribute dryMatter;
            if (food.FoodAttribute == null || !food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out dryMatter) || !dryMatter.Quantity.HasValue || dryMatter.Quantity <= 0)
            {
                throw new ValidationException(StringsWords.MaiorZero);
            }

            if (dryMatter.Quantity > 100)
            {
                throw new ValidationException(string.Format(StringsWords.ValueMaximumMessage, 100));
            }

            foreach (var foodNutrient in food.Nutrient.Values)
            {
                if (foodNutrient.Quantity < 0)
                {
                    throw new ValidationException(string.Format(StringsWords.ValueMinimumMessage, 0));
                }
            }
        }

        #endregion
    }
}
