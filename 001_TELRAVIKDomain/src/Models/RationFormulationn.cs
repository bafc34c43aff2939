using System;
using System.Collections.Generic;
using TELRAVIK.Domain.Enums;
using System.Linq;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// Ration formulation whose food shares are expressed as RationPercent, from which mix
    /// kilograms, dry matter, costs and consumption totals are derived per food. Consumption is a
    /// percentage of live weight.
    /// </summary>
    public class RationFormulationn : Formulationn
    {
        public int RationFormulationnId { get; set; }
        public RationCategoryEnum RationCategoryEnum { get; set; }
        public double? StartWeight { get; set; }
        public double? EndWeight { get; set; }
        public int? ConfinementDay { get; set; }
        public int? AnimalQuantity { get; set; }
        public double? Consumption { get; set; }
        public int? MixTotal { get; set; }
        public double? BagTotal { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Observation { get; set; }

        public override FoodAttributeTypeEnum GetFoodAttributeTypeEnumOfFormulationn()
        {
            return FoodAttributeTypeEnum.RationPercent;
        }

        public override int GetId()
        {
            return this.RationFormulationnId;
        }

        public override FormulationnEnum GetFormulationnTypeEnum()
        {
            return FormulationnEnum.Ration;
        }

        public override void UpdateFoodAttributes(int index, int? blendIndex)
        {
            this.UpdateMixKg(index, blendIndex);
        }

        /// <summary>
        /// Recomputes MixKg for the food at index and, for a Blend, for each of its inner foods
        /// first; the outer food is always processed last.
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

            this.UpdateMixFood(food, index, null);
        }

        /// <summary>
        /// Needs MixTotal set; an empty MixTotal throws. Example: 25 percent of a MixTotal of 1000
        /// gives 250 MixKg. A share left empty (a cleared cell) counts as 0.
        /// </summary>
        private void UpdateMixFood(Food f, int index, int? blendIndex)
        {
            FoodAttribute foodAttribute = null;

            if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.RationPercent, out foodAttribute))
            {
                f.UpdateFoodAttribute(FoodAttributeTypeEnum.MixKg, new FoodAttribute(foodAttribute.Quantity.GetValueOrDefault() * this.MixTotal.Value / 100));

                this.UpdateDryMatterMixKg(index, blendIndex);
            }
        }

        /// <summary>
        /// With a blendIndex, targets that blend item instead of the outer food; an empty or null
        /// blend leaves the outer food in place.
        /// </summary>
        private void UpdateDryMatterMixKg(int index, int? blendIndex)
        {
            Food food = this.Food.ElementAt(index);
            if (blendIndex != null && food is Blend && ((Blend)food).Food != null && ((Blend)food).Food.Count > 0)
            {
                food = ((Blend)food).Food.ElementAt(blendIndex.Value).Value;
            }

            FoodAttribute drymatter = null;
            FoodAttribute mixkg = null;
            if (food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out drymatter) && food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.MixKg, out mixkg))
            {
                double drymatterValue = drymatter.Quantity == null ? 0 : drymatter.Quantity.Value;
                double mixkgValue = mixkg.Quantity == null ? 0 : mixkg.Quantity.Value;
                food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixKgDryMatter, new FoodAttribute(drymatterValue * mixkgValue));
            }
        }

        /// <summary>
        /// Weighted by RationPercent scaled to a fraction, e.g. a value of 200 at 10 percent adds
        /// 20.
        /// </summary>
        public double SumNaturalMatterValue()
        {
            return this.SumProductAttributeFormulationn(FoodAttributeTypeEnum.NaturalMatterValue, FoodAttributeTypeEnum.RationPercent, 1.0 / 100.0);
        }

        /// <summary>
        /// Must be 100 (or 0 before any share is given) for the ration to be formulated.
        /// </summary>
        public double SumRationPercent()
        {
            return this.SumAttributeFormulationn(FoodAttributeTypeEnum.RationPercent);
        }

        public double SumMixKg()
        {
            return this.SumAttributeFormulationn(FoodAttributeTypeEnum.MixKg);
        }

        public override IDictionary<string, Nutrient> GetNutrientResult()
        {
            return this.GetNutrientResult(FoodAttributeTypeEnum.RationPercent, FormulationnEnum.Ration);
        }

        public override double SumDryMatter()
        {
            return this.SumProductAttributeFormulationn(FoodAttributeTypeEnum.DryMatter, FoodAttributeTypeEnum.RationPercent, 1.0 / 100.0);
        }

        /// <summary>
        /// Cost of the food's share of the mix: MixKg is turned into thousands before multiplying,
        /// e.g. 250 MixKg at 800 gives 200. Returns 0 when either attribute is absent.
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
        /// Natural matter value divided by dry matter, times 100; a dry matter of zero yields
        /// infinity or NaN rather than an exception.
        /// </summary>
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
        /// Returns true when the category or the consumption differ from the other formulation, so
        /// restrictions must be recomputed.
        /// </summary>
        public bool UpdateRestriction(RationFormulationn rationFormulationn)
        {
            bool result = false;

            if (this.RationCategoryEnum != rationFormulationn.RationCategoryEnum)
            {
                result = true;
            }

            if (this.Consumption != rationFormulationn.Consumption)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Resets the natural matter limits to their defaults, or clears them when no default
        /// exists, and always clears ReduceCost. Absent keys are left absent. The defaults are the
        /// library limits, given for a ration eaten at 2% of live weight, so they are scaled to
        /// the consumption: a maximum of 3 becomes 4 at 1.5%.
        /// </summary>
        public override void SetFoodRestrictionDefaultFood(Food food)
        {
            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.NaturalMatterMax))
            {
                FoodAttribute maxDefault = null;
                food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.NaturalMatterMaxDefault, out maxDefault);
                food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMax].Quantity = maxDefault == null ? null : maxDefault.Quantity * 2 / this.Consumption;
            }

            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.NaturalMatterMin))
            {
                FoodAttribute minDefault = null;
                food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.NaturalMatterMinDefault, out minDefault);
                food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMin].Quantity = minDefault == null ? null : minDefault.Quantity * 2 / this.Consumption;
            }

            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
            {
                food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity = null;
            }
        }

        /// <summary>
        /// Kilograms of the food eaten per animal per day: the mean weight times the consumption
        /// (percent of live weight) times the food's RationPercent. Example: weights 300 and 500
        /// average 400; 2 percent of that is 8 kg, and 25 percent of that is 2.
        /// </summary>
        internal double CalcNaturalMatterConsumption(ICollection<Food> food, int index)
        {
            var ration = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity.Value;

            var averageWeight = (this.EndWeight.Value + this.StartWeight.Value) / 2;
            var naturalMatter = (double)(averageWeight * this.Consumption / 100);
            return naturalMatter * ration / 100;
        }

        /// <summary>
        /// NaturalMatterValue is divided by 1000 before multiplying by the food's consumption.
        /// </summary>
        internal double CalcOxPerDay(ICollection<Food> food, int index)
        {
            var naturalMatterFood = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity / 1000;
            double naturalMatterConsumption = this.CalcNaturalMatterConsumption(food, index);

            return (double)(naturalMatterFood * naturalMatterConsumption);
        }

        /// <summary>
        /// Consumption per animal times ConfinementDay times AnimalQuantity, divided by 1000.
        /// Example: 2 times 100 days times 50 animals is 10000, giving 10. A null day or animal
        /// count makes the cast throw.
        /// </summary>
        internal double CalcConsumptionTotal(ICollection<Food> food, int index)
        {
            double naturalMatterConsumption = this.CalcNaturalMatterConsumption(food, index);

            double? resultConfinement = naturalMatterConsumption * this.ConfinementDay;
            double? resultAnimal = resultConfinement * this.AnimalQuantity;
            double? resultTon = resultAnimal / 1000;

            return (double)resultTon;
        }

        /// <summary>
        /// Consumption total times NaturalMatterValue; a null value makes the cast throw.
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
