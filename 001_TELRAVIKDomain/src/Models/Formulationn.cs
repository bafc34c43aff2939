/*
 * Models a feed formulation as a list of foods, some of them blends that expand into component
 * foods, and derives nutrient totals, a validity check and a savable food from that list.
 * GetNutrientResult walks the selected foods and hands each plain food or blend component to
 * AddNutrientResult, which accumulates per-nutrient totals in one dictionary keyed by column name.
 * The sum helpers total attributes over the selected foods. FormulationnIsOk combines input
 * statuses with the rule that the proportion attribute sums to 100. Subclasses supply the
 * formulation type, the proportion attribute, dry matter and per-food defaults through the
 * abstract members.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.Domain.Models
{
    public abstract class Formulationn : EntryModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Farm Farm { get; set; }

        public ICollection<Food> Food { get; set; }

        public IDictionary<int, Restriction> Restriction { get; set; }

        public FormulationnStatusTypeEnum FormulationnStatusType { get; set; }

        /// <summary>
        /// Keyed by each mixer's Order, which Mixer uses to reach the mixers before and after it.
        /// </summary>
        public IDictionary<int, Mixer> Mixer { get; set; }

        public bool MixerIsOnReport { get; set; }

        /// <summary>
        /// Only blends are touched; each blend refreshes its component attributes with the flag
        /// passed through, and plain foods are left as they are.
        /// </summary>
        public void UpdateBlendAttributes(bool isOptimezed = false)
        {
            foreach (Food food in Food)
            {
                if (food is Blend)
                {
                    (food as Blend).UpdateBlendFoodAttribute(isOptimezed);
                }
            }
        }

        /// <summary>
        /// Returns an empty dictionary when Food is null. Unselected foods are skipped. A selected
        /// blend with components contributes those components instead of itself, and a blend whose
        /// Food is null is treated as a plain food. All contributions add into the same
        /// per-nutrient entries.
        /// </summary>
        public IDictionary<string, Nutrient> GetNutrientResult(FoodAttributeTypeEnum foodAttributeTypeEnum, FormulationnEnum formulationnEnum)
        {
            IDictionary<string, Nutrient> nutrientDic = new Dictionary<string, Nutrient>();

            if (Food != null)
            {
                foreach (Food food in Food)
                {
                    if (food.IsSelected)
                    {
                        if (food is Blend && (food as Blend).Food != null)
                        {
                            foreach (var keyValue in (food as Blend).Food)
                            {
                                var foodBlend = keyValue.Value;
                                AddNutrientResult(foodBlend, nutrientDic, foodAttributeTypeEnum, formulationnEnum);
                            }
                        }
                        else
                        {
                            AddNutrientResult(food, nutrientDic, foodAttributeTypeEnum, formulationnEnum);
                        }
                    }
                }
            }

            return nutrientDic;
        }

        /// <summary>
        /// The first food carrying a nutrient creates its entry with that nutrient's Id and
        /// MultiplicationFactor, and later foods only add to Result. Each food must have a
        /// DryMatter attribute and the requested attribute, since both are read through the
        /// indexer.
        /// </summary>
        private void AddNutrientResult(Food f, IDictionary<string, Nutrient> nutrientDic, FoodAttributeTypeEnum foodAttributeTypeEnum, FormulationnEnum formulationnEnum)
        {
            foreach (var foodNutrient in f.Nutrient.Values)
            {
                var nutrientKey = foodNutrient.Nutrient;

                if (!nutrientDic.ContainsKey(nutrientKey.ColumnName))
                {
                    var data = new Nutrient();
                    nutrientDic[nutrientKey.ColumnName] = data;
                    data.Id = nutrientKey.Id;
                    data.MultiplicationFactor = nutrientKey.MultiplicationFactor;
                }

                // Converts the nutrient quantity for the formulation type and food category, using
                // the food's dry matter.
                var totalMatterConvert = nutrientKey.ConvertDryMatter(formulationnEnum, f.FoodCategory.FoodCategoryTypeEnum, f.FoodAttribute[FoodAttributeTypeEnum.DryMatter], foodNutrient.Quantity);

                // An attribute that exists but has no quantity is updated with 0 before its
                // quantity is read below.
                if (f.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                {
                    if (!f.FoodAttribute[foodAttributeTypeEnum].Quantity.HasValue)
                    {
                        f.UpdateFoodAttribute(foodAttributeTypeEnum, 0);
                    }
                }

                var totalFoodAttribute = f.FoodAttribute[foodAttributeTypeEnum].Quantity.Value * foodNutrient.Nutrient.MultiplicationFactor;
                // Worked example: a converted quantity of 10 and an attribute of 20 with a factor
                // of 1 add 10 × 20 = 200 to the nutrient's Result.
                var result = totalMatterConvert * totalFoodAttribute;

                var nutrientType = foodNutrient.Nutrient.NutrientTypeEnum;
                // Energy and NDT receive the same intermediate values and the shared dictionary
                // before this nutrient's own Result is increased.
                f.CalculateEnergy(formulationnEnum, nutrientType, totalMatterConvert, totalFoodAttribute, nutrientDic);

                f.CalculateNDT(formulationnEnum, nutrientType, totalMatterConvert, totalFoodAttribute, nutrientDic);

                nutrientDic[nutrientKey.ColumnName].Result += result;
            }
        }

        /// <summary>
        /// Totals one attribute over the selected foods and skips foods without it or without a
        /// quantity. Blends count as one food here, not through their components. Returns 0 when
        /// Food is null.
        /// </summary>
        protected double SumAttributeFormulationn(FoodAttributeTypeEnum foodAttributeTypeEnum)
        {
            double sum = 0;
            if (Food != null)
            {
                foreach (Food food in Food)
                {
                    if (food.IsSelected)
                    {
                        FoodAttribute foodAttribute = null;
                        if (food.FoodAttribute.TryGetValue(foodAttributeTypeEnum, out foodAttribute))
                        {
                            if (foodAttribute.Quantity.HasValue)
                            {
                                sum += foodAttribute.Quantity.Value;
                            }
                        }
                    }
                }
            }

            return sum;
        }

        /// <summary>
        /// Sums attribute1 × attribute2 × factor over the selected foods that have both attributes
        /// with values; for example, 40 and 0.5 with a factor of 100 add 2000.
        /// </summary>
        protected double SumProductAttributeFormulationn(FoodAttributeTypeEnum attributeType_1, FoodAttributeTypeEnum attributeType_2, double multiplicationFactor)
        {
            double sum = 0;
            if (Food != null)
            {
                foreach (Food food in Food)
                {
                    if (food.IsSelected)
                    {
                        FoodAttribute foodAttribute_1 = null, foodAttribute_2 = null;
                        if (food.FoodAttribute.TryGetValue(attributeType_1, out foodAttribute_1))
                        {
                            if (foodAttribute_1.Quantity.HasValue)
                            {
                                if (food.FoodAttribute.TryGetValue(attributeType_2, out foodAttribute_2))
                                {
                                    if (foodAttribute_2.Quantity.HasValue)
                                    {
                                        sum += foodAttribute_1.Quantity.Value * foodAttribute_2.Quantity.Value * multiplicationFactor;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return sum;
        }

        /// <summary>
        /// Calls the subclass overload once per food index, always with a blend index of 0.
        /// </summary>
        public void UpdateFoodAttributes()
        {
            if (Food != null)
            {
                for (int i = 0; i < Food.Count; i++)
                {
                    int blendIndex = 0;
                    UpdateFoodAttributes(i, blendIndex);
                }
            }
        }

        public abstract void UpdateFoodAttributes(int index, int? blendIndex);

        /// <summary>
        /// Replaces Food with a new sorted list, so a caller holding the old collection keeps the
        /// old order.
        /// </summary>
        public void FoodOrderBy()
        {
            if (Food != null)
            {
                Food = Food.OrderBy(f => f.ViewerName).ToList();
            }
        }

        /// <summary>
        /// Builds a food from the subclass's nutrient result with the Rations_Supplements category,
        /// linked back to this formulation through Formulationn.
        /// </summary>
        public Food ToFood(User user, string foodName)
        {
            // salvar a dieta como food 
            var food = new Food();
            food.Name = foodName;
            IDictionary<string, Nutrient> nutrients = GetNutrientResult();
            food.Nutrient = new Dictionary<string, FoodNutrient>();
            foreach (KeyValuePair<string, Nutrient> kv in nutrients)
            {
                var key = kv.Key;
                var value = kv.Value;

                // Entries with an Id of 0 or less are left out of the saved food.
                if (value.Id > 0)
                {
                    var nutrient = new FoodNutrient();
                    nutrient.Quantity = value.Result;
                    // A factor of 0 or 1 keeps the total as it is. Any other factor scales it
                    // back: a Result of 250 with a factor of 10 becomes 250 / 10 / 100 = 0.25.
                    if (value.MultiplicationFactor != 0 && value.MultiplicationFactor != 1)
                    {
                        nutrient.Quantity = (nutrient.Quantity / value.MultiplicationFactor) / 100.0;
                    }

                    // The stored nutrient is the aggregated result object itself, which carries
                    // its Result and factor.
                    nutrient.Nutrient = value;
                    nutrient.Food = food;
                    food.Nutrient.Add(key, nutrient);
                }
            }

            var category = new FoodCategory();
            category.FoodCategoryTypeEnum = FoodCategoryTypeEnum.Rations_Supplements;
            food.FoodCategory = category;

            food.FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute>();
            FoodAttribute foodAttribute = new FoodAttribute();
            foodAttribute.Food = food;
            foodAttribute.FoodDefaultAttributeType = FoodDefaultAttributeTypeEnum.DryMatter;
            // Dry matter comes from the subclass and is stored as a default attribute, not as a
            // regular food attribute.
            foodAttribute.Quantity = SumDryMatter();
            food.FoodDefaultAttribute[FoodDefaultAttributeTypeEnum.DryMatter] = foodAttribute;
            food.Formulationn = this;

            food.User = user;
            return food;
        }

        public abstract double SumDryMatter();

        public abstract FormulationnEnum GetFormulationnTypeEnum();

        public abstract int GetId();

        /// <summary>
        /// Throws a ValidationException at the first failing check and otherwise returns. The
        /// checks fail on: no foods; a selected food, or any component of a selected blend, with an
        /// Error input status; a nutrient result with an Error status; or a proportion total other
        /// than 100.
        /// </summary>
        public void FormulationnIsOk(IDictionary<string, Nutrient> nutrient, FormulationnEnum formulationnEnum)
        {
            if (Food == null || Food.Count == 0)
            {
                throw new ValidationException(StringsWords.AtLeastAFood);
            }

            foreach (Food food in Food)
            {
                if (food.IsSelected)
                {
                    var inputStatusEnum = food.GetInputStatusEnum(formulationnEnum);
                    if (inputStatusEnum == InputStatusEnum.Error)
                    {
                        throw new ValidationException(string.Format(StringsWords.OutResult, Environment.NewLine));
                    }

                    if (food is Blend)
                    {
                        // Components are checked whatever their own selection, and the blend's
                        // Food must be non-null here.
                        foreach (var item in (food as Blend).Food.Values)
                        {
                            inputStatusEnum = item.GetInputStatusEnum(formulationnEnum);
                            if (inputStatusEnum == InputStatusEnum.Error)
                            {
                                throw new ValidationException(string.Format(StringsWords.OutResult, Environment.NewLine));
                            }
                        }
                    }
                }
            }

            foreach (Nutrient nutrientResult in nutrient.Values)
            {
                var inputStatusEnum = nutrientResult.GetInputStatusEnum();
                if (inputStatusEnum == InputStatusEnum.Error)
                {
                    throw new ValidationException(string.Format(StringsWords.OutResult, Environment.NewLine));
                }
            }

            // Rounding to three decimals absorbs floating-point drift: 99.9996 becomes 100 and
            // passes, while 99.9994 becomes 99.999 and fails.
            double value = System.Math.Round(SumAttributeFormulationn(GetFoodAttributeTypeEnumOfFormulationn()), 3);

            if (value != 100)
            {
                throw new ValidationException(string.Format(StringsWords.OutResult, Environment.NewLine));
            }
        }

        public abstract FoodAttributeTypeEnum GetFoodAttributeTypeEnumOfFormulationn();

        public abstract IDictionary<string, Nutrient> GetNutrientResult();

        /// <summary>
        /// Applies the subclass default to every plain food and every blend component, selected or
        /// not. A blend itself is never passed.
        /// </summary>
        public void SetFoodRestrictionDefault()
        {
            if (Food != null)
            {
                foreach (Food food in Food)
                {
                    if (food is Blend)
                    {
                        foreach (var blendItem in (food as Blend).Food)
                        {
                            var foodObject = blendItem.Value;
                            SetFoodRestrictionDefaultFood(foodObject);
                        }
                    }
                    else
                    {
                        SetFoodRestrictionDefaultFood(food);
                    }
                }
            }
        }

        public abstract void SetFoodRestrictionDefaultFood(Food food);
    }
}
