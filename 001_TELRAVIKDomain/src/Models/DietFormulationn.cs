/*
 * Computes an animal diet formulation. From start and end weight, daily gain, dry matter intake,
 * yields, prices and costs, it derives confinement days, produced weight, daily and total costs,
 * revenues and per-food intake figures. Most cost results go through CalcConfinementDay and
 * CalcDailyNutritionalCost. UpdateFoodAttributes refreshes a food's DryMatterValue, and
 * UpdateTotals turns the selected foods' dry matter shares into amounts and natural matter shares.
 * It also stores DryMatterTotal and NaturalMatterTotal, which SumDryMatter reads. Some results are
 * divided by 15 only under the pt-BR UI culture, and many methods read .Value on nullable inputs,
 * so those inputs must be set first.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Infrastructure.Convert;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace TELRAVIK.Domain.Models {

    public class DietFormulationn : Formulationn {

        public int DietFormulationnId { get; set; }

        public PhaseEnum PhaseEnum { get; set; }

        public BreedTypeEnum BreedTypeEnum { get; set; }

        public GenderEnum GenderEnum { get; set; }

        public double? StartWeight { get; set; }

        public double? EndWeight { get; set; }

        public double? AverageDailyGain { get; set; }

        public double? DryMatterConsumption { get; set; }

        public int? AnimalQuantity { get; set; }

        public double? InputYield { get; set; }

        public double? OutYield { get; set; }

        public double? Result { get; set; }

        public double? Purchase { get; set; }

        public double? Sale { get; set; }

        public double? OperationalCost { get; set; }

        public double? OtherCost { get; set; }

        public string Observation { get; set; }

        public double DryMatterTotal { get; set; }

        public double NaturalMatterTotal { get; set; }

        public override FoodAttributeTypeEnum GetFoodAttributeTypeEnumOfFormulationn() {
            return FoodAttributeTypeEnum.DryMatterFormulationn;
        }

        public override int GetId() {
            return DietFormulationnId;
        }

        public override FormulationnEnum GetFormulationnTypeEnum() {
            return FormulationnEnum.Diet;
        }

        /// <summary>
        /// Missing inputs count as 0. Yields are percentages, e.g. OutYield 55 on EndWeight 500
        /// gives 275, minus StartWeight 300 at InputYield 50 (150), which leaves 125. Under the
        /// pt-BR UI culture the result is divided by 15 (8.333); under any other culture 125 is
        /// returned. A negative result is possible and is not clamped.
        /// </summary>
        public double CalcArrobaProduced() {
            double outYieldValue = !OutYield.HasValue ? (double)0.0 : OutYield.Value;
            double endWeight = !EndWeight.HasValue ? (double)0.0 : EndWeight.Value;
            double startWeight = !StartWeight.HasValue ? (double)0.0 : StartWeight.Value;
            double inputYield = !InputYield.HasValue ? (double)0.0 : InputYield.Value;

            var resultado = ((outYieldValue / 100d) * endWeight) - (startWeight * (inputYield / 100));
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "pt-BR") {
                return resultado / 15;
            }
            return resultado;
        }

        public double CalcArrobaProducedCostTotal() {
            double arrobaProduced = CalcArrobaProduced();
            if (arrobaProduced == 0d) {
                return (double)0.0;
            }
            // Other cost is not added here, because CalcDailyNutritionalCostTotal already
            // spreads it over the confinement days.
            return (CalcDailyNutritionalCostTotal() * CalcConfinementDay()) / arrobaProduced;
        }

        /// <summary>
        /// Unlike CalcArrobaProducedCostTotal, this counts only the feed cost, without operational
        /// or other cost. A zero produced amount returns 0 instead of dividing by zero.
        /// </summary>
        public double CalcArrobaProducedCost() {
            //dieta.valorDiariaFormalador * calc.dias.confinamento / calc.qtde.arrobas.produzida
            double arrobaProduced = CalcArrobaProduced();
            if (arrobaProduced == 0d) {
                return (double)0.0;
            }
            return (CalcConfinementDay() * CalcDailyNutritionalCost()) / arrobaProduced;
        }

        /// <summary>
        /// Returns 0 for any missing, negative or inverted weight and for a daily gain of zero or
        /// less, so callers can divide by or multiply with it safely. For example, (500 - 300) /
        /// 1.5 = 133.33 rounds to 133. Math.Round uses banker's rounding by default, so 2.5 becomes
        /// 2. Equal weights give 0 days.
        /// </summary>
        public int CalcConfinementDay() {
            if (EndWeight == null || StartWeight == null || AverageDailyGain == null ||
                EndWeight < StartWeight || AverageDailyGain <= 0 || EndWeight < 0 || StartWeight < 0) {
                return 0;
            }

            return (int)Math.Round((EndWeight.Value - StartWeight.Value) / AverageDailyGain.Value);
        }

        public double SumNaturalMatterValue() {
            // Passes NaturalMatterValue, NaturalMatterFormulationn and a factor of 0.01 to the
            // base class's weighted sum.
            return base.SumProductAttributeFormulationn(FoodAttributeTypeEnum.NaturalMatterValue, FoodAttributeTypeEnum.NaturalMatterFormulationn, 0.01);
        }

        public double SumNaturalMatterValuePerKg() {
            // Divides by 1000 to get a per-kg figure, matching the /1000 used on prices in
            // CalcOxPerDay.
            return SumNaturalMatterValue() /1000d;
        }

        /// <summary>
        /// Forwards unchanged to the base implementation, so callers holding this type reach it
        /// through a public member.
        /// </summary>
        public double SumProductAttributeFormulationn(FoodAttributeTypeEnum attributeType_1, FoodAttributeTypeEnum attributeType_2, double multiplicationFactor) {
            return base.SumProductAttributeFormulationn(attributeType_1, attributeType_2, multiplicationFactor);
        }

        public double CalcDailyNutritionalCost() {
            // DryMatterConsumption must be set, because .Value on a null nullable throws
            // InvalidOperationException.
            return SumDryMatterValuePerKg() * DryMatterConsumption.Value;
        }

        /// <summary>
        /// Daily cost is the operational cost plus the feed cost plus the other cost spread over
        /// the days. For example, 2 + 10 + 300/150 gives 14.
        /// </summary>
        public double CalcDailyNutritionalCostTotal() {
            double otherCost = !OtherCost.HasValue ? (double)0.0 : OtherCost.Value;
            double confinementDay = CalcConfinementDay();
            double operationalCost = !OperationalCost.HasValue ? (double)0.0 : OperationalCost.Value;

            // This returns before CalcDailyNutritionalCost is called. So zero days gives 0, with
            // no division by zero and no read of a null DryMatterConsumption.
            if (confinementDay == 0d) {
                return (double)0.0;
            }

            return operationalCost + CalcDailyNutritionalCost() + (otherCost / confinementDay);
        }

        public double SumDryMatterValue() {
            // The two attribute types are passed in the reverse order from SumNaturalMatterValue,
            // with the same 0.01 factor.
            return base.SumProductAttributeFormulationn(FoodAttributeTypeEnum.DryMatterFormulationn, FoodAttributeTypeEnum.DryMatterValue, 0.01);
        }

        public double SumDryMatterValuePerKg() {
            return SumDryMatterValue() / 1000d;
        }

        /// <summary>
        /// Dry matter as a percentage of natural matter, using the totals left by the last
        /// UpdateTotals call. For example, 8 and 16 give 50. It returns 0 until natural matter is
        /// positive.
        /// </summary>
        public override double SumDryMatter() {
            if (NaturalMatterTotal > 0d) {
                return (DryMatterTotal / NaturalMatterTotal) * 100d;
            }
            return 0d;
        }

        public double SumNaturalMatterFormulationn() {
            return SumAttributeFormulationn(FoodAttributeTypeEnum.NaturalMatterFormulationn);
        }

        /// <summary>
        /// blendIndex is passed through, but only index decides which food is refreshed.
        /// </summary>
        public override void UpdateFoodAttributes(int index, int? blendIndex) {
            UpdateDryMatterValue(index, blendIndex);
        }

        /// <summary>
        /// Does nothing when Food is null or index is negative. An index at or past the count makes
        /// ElementAt throw. For a Blend, each component is refreshed first and then the blend
        /// itself, since the blend carries its own attributes too.
        /// </summary>
        private void UpdateDryMatterValue(int index, int? blendIndex) {
            if (Food != null && index >= 0) {
                var food = Food.ElementAt(index);
                if (food is Blend) {
                    foreach (KeyValuePair<string, Food> foodItem in ((Blend)food).Food) {
                        var f = foodItem.Value;
                        UpdateDryMatterValueFood(f);
                    }
                }
                UpdateDryMatterValueFood(food);
            }
        }

        private void UpdateDryMatterValueFood(Food f) {
            FoodAttribute naturalMatterValue = null;
            FoodAttribute dryMatter = null;
            // A food lacking either attribute keeps whatever DryMatterValue it had.
            if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.NaturalMatterValue, out naturalMatterValue) &&
                f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out dryMatter)) {
                double quantity = 0d;
                if (dryMatter.Quantity > 0 && naturalMatterValue.Quantity.HasValue) {
                    // Price per unit of dry matter is the natural matter price divided by the dry
                    // matter percentage, e.g. 200 at 40% gives 500. A zero or missing dry matter
                    // percentage, or a price not typed yet, gives 0.
                    quantity = (((double)naturalMatterValue.Quantity / (double)dryMatter.Quantity) * 100d);
                }
                // The value is written even when it is 0, so an old price cannot linger after the
                // percentage is cleared.
                FoodAttribute dryMatterValue = new FoodAttribute(quantity);
                f.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterValue, dryMatterValue);
            }
        }

        /// <summary>
        /// Run this after changing selections, percentages or DryMatterConsumption, because
        /// SumDryMatter and the DMC/NMC texts read what it stores. The arrays are sized to the
        /// selected foods and filled in the same enumeration order that UpdateNaturalMatter walks
        /// again.
        /// </summary>
        public void UpdateTotals() {
            int selectedCount = 0;
            if (Food != null) {
                selectedCount = Food.Where(f => f.IsSelected).Count();
            }
            double[] naturalMatter = new double[selectedCount];
            double[] dryMatter = new double[selectedCount];

            int i = 0;
            // Totals are reset so that repeated calls do not accumulate.
            DryMatterTotal = 0d;
            NaturalMatterTotal = 0d;
            if (Food != null) {
                foreach (Food f in Food) {
                    if (f.IsSelected) {
                        FoodAttribute dryMatterFormulationn;
                        FoodAttribute naturalMatter_;

                        if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatterFormulationn, out dryMatterFormulationn)) {
                            if (dryMatterFormulationn.Quantity != null) {
                                // The food's dry matter share of the daily intake. For example,
                                // 40% of 10 gives 4. A set percentage with a null
                                // DryMatterConsumption throws here.
                                dryMatter[i] = (((double)dryMatterFormulationn.Quantity * (double)DryMatterConsumption) / 100d);
                                DryMatterTotal += dryMatter[i];
                            }
                        }

                        // The DryMatter percentage converts the dry amount back to natural matter.
                        // For example, 4 at 80% gives 5. A zero or missing percentage leaves 0.
                        if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out naturalMatter_)) {
                            double quantity = 0d;
                            if (naturalMatter_.Quantity > 0) {
                                quantity = (dryMatter[i] / (double)naturalMatter_.Quantity) * 100d;
                            }
                            naturalMatter[i] = quantity;
                            NaturalMatterTotal += naturalMatter[i];
                        }
                        // The counter advances for every selected food, even one missing
                        // attributes, so slot i stays tied to the i-th selected food.
                        i++;
                    }
                }
                UpdateNaturalMatter(naturalMatter);
            }
        }

        public double SumDryMatterFormulationn() {
            return SumAttributeFormulationn(FoodAttributeTypeEnum.DryMatterFormulationn);
        }

        /// <summary>
        /// Each selected food's natural matter share of the total, e.g. 5 of 20 gives 25%. A
        /// positive slot implies the food had both attributes, a non-zero DryMatter percentage and
        /// a positive total. That lets the Food overloads below divide and index without failing.
        /// </summary>
        private void UpdateNaturalMatter(double[] naturalMatter) {
            int i = 0;
            if (Food != null) {
                foreach (Food food in Food) {
                    if (food.IsSelected) {
                        if (naturalMatter[i] > 0) {
                            food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterFormulationn, new FoodAttribute(naturalMatter[i] / NaturalMatterTotal * 100));
                            food.DMCText = ConvertUtil.ToString(CalcDryMatterConsumption(food), 3);
                            food.NMCText = ConvertUtil.ToString(CalcNaturalMatterConsumption(food), 3);
                        } else {
                            // Foods with no natural matter get a zero share. Their texts are set
                            // to the fixed literal "0,000" regardless of culture.
                            food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterFormulationn, new FoodAttribute(0));
                            food.DMCText = "0,000";
                            food.NMCText = "0,000";
                        }
                        i++;
                    }
                }
            }
        }

        public override IDictionary<string, Nutrient> GetNutrientResult() {
            return GetNutrientResult(FoodAttributeTypeEnum.DryMatterFormulationn, FormulationnEnum.Diet);
        }

        /// <summary>
        /// Estimates daily dry matter intake from the daily gain and the mean of the start and end
        /// weights, using a quadratic in the mean weight. For example, 300 and 500 at a gain of 1.5
        /// give a mean of 400 and a result of 9.79. Any missing input gives null, and a negative
        /// estimate is clamped to 0.
        /// </summary>
        public double? CalcDryMatterConsumption() {
            double medium;
            double mediumPower;
            double weight;

            if (StartWeight == null || EndWeight == null || AverageDailyGain == null) {
                return null;
            }
            medium = (double)(StartWeight + EndWeight) / 2;
            mediumPower = Math.Pow(medium, 2);

            weight = Math.Round((double)(-0.542368177 + (0.764974716 * AverageDailyGain) + 0.030239872 * 1 * medium + -1.81896E-05 * mediumPower), 2);
            if (weight < 0d) {
                return 0d;
            }
            return weight;
        }

        /// <summary>
        /// Intake as a percentage of the mean weight. For example, 9.79 at a mean of 400 gives
        /// 2.4475. Missing inputs or a zero mean give 0.
        /// </summary>
        public double CalcDryMatterConsumptionPercent() {
            if (StartWeight == null || EndWeight == null || DryMatterConsumption == null) {
                return 0d;
            }
            double medium = (double)(StartWeight + EndWeight) / 2;
            if (medium == 0d) {
                return 0d;
            }
            return ((double)DryMatterConsumption * 100d) / medium;
        }

        /// <summary>
        /// Unlike CalcDailyNutritionalCostTotal, this has no zero-day guard, so
        /// DryMatterConsumption must be set even when there are 0 days.
        /// </summary>
        public double CalcFoodCost() {
            return (CalcConfinementDay() * CalcDailyNutritionalCost());
        }

        public double CalcOperacionalCostTotal() {
            double operacionalCost = !OperationalCost.HasValue ? (double)0.0 : OperationalCost.Value;
            return CalcConfinementDay() * operacionalCost;
        }

        /// <summary>
        /// StartWeight must be set even when Purchase is missing, because it is read before the
        /// zero check. For example, 300 at 50% gives 150. Under pt-BR that is 10 times a purchase
        /// price of 250, giving 2500.
        /// </summary>
        public double CalcPurchaseLeanBeef() {
            double inputYield = !InputYield.HasValue ? (double)0.0 : InputYield.Value;
            double purchase = !Purchase.HasValue ? (double)0.0 : Purchase.Value;

            double dry = (double)StartWeight.Value * (inputYield / 100d);
            if (purchase == 0d) {
                return (double)0.0;
            }

            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "pt-BR") {
                return ((dry / 15d) * purchase);
            }
            return dry * purchase;
        }

        /// <summary>
        /// Total cost adds other cost, purchase, feed and operational costs, each of which counts a
        /// missing value as 0.
        /// </summary>
        public double CalcCostTotal() {
            double otherCost = !OtherCost.HasValue ? (double)0.0 : OtherCost.Value;

            return otherCost + CalcPurchaseLeanBeef() + CalcFoodCost() + CalcOperacionalCostTotal();
        }

        /// <summary>
        /// This is reached only for a non-zero sale, and then EndWeight must be set for the cast.
        /// For example, 500 at 55% gives 275. Under pt-BR that is 18.333 times a sale price of 300,
        /// giving 5500.
        /// </summary>
        public double CalcRevenues() {
            double outYield = !OutYield.HasValue ? (double)0.0 : OutYield.Value;
            double sale = !Sale.HasValue ? (double)0.0 : Sale.Value;

            if (sale == 0d) {
                return (double)0.0;
            }
            double arrobaProduced = (double)(EndWeight * (outYield / 100d));
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "pt-BR") {
                return ((arrobaProduced / 15) * sale);
            }
            return arrobaProduced * sale;
        }

        /// <summary>
        /// The food's daily dry matter amount is its DryMatterFormulationn percentage of the
        /// intake, e.g. 40% of 10 gives 4. A missing attribute throws KeyNotFoundException, and
        /// null quantities throw InvalidOperationException. The three overloads differ only in
        /// where the food comes from.
        /// </summary>
        public double CalcDryMatterConsumption(int index) {
            double dryMatterFormulationn = Food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value;
            double dcmFormulationn = DryMatterConsumption.Value;
            return (dryMatterFormulationn * dcmFormulationn) / 100;
        }

        public double CalcDryMatterConsumption(ICollection<Food> food, int index) {
            double dryMatterFormulationn = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value;
            double dcmFormulationn = DryMatterConsumption.Value;
            return (dryMatterFormulationn * dcmFormulationn) / 100;
        }

        public double CalcDryMatterConsumption(Food food) {
            double dryMatterFormulationn = food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value;
            double dcmFormulationn = DryMatterConsumption.Value;
            return (dryMatterFormulationn * dcmFormulationn) / 100;
        }

        /// <summary>
        /// Converts the dry amount to natural matter through the food's DryMatter percentage. For
        /// example, 4 at 80% gives 5. A zero percentage yields infinity or NaN rather than an
        /// exception.
        /// </summary>
        public double CalcNaturalMatterConsumption(int index) {
            double dcmFormulationn = CalcDryMatterConsumption(index);
            double naturalMatterFormulationn = Food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity.Value;
            return (dcmFormulationn / naturalMatterFormulationn) * 100;
        }

        public double CalcNaturalMatterConsumption(ICollection<Food> food, int index) {
            double dcmFormulationn = CalcDryMatterConsumption(food, index);
            double naturalMatterFormulationn = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity.Value;
            return (dcmFormulationn / naturalMatterFormulationn) * 100;
        }

        public double CalcNaturalMatterConsumption(Food food) {
            double dcmFormulationn = CalcDryMatterConsumption(food);
            double naturalMatterFormulationn = food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity.Value;
            return (dcmFormulationn / naturalMatterFormulationn) * 100;
        }

        /// <summary>
        /// The price is divided by 1000 to match the per-kg scaling, then multiplied by the daily
        /// natural matter amount. For example, 200 gives 0.2, and times 5 that is 1.0.
        /// </summary>
        public double CalcOxPerDay(int index) {
            double naturalMatterFormulationn = Food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity.Value;
            return (naturalMatterFormulationn / 1000) * CalcNaturalMatterConsumption(index);
        }

        public double CalcOxPerDay(ICollection<Food> food, int index) {
            double naturalMatterFormulationn = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity.Value;
            return (naturalMatterFormulationn / 1000) * CalcNaturalMatterConsumption(food, index);
        }

        /// <summary>
        /// Daily natural matter times days times animals, divided by 1000. For example, 5 × 133 ×
        /// 100 / 1000 gives 66.5. A null AnimalQuantity throws on the cast.
        /// </summary>
        public double CalcConsumptionTotal(int index) {
            return (((CalcNaturalMatterConsumption(index) * CalcConfinementDay()) * (double)AnimalQuantity) / 1000);
        }

        public double CalcConsumptionTotal(ICollection<Food> food, int index) {
            return (((CalcNaturalMatterConsumption(food, index) * CalcConfinementDay()) *
                (double)AnimalQuantity) / 1000);
        }

        /// <summary>
        /// The raw price is used here without the /1000 seen in CalcOxPerDay, because the
        /// consumption total is already divided by 1000. For example, 200 × 66.5 gives 13300.
        /// </summary>
        public double CalcEstimatedPurchaseCostTotal(int index) {
            double price = Food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity.Value;
            return (price * CalcConsumptionTotal(index));
        }

        public double CalcEstimatedPurchaseCostTotal(ICollection<Food> food, int index) {
            double price = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity.Value;
            return (price * CalcConsumptionTotal(food, index));
        }

        /// <summary>
        /// Changes nothing. It returns true if any animal or performance input differs from the
        /// given formulation. Nullable comparisons treat two nulls as equal and a null against a
        /// value as different.
        /// </summary>
        public bool UpdateRestriction(DietFormulationn dietFormulationn) {
            bool isDietLoaded = false;
            if (this.PhaseEnum != dietFormulationn.PhaseEnum) {
                isDietLoaded = true;
            }
            if (this.BreedTypeEnum != dietFormulationn.BreedTypeEnum) {
                isDietLoaded = true;
            }
            if (this.GenderEnum != dietFormulationn.GenderEnum) {
                isDietLoaded = true;
            }
            if (this.StartWeight != dietFormulationn.StartWeight) {
                isDietLoaded = true;
            }
            if (this.EndWeight != dietFormulationn.EndWeight) {
                isDietLoaded = true;
            }
            if (this.AverageDailyGain != dietFormulationn.AverageDailyGain) {
                isDietLoaded = true;
            }
            if (this.DryMatterConsumption != dietFormulationn.DryMatterConsumption) {
                isDietLoaded = true;
            }
            return isDietLoaded;
        }

        /// <summary>
        /// Only attributes already present are touched, and no keys are added. Max and min go back
        /// to their defaults, or to null when no default exists. A default whose Quantity is null
        /// throws on the double cast. ReduceCost is always cleared.
        /// </summary>
        public override void SetFoodRestrictionDefaultFood(Food food) {
            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMax)) {
                if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMaxDefault)) {
                    food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMax].Quantity = (double)food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMaxDefault].Quantity;
                } else {
                    food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMax].Quantity = null;
                }
            }
            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMin)) {
                if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMinDefault)) {
                    food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMin].Quantity = (double)food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMinDefault].Quantity;
                } else {
                    food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMin].Quantity = null;
                }
            }
            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost)) {
                food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity = null;
            }
        }
    }
}
