/*
 * Supplement variant of Formulationn that uses each food's SupplementPercent attribute as its
 * share. From that share it derives the kilograms of each food in the mix and their dry matter,
 * and it computes costs and herd consumption figures. UpdateFoodAttributes runs UpdateMixKg, which
 * calls UpdateMixFood for each child of a Blend and then for the food itself. UpdateMixFood writes
 * MixKg and then calls UpdateDryMatterMixKg to write MixKgDryMatter, so the two values are
 * recalculated together. The results go into each Food's attribute dictionary, where the Sum and
 * cost methods read them, and the consumption methods need StartWeight, EndWeight, Consumption,
 * ConfinementDay and AnimalQuantity set first.
 */
using System;
using System.Collections.Generic;
using TELRAVIK.Domain.Enums;
using System.Linq;

namespace TELRAVIK.Domain.Models
{
    public class SupplementFormulationn : Formulationn
    {
        public int SupplementFormulationnId { get; set; }
        public PeriodFormulationnEnum PeriodFormulationn { get; set; }
        public SupplementCategoryEnum SupplementCategory { get; set; }
        public SupplementProductTypeEnum SupplementProductType { get; set; }
        public double? StartWeight { get; set; }
        public double? EndWeight { get; set; }
        public int? ConfinementDay { get; set; }
        public int? AnimalQuantity { get; set; }
        public double? Consumption { get; set; }
        public int? MixTotal { get; set; }
        public double? BagTotal { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Observation { get; set; }

        /// <summary>
        /// SupplementPercent is the attribute that holds each food's share in this formulation
        /// type, and GetNutrientResult and the sums use the same attribute.
        /// </summary>
        public override FoodAttributeTypeEnum GetFoodAttributeTypeEnumOfFormulationn()
        {
            return FoodAttributeTypeEnum.SupplementPercent;
        }

        public override int GetId()
        {
            return this.SupplementFormulationnId;
        }

        public override FormulationnEnum GetFormulationnTypeEnum()
        {
            return FormulationnEnum.Supplement;
        }

        public override void UpdateFoodAttributes(int index, int? blendIndex)
        {
            this.UpdateMixKg(index, blendIndex);
        }

        /// <summary>
        /// The blendIndex parameter is not read here. For a Blend, itemIndex counts each child's
        /// position in the blend's own enumeration, so UpdateDryMatterMixKg can find the same child
        /// again with ElementAt.
        /// </summary>
        private void UpdateMixKg(int index, int? blendIndex)
        {
            Food food = this.Food.ElementAt(index);
            if (food is Blend)
            {
                int itemIndex = 0;
                foreach (var foodItem in ((Blend)food).Food)
                {
                    Food item = foodItem.Value;
                    this.UpdateMixFood(item, index, itemIndex);
                    itemIndex++;
                }
            }

            // The top-level food is updated last with a null blendIndex, so a Blend's own MixKg
            // and MixKgDryMatter are refreshed as well.
            this.UpdateMixFood(food, index, null);
        }

        /// <summary>
        /// Needs MixTotal set; an empty MixTotal throws. Example: 25 percent of a MixTotal of 1000
        /// gives 250 MixKg. A share left empty (a cleared cell) counts as 0.
        /// </summary>
        private void UpdateMixFood(Food f, int index, int? blendIndex)
        {
            FoodAttribute foodAttribute = null;

            if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.SupplementPercent, out foodAttribute))
            {
                // Without a SupplementPercent attribute nothing is written, so any earlier MixKg
                // and MixKgDryMatter stay in place.
                f.UpdateFoodAttribute(FoodAttributeTypeEnum.MixKg, new FoodAttribute(foodAttribute.Quantity.GetValueOrDefault() * this.MixTotal.Value / 100));

                // Dry matter is recalculated right after MixKg so that it never uses a stale
                // MixKg. It finds the food again by index and blendIndex rather than using f.
                this.UpdateDryMatterMixKg(index, blendIndex);
            }
        }
        private void UpdateDryMatterMixKg(int index, int? blendIndex)
        {
            Food food = this.Food.ElementAt(index);
            // A child is picked only when blendIndex is given and the food is a non-empty Blend;
            // otherwise the top-level food is used.
            if (blendIndex != null && food is Blend && ((Blend)food).Food != null && ((Blend)food).Food.Count > 0)
            {
                food = ((Blend)food).Food.ElementAt(blendIndex.Value).Value;
            }

            FoodAttribute drymatter = null;
            FoodAttribute mixkg = null;
            // Both DryMatter and MixKg must exist, otherwise MixKgDryMatter is left as it was. A
            // null quantity counts as 0: DryMatter 2 with MixKg 250 stores 500, and a null
            // DryMatter stores 0.
            if (food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out drymatter) && food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.MixKg, out mixkg))
            {
                double drymatterValue = drymatter.Quantity == null ? 0 : drymatter.Quantity.Value;
                double mixkgValue = mixkg.Quantity == null ? 0 : mixkg.Quantity.Value;
                food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixKgDryMatter, new FoodAttribute(drymatterValue * mixkgValue));
            }
        }
        public double SumNaturalMatterValue()
        {
            // The factor 1.0 / 100.0 is written in floating point so that it equals 0.01; the
            // integer expression 1 / 100 would be 0.
            return this.SumProductAttributeFormulationn(FoodAttributeTypeEnum.NaturalMatterValue, FoodAttributeTypeEnum.SupplementPercent, 1.0 / 100.0);

        }
        public double SumSupplementPercent()
        {
            return this.SumAttributeFormulationn(FoodAttributeTypeEnum.SupplementPercent);
        }

        public double SumMixKg()
        {
            return this.SumAttributeFormulationn(FoodAttributeTypeEnum.MixKg);
        }

        public override IDictionary<string, Nutrient> GetNutrientResult()
        {
            return this.GetNutrientResult(FoodAttributeTypeEnum.SupplementPercent, FormulationnEnum.Supplement);
        }

        public override double SumDryMatter()
        {
            return this.SumProductAttributeFormulationn(FoodAttributeTypeEnum.DryMatter, FoodAttributeTypeEnum.SupplementPercent, 1.0 / 100.0);
        }

        /// <summary>
        /// Returns MixKg / 1000 times NaturalMatterValue, so 250 MixKg at 800 gives 0.25 × 800 =
        /// 200. The result is 0 when either attribute is absent, and an attribute present with a
        /// null Quantity throws InvalidOperationException.
        /// </summary>
        public double CalcMixKgCost(int index)
        {
            var food = this.Food.ElementAt(index);
            double totalCalculated = 0;

            FoodAttribute mixkg = null;
            FoodAttribute naturalmatter = null;

            if (food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.MixKg, out mixkg)
                &&  food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.NaturalMatterValue, out naturalmatter))
            {
                totalCalculated += (((mixkg.Quantity.Value / 1000) * naturalmatter.Quantity.Value));
            }
            
            return totalCalculated;
        }

        /// <summary>
        /// Same calculation as the overload above, applied to a food taken from the given
        /// collection instead of this formulation's Food.
        /// </summary>
        public double CalcMixKgCost(ICollection<Food> food, int index)
        {
            var f = food.ElementAt(index);
            double totalCalculated = 0;

            FoodAttribute mixkg = null;
            FoodAttribute naturalmatter = null;

            if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.MixKg, out mixkg)
                && f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.NaturalMatterValue, out naturalmatter))
            {
                totalCalculated += (((mixkg.Quantity.Value / 1000) * naturalmatter.Quantity.Value));
            }

            return totalCalculated;
        }

        /// <summary>
        /// Returns NaturalMatterValue / DryMatter × 100, so 500 over 50 gives 1000, and 0 when
        /// either attribute is absent. Because the math is in double, a DryMatter of 0 gives
        /// Infinity, or NaN when NaturalMatterValue is also 0.
        /// </summary>
        public double CalcDryMatterValue(int index)
        {
            var food = this.Food.ElementAt(index);
            double totalCalculated = 0;

            FoodAttribute drymatter = null;
            FoodAttribute naturalmatter = null;

            if (food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out drymatter)
                && food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.NaturalMatterValue, out naturalmatter))
            {
                totalCalculated += ((naturalmatter.Quantity.Value / drymatter.Quantity.Value) * 100.0);
            }

            return totalCalculated;
        }
        public double CalcDryMatterValue(ICollection<Food> food, int index)
        {
            var f = food.ElementAt(index);
            double totalCalculated = 0;

            FoodAttribute drymatter = null;
            FoodAttribute naturalmatter = null;

            if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out drymatter)
                && f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.NaturalMatterValue, out naturalmatter))
            {
                totalCalculated += ((naturalmatter.Quantity.Value / drymatter.Quantity.Value) * 100.00);
            }

            return totalCalculated;
        }
        public double SumMixKgDryMatter()
        {
            return this.SumAttributeFormulationn(FoodAttributeTypeEnum.MixKgDryMatter);
        }

        /// <summary>
        /// True if SupplementCategory, PeriodFormulationn or Consumption differs from the other
        /// formulation. Consumption compares as a nullable, so null against null counts as equal
        /// and null against a number counts as a change.
        /// </summary>
        public bool UpdateRestriction(SupplementFormulationn supplementFormulationn)
        {
            bool result = false;

            if (this.SupplementCategory != supplementFormulationn.SupplementCategory)
            {
                result = true;
            }

            if (this.PeriodFormulationn != supplementFormulationn.PeriodFormulationn)
            {
                result = true;
            }

            if (this.Consumption != supplementFormulationn.Consumption)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Sets the Quantity of NaturalMatterMax, NaturalMatterMin and ReduceCost to null. The
        /// attributes stay in the dictionary, and an absent one stays absent.
        /// </summary>
        public override void SetFoodRestrictionDefaultFood(Food food)
        {
            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.NaturalMatterMax))
            {
                food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMax].Quantity = null;
            }

            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.NaturalMatterMin))
            {
                food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMin].Quantity = null;
            }

            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
            {
                food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity = null;
            }
        }

        /// <summary>
        /// Average weight is (EndWeight + StartWeight) / 2 / 100, multiplied by Consumption / 1000
        /// and then by SupplementPercent / 100. Weights 300 and 400 give 3.5, Consumption 1000
        /// gives 3.5, and SupplementPercent 20 gives 0.7. Null weights, a null Consumption or a
        /// missing SupplementPercent throw.
        /// </summary>
        internal double CalcNaturalMatterConsumption(ICollection<Food> food, int index)
        {
            var supplement = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity.Value;

            var averageWeight = ((this.EndWeight.Value + this.StartWeight.Value) / 2) / 100;
            var naturalMatter = (double)((this.Consumption / (double)1000) * averageWeight);
            return naturalMatter *  supplement / 100;
        }

        /// <summary>
        /// Multiplies NaturalMatterValue / 1000 by the consumption above, so 800 and 0.7 give 0.56.
        /// A null quantity makes the product null, and the cast then throws.
        /// </summary>
        internal double CalcOxPerDay(ICollection<Food> food, int index)
        {
            var naturalMatterFood = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity / 1000;
            double naturalMatterConsumption = this.CalcNaturalMatterConsumption(food, index);

            return (double)(naturalMatterFood * naturalMatterConsumption);
        }

        /// <summary>
        /// Scales the consumption by ConfinementDay and AnimalQuantity and then divides by 1000, so
        /// 0.7 × 100 × 50 = 3500 gives 3.5. A null count makes the result null, and the cast then
        /// throws.
        /// </summary>
        internal double CalcConsumptionTotal(ICollection<Food> food, int index)
        {
            double? resultConfinement = null;
            double naturalMatterConsumption = this.CalcNaturalMatterConsumption(food, index);

            double? resultAnimal = null;
            double? resultTon = null;
            resultConfinement = naturalMatterConsumption * this.ConfinementDay;
            resultAnimal = resultConfinement * this.AnimalQuantity;
            resultTon = resultAnimal / 1000;

            return (double)resultTon;
        }

        /// <summary>
        /// Multiplies the CalcConsumptionTotal result by NaturalMatterValue, so 3.5 and 800 give
        /// 2800. A null quantity makes the cast throw.
        /// </summary>
        internal double CalcEstimatedPurchaseCostTotal(ICollection<Food> food, int index)
        {
            var naturalMatter = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity;
            double consumption = this.CalcConsumptionTotal(food, index);
            double? result = consumption * naturalMatter;
            return (double)result;
        }
    }
}
