/*
 * Merges an ordered list of DietFormulationn phases into one consolidated diet. Consolidate takes
 * entry data from the first phase and exit data from the last, and weights daily gain and dry
 * matter intake by each phase's confinement days. It then regroups the selected ingredients by
 * ViewerName into new Food items whose attributes are day-weighted averages, and UpdateTotals
 * turns the shares into daily amounts. ConfinementDay and the kept phase list are set only by
 * Consolidate, so the cost, revenue and Sum*Value methods need it to run first. Per-ingredient
 * calculators locate a food by index into Food, by index into a given collection, or by instance.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Infrastructure.Convert;
using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// Adds animal, period and price fields to Formulationn; the totals and the day count are
    /// filled by Consolidate and UpdateTotals.
    /// </summary>
    public class ConsolidatedDietFormulationn : Formulationn
    {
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

        /// <summary>
        /// Sum of the daily dry matter amounts of the selected foods, rebuilt by UpdateTotals;
        /// SumDryMatter divides it by NaturalMatterTotal.
        /// </summary>
        public double DryMatterTotal { get; set; }

        public double NaturalMatterTotal { get; set; }

        /// <summary>
        /// Total days across all merged phases, summed in Consolidate; every per-day to
        /// whole-period conversion in this class multiplies or divides by it.
        /// </summary>
        private int ConfinementDay;

        /// <summary>
        /// Phases given to Consolidate, kept so the Sum*Value methods and FormulationnIsOk can walk
        /// or index them.
        /// </summary>
        private List<DietFormulationn> _dietFormulationns;

        /// <summary>
        /// The list must be non-empty and in phase order: First() throws on an empty list, and the
        /// first and last entries supply the entry and exit values.
        /// </summary>
        public void Consolidate(List<DietFormulationn> dietFormulationns, User user,
            IRestrictionDietDefaultRepository restrictionDietRespository,
            IDictionary<string, Nutrient> nutrient,
            INutrientService nutrientService)
        {
            _dietFormulationns = dietFormulationns;
            Farm = _dietFormulationns.First().Farm;

            var first = dietFormulationns.First();
            var last = dietFormulationns.Last();

            // Entry-side values come from the first phase and exit-side values from the last;
            // phases of 300→400 kg and 400→500 kg give StartWeight 300 and EndWeight 500.
            BreedTypeEnum = first.BreedTypeEnum;
            StartWeight = first.StartWeight;
            InputYield = first.InputYield;
            EndWeight = last.EndWeight;
            OutYield = last.OutYield;

            double totalAverageDailyGain = 0.0;
            double totalDryMatterConsumption = 0.0;

            ConfinementDay = 0;

            // aux is empty for the first phase and ", " afterwards, so phases named A and B
            // produce the name " (A, B)".
            Name = " (";

            var aux = "";
            foreach (var dietFormulationn in _dietFormulationns)
            {
                var confinementDay = dietFormulationn.CalcConfinementDay();

                // Each phase's daily gain and intake are multiplied by its days; .Value throws if
                // a phase lacks either figure, because the nullable product is then null.
                totalAverageDailyGain += (dietFormulationn.AverageDailyGain * confinementDay).Value;
                totalDryMatterConsumption += (dietFormulationn.DryMatterConsumption * confinementDay).Value;
                ConfinementDay += confinementDay;
                Name += aux + dietFormulationn.Name;
                aux = ", ";
            }

            Name += ")";

            // Day-weighted means. For example, a gain of 1.2 over 60 days and 1.5 over 40 days
            // gives (72 + 60) / 100 = 1.32.
            AverageDailyGain = totalAverageDailyGain / ConfinementDay;
            DryMatterConsumption = totalDryMatterConsumption / ConfinementDay;

            // Herd size, other and operational costs and purchase price come from the first phase;
            // the sale price comes from the last.
            AnimalQuantity = first.AnimalQuantity;
            OtherCost = first.OtherCost;
            OperationalCost = first.OperationalCost;
            Purchase = first.Purchase;

            Sale = last.Sale;

            #region Preenchendo FoodList
            // Flat list of every selected ingredient with a positive dry matter share across all
            // phases; blends are opened and their components added one by one.
            var foodList = new List<Food>();


            Food = new List<Food>();
            foreach (var dietFormulationn in dietFormulationns)
            {
                foreach (var food in dietFormulationn.Food)
                {
                    if (food is Blend blend)
                    {
                        foreach (var item in blend.Food)
                        {
                            var i = item.Value;
                            if (i.IsSelected && i.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0)
                            {
                                // Blend components get their consumption texts from the phase that
                                // owns them before joining the list; plain foods are added
                                // unchanged.
                                i.NMCText = dietFormulationn.CalcNaturalMatterConsumption(i).ToString();
                                i.DMCText = dietFormulationn.CalcDryMatterConsumption(i).ToString();
                                foodList.Add(i);
                            }
                        }
                    }
                    else
                    {
                        if(food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity>0)
                        {
                            foodList.Add(food);
                        }
                    }
                    
                }
            }
            #endregion


            #region Somando Valores dos Ingredientes Iguais em varios Formulationn
            // The same ingredient used in several phases collapses into one group by ViewerName.
            // Each sum weights by the confinement days of the phase reached through the food's
            // Formulationn, so that cast throws for a food whose Formulationn is not a
            // DietFormulationn.
            var newFormulationnlist = from g in foodList
                                      group g by new { g.ViewerName } into s

                                      select new
                                      {
                                          // Category and Nutrient come from the group's first
                                          // food. Price is weighted by NMC times days, and dry
                                          // matter percent by days. The days counted for dry
                                          // matter skip foods whose dry matter is zero. The
                                          // formulation share is weighted by days times the
                                          // phase's dry matter intake.
                                          s.First().FoodCategory,
                                          s.Key.ViewerName,
                                          s.First().Nutrient,
                                          SumNaturalMatterValueWeighted = s.Sum(i => i.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity *
                                          i.NMC * ((DietFormulationn)i.Formulationn).CalcConfinementDay()).Value,
                                          SumNaturalMatterConsumptionWeighted = s.Sum(i => i.NMC * ((DietFormulationn)i.Formulationn).CalcConfinementDay()).Value, //Soma dos ingredientes> MNa
                                          DryMatter = s.Sum(i => i.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity *
                                           ((DietFormulationn)i.Formulationn).CalcConfinementDay()).Value,
                                          ConditionalSumConfinementDaysForDryMatterCalculation = s.Sum(i => i.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity != 0 ? ((DietFormulationn)i.Formulationn).CalcConfinementDay() : 0),
                                          SumDryMatterFormulationnWeighted = s.Sum(i => i.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity * ((DietFormulationn)i.Formulationn).CalcConfinementDay() *
                                           ((DietFormulationn)i.Formulationn).DryMatterConsumption).Value
                                      };

            // Each group becomes a new Food owned by this consolidated formulation, so later
            // consumption calls use the consolidated intake.
            foreach (var item in newFormulationnlist)
            {
                var food = new Food();
                food.ViewerName = item.ViewerName;
                food.Formulationn = this;
                food.IsSelected = true;
                food.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();
                food.FoodCategory = item.FoodCategory;
                food.Nutrient = item.Nutrient;

                // Consumption-weighted price. For example, a price of 200 at NMC 10 for 60 days
                // and 220 at NMC 12 for 40 days gives (120000 + 105600) / 1080 ≈ 208.89.
                food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, new FoodAttribute(item.SumNaturalMatterValueWeighted / item.SumNaturalMatterConsumptionWeighted));
                // Price per unit of dry matter is the natural matter price divided by the averaged
                // dry matter percent times 100; 208.89 at 40% gives about 522.2.
                food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterValue, new FoodAttribute((item.SumNaturalMatterValueWeighted /
                    item.SumNaturalMatterConsumptionWeighted) / (item.DryMatter / item.ConditionalSumConfinementDaysForDryMatterCalculation) * 100));
                food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, new FoodAttribute(item.DryMatter / item.ConditionalSumConfinementDaysForDryMatterCalculation));
                // Share of all dry matter eaten over the period. For example, 20% in a 60-day
                // phase at 8 intake and 30% in a 40-day phase at 10 gives a consolidated intake of
                // 8.8. The share is then (9600 + 12000) / (100 × 8.8) ≈ 24.55%.
                food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterFormulationn, new FoodAttribute(item.SumDryMatterFormulationnWeighted / (CalcConfinementDay() * (double)DryMatterConsumption)));
                // Placeholder zero; UpdateTotals later writes the real natural matter share.
                food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterFormulationn, new FoodAttribute(0));
                // These texts are replaced with three-decimal values when UpdateTotals runs below.
                food.DMCText = CalcDryMatterConsumption(food).ToString();
                food.NMCText = CalcNaturalMatterConsumption(food).ToString();
                this.Food.Add(food);
            }

            UpdateFoodAttributes();
            // Must follow the food rebuild, because it derives the totals and natural matter
            // shares from the new DryMatterFormulationn values.
            UpdateTotals();

            #endregion
        }

        /// <summary>
        /// Throws ValidationException only when both weights are present and the last phase's end
        /// weight is not above the first phase's start weight; a missing weight skips the check.
        /// </summary>
        public void FormulationnIsOk(IDictionary<string, Nutrient> nutrient, FormulationnEnum formulationnEnum)
        {
            if (_dietFormulationns.Last().EndWeight.GetValueOrDefault() <= _dietFormulationns.First().StartWeight.GetValueOrDefault()
                && _dietFormulationns.Last().EndWeight.HasValue && _dietFormulationns.First().StartWeight.HasValue)
                throw new ValidationException(Resources.Languages.StringsWords.InitWeight);
        }

        /// <summary>
        /// Diet ingredient shares are read from the DryMatterFormulationn attribute.
        /// </summary>
        public override FoodAttributeTypeEnum GetFoodAttributeTypeEnumOfFormulationn()
        {
            return FoodAttributeTypeEnum.DryMatterFormulationn;
        }

        public override int GetId()
        {
            return DietFormulationnId;
        }

        public override FormulationnEnum GetFormulationnTypeEnum()
        {
            return FormulationnEnum.Diet;
        }

        /// <summary>
        /// Scales a phase figure by that phase's share of the total days; 10 over 60 of 100 days
        /// gives 6. Summing this over all phases gives a day-weighted mean.
        /// </summary>
        private double WeightedValue(double value, DietFormulationn dietFormulationn)
        {
            return (value * dietFormulationn.CalcConfinementDay()) / CalcConfinementDay();
        }

        /// <summary>
        /// Output weight times output yield, minus entry weight times entry yield, with missing
        /// values taken as 0. For example, 500 at 55% minus 300 at 50% gives 125, which is divided
        /// by 15 (8.33) when the UI culture is pt-BR.
        /// </summary>
        public double CalcArrobaProduced()
        {
            var outYield = OutYield ?? 0;
            var endWeight = EndWeight ?? 0;
            var startWeight = StartWeight ?? 0;
            var inputYield = InputYield ?? 0;
            var num = ((outYield / 100) * endWeight) - (startWeight * (inputYield / 100));
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "pt-BR")
                return num / 15;
            return num;
        }

        /// <summary>
        /// Total daily cost over the whole period divided by the amount produced; zero production
        /// returns 0 instead of dividing.
        /// </summary>
        public double CalcArrobaProducedCostTotal()
        {
            var arrow = CalcArrobaProduced();
            if (arrow == 0) return 0.0;
            return (CalcDailyNutritionalCostTotal() * CalcConfinementDay()) / arrow;
        }

        /// <summary>
        /// Same as the total version but with nutritional cost only; 100 days × 4.4 over 8.33 gives
        /// about 52.8.
        /// </summary>
        public double CalcArrobaProducedCost()
        {
            var arrow = CalcArrobaProduced();
            if (arrow == 0) return 0.0;
            return (CalcConfinementDay() * CalcDailyNutritionalCost()) / arrow;
        }

        public int CalcConfinementDay()
        {
            return ConfinementDay;
        }

        /// <summary>
        /// Day-weighted mean of each phase's product of natural matter price and natural matter
        /// share, scaled by 0.01 inside the phase call.
        /// </summary>
        public double SumNaturalMatterValue()
        {
            double sum = 0.0;
            foreach (var dietFormulationn in _dietFormulationns)
            {
                sum += WeightedValue(dietFormulationn.SumProductAttributeFormulationn(FoodAttributeTypeEnum.NaturalMatterValue, FoodAttributeTypeEnum.NaturalMatterFormulationn, 0.01), dietFormulationn);
            }
            return sum;
        }

        /// <summary>
        /// Each phase's SumNaturalMatterValue divided by 1000, averaged by days across phases.
        /// </summary>
        public double SumNaturalMatterValuePerKg()
        {
            double sum = 0.0;
            foreach (var dietFormulationn in _dietFormulationns)
            {
                sum += WeightedValue((dietFormulationn.SumNaturalMatterValue() / 1000), dietFormulationn);
            }
            return sum;
        }

        /// <summary>
        /// Dry matter price per kg times daily dry matter intake; for example, 0.5 × 8.8 = 4.4. The
        /// cast throws if DryMatterConsumption is null.
        /// </summary>
        public double CalcDailyNutritionalCost()
        {
            return SumDryMatterValuePerKg() * (double)DryMatterConsumption;
        }

        /// <summary>
        /// Operational cost plus nutritional cost plus other cost spread over the days. For
        /// example, 2 + 4.4 + 300 / 100 = 9.4. With zero days it returns 0.
        /// </summary>
        public double CalcDailyNutritionalCostTotal()
        {
            var other = this.OtherCost ?? 0;
            var confinementDay = this.CalcConfinementDay();
            var operationalCost = OperationalCost ?? 0;

            if (confinementDay == 0)
                return 0.0; //evita dividição por zero
            return (operationalCost + CalcDailyNutritionalCost() + (other / confinementDay));
        }

        public double SumDryMatterValue()
        {
            double sum = 0.0;
            foreach (var dietFormulationn in _dietFormulationns)
            {
                sum += WeightedValue(dietFormulationn.SumProductAttributeFormulationn(FoodAttributeTypeEnum.DryMatterFormulationn, FoodAttributeTypeEnum.DryMatterValue, 0.01), dietFormulationn);
            }
            return sum;
        }

        public double SumDryMatterValuePerKg()
        {
            double sum = 0.0;
            foreach (var dietFormulationn in _dietFormulationns)
            {
                sum += WeightedValue((dietFormulationn.SumDryMatterValue() / 1000), dietFormulationn);
            }
            return sum;
        }

        /// <summary>
        /// Dry matter percent of the whole daily mix; 8.8 dry over 20 natural gives 44. It returns
        /// 0 while there is no natural matter.
        /// </summary>
        public override double SumDryMatter()
        {
            if (NaturalMatterTotal > 0)
                return DryMatterTotal / NaturalMatterTotal * 100;
            return 0;
        }

        public double SumNaturalMatterFormulationn()
        {
            return SumAttributeFormulationn(FoodAttributeTypeEnum.NaturalMatterFormulationn);
        }

        /// <summary>
        /// Refreshes the dry matter price of one food, and of its components if it is a blend, then
        /// rebuilds every total.
        /// </summary>
        public override void UpdateFoodAttributes(int index, int? blendIndex)
        {
            UpdateDryMatterValue(index, blendIndex);
            UpdateTotals();
        }

        /// <summary>
        /// A null Food list or a negative index does nothing; an index past the end makes ElementAt
        /// throw.
        /// </summary>
        private void UpdateDryMatterValue(int index, int? blendIndex)
        {
            if (Food != null)
            {
                if (index >= 0)
                {
                    var food = Food.ElementAt(index);
                    if (food is Blend)
                    {
                        foreach (var blendFood in ((Blend)food).Food)
                        {
                            var f = blendFood.Value;
                            UpdateDryMatterValueFood(f);
                        }
                    }

                    UpdateDryMatterValueFood(food);
                }
            }
        }

        /// <summary>
        /// Dry matter price is the natural matter price divided by the dry matter percent times
        /// 100, so 200 at 40% gives 500. A non-positive percent stores 0, and a food missing either
        /// attribute is left unchanged.
        /// </summary>
        private void UpdateDryMatterValueFood(Food f)
        {
            FoodAttribute naturalMatter = null;
            FoodAttribute dryMatter = null;

            if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.NaturalMatterValue, out naturalMatter) &&
                f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out dryMatter))
            {
                double quantity = 0;
                if (dryMatter.Quantity > 0)
                    quantity = naturalMatter.Quantity.Value / dryMatter.Quantity.Value * 100;
                var attribute = new FoodAttribute(quantity);
                f.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterValue, attribute);
            }
        }

        /// <summary>
        /// The arrays are sized by the selected count, and i advances only on selected foods.
        /// UpdateNaturalMatter walks Food in the same order, so each value pairs with its food.
        /// Food contents and selections must not change between the two steps.
        /// </summary>
        public void UpdateTotals()
        {
            int countSelecteds = 0;
            if (Food != null)
                countSelecteds = Food.Where(f => f.IsSelected).Count();

            var dryMatter = new double[countSelecteds];
            var naturalMatter = new double[countSelecteds];
            var i = 0;
            DryMatterTotal = 0.0;
            NaturalMatterTotal = 0.0;
            if (Food != null)
            {
                foreach (var f in Food)
                {
                    if (f.IsSelected)
                    {
                        FoodAttribute dryMatterFormulationn = null;
                        FoodAttribute dryMatterFood = null;
                        if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatterFormulationn, out dryMatterFormulationn))
                        {
                            if (dryMatterFormulationn.Quantity != null)//Para evitar erro de materiais novos sendo criados pelo próprio usuário
                            {
                                // Daily dry matter is the share times intake / 100, so 25% of 8.8
                                // gives 2.2. DryMatterConsumption.Value throws if intake is unset
                                // while a share exists.
                                dryMatter[i] = dryMatterFormulationn.Quantity.Value * DryMatterConsumption.Value / 100;
                                DryMatterTotal += dryMatter[i];
                            }
                        }
                        if (f.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.DryMatter, out dryMatterFood))
                        {
                            double value = 0;
                            if (dryMatterFood.Quantity > 0)
                                value = dryMatter[i] / dryMatterFood.Quantity.Value * 100;
                            naturalMatter[i] = value;
                            NaturalMatterTotal += naturalMatter[i];
                        }
                        i++;
                    }
                }
                // Runs after the loop because each share divides by the finished
                // NaturalMatterTotal.
                UpdateNaturalMatter(naturalMatter);
            }
        }

        public double SumDryMatterFormulationn()
        {
            return SumAttributeFormulationn(FoodAttributeTypeEnum.DryMatterFormulationn);
        }

        /// <summary>
        /// Each selected food's share is its natural matter over the total times 100; 5.5 of 20
        /// gives 27.5%. Foods with no natural matter get a zero share and zero texts.
        /// </summary>
        private void UpdateNaturalMatter(double[] naturalMatter)
        {
            int i = 0;
            if (Food != null)
            {
                foreach (var f in Food)
                {
                    if (f.IsSelected)
                    {
                        if (naturalMatter[i] > 0)
                        {
                            f.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterFormulationn, new FoodAttribute(naturalMatter[i] / NaturalMatterTotal * 100));
                            f.DMCText = ConvertUtil.ToString(CalcDryMatterConsumption(f), 3);
                            f.NMCText = ConvertUtil.ToString(CalcNaturalMatterConsumption(f), 3);
                        }
                        else
                        {
                            f.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterFormulationn, new FoodAttribute(0));
                            f.DMCText = "0,000";
                            f.NMCText = "0,000";
                        }
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Nutrient results are weighted by the dry matter share, as a diet.
        /// </summary>
        public override IDictionary<string, Nutrient> GetNutrientResult()
        {
            return GetNutrientResult(FoodAttributeTypeEnum.DryMatterFormulationn, FormulationnEnum.Diet);
        }

        /// <summary>
        /// Estimates daily dry matter intake from daily gain and mean weight, rounded to two
        /// decimals and clamped at 0. It returns null if any input is missing. For start 300, end
        /// 500 and gain 1.5, the result is -0.5424 + 1.1475 + 12.0959 - 2.9103 ≈ 9.79.
        /// </summary>
        public double? CalcDryMatterConsumption()
        {
            if (StartWeight == null || EndWeight == null || AverageDailyGain == null)
                return null;
            double pesoMedio = (StartWeight + EndWeight).Value / 2;
            double pesoMedio2 = Math.Pow(pesoMedio, 2);

            double? valor = -0.542368177;
            valor += (0.764974716 * AverageDailyGain);
            valor += 0.030239872 * pesoMedio;
            valor += -0.0000181896 * pesoMedio2;

            valor = Math.Round(valor.Value, 2);

            if (valor < 0.0)
                return 0.0;

            return valor;
        }


        /// <summary>
        /// Intake as a percent of mean body weight; 8.8 over (300 + 500) / 2 gives 2.2. The final
        /// cast throws if intake or either weight is null.
        /// </summary>
        public double CalcDryMatterConsumptionPercent()
        {

            double? matterConsumption = DryMatterConsumption;
            double? averageWeight = (EndWeight + StartWeight) / 2;
            double x = 100;
            double? ms = matterConsumption / averageWeight;
            return (double)(ms * x);
        }

        /// <summary>
        /// Nutritional cost for the whole period; 100 days × 4.4 gives 440.
        /// </summary>
        public double CalcFoodCost()
        {
            return CalcConfinementDay() * CalcDailyNutritionalCost();
        }

        /// <summary>
        /// Operational cost per day times days, with a missing cost taken as 0.
        /// </summary>
        public double CalcOperacionalCostTotal()
        {
            var operationalCost = OperationalCost ?? 0;
            return CalcConfinementDay() * operationalCost;
        }

        /// <summary>
        /// A zero or missing purchase price returns 0 before StartWeight.Value is read. Otherwise
        /// start weight times entry yield is priced, for example 300 × 50% = 150, which becomes 10
        /// under pt-BR.
        /// </summary>
        public double CalcPurchaseLeanBeef()
        {
            var inputYield = InputYield ?? 0;
            var purchase = Purchase ?? 0;
            if ((purchase) == 0) return 0.0; //evita dividição por zero

            var num = StartWeight.Value * (inputYield / 100);
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "pt-BR")
                return (num / 15) * purchase;
            return num * purchase;
        }

        /// <summary>
        /// Sums other cost, purchase, food and operational costs; each part treats a missing value
        /// as 0 except where its own method requires one.
        /// </summary>
        public double CalcCostTotal()
        {
            var otherCost = OtherCost ?? 0;
            return otherCost + CalcPurchaseLeanBeef() + CalcFoodCost() + CalcOperacionalCostTotal();
        }

        /// <summary>
        /// A zero or missing sale price returns 0 before EndWeight is cast. Otherwise end weight
        /// times output yield is priced, for example 500 × 55% = 275, which becomes about 18.33
        /// under pt-BR.
        /// </summary>
        public double CalcRevenues()
        {
            double outYield = OutYield != null ? (double)OutYield : 0;
            double sale = Sale != null ? (double)Sale : 0;
            if ((sale) == 0) return 0.0; //evita dividição por zero

            double part1 = ((double)EndWeight * (outYield / 100));
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "pt-BR")
                return (part1 / 15) * sale;
            return part1 * sale;
        }

        /// <summary>
        /// Daily dry matter of one ingredient is its share times intake / 100; the cast throws if
        /// either is null. The three overloads differ only in how the food is found.
        /// </summary>
        public double CalcDryMatterConsumption(int index)
        {

            double? dryMatter = this.Food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity;
            double? dryMatterConsumption = DryMatterConsumption;
            double? dmcR1 = dryMatter * dryMatterConsumption;
            double x = 100;
            double? result = dmcR1 / x;
            return (double)result;
        }

        public double CalcDryMatterConsumption(ICollection<Food> food, int index)
        {

            double? dryMatter = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity;
            double? dryMatterConsumption = DryMatterConsumption;
            double? dmcR1 = dryMatter * dryMatterConsumption;
            double x = 100;
            double? result = dmcR1 / x;
            return (double)result;
        }

        public double CalcDryMatterConsumption(Food food)
        {
            double? dryMatter = food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity;
            double? dryMatterConsumption = DryMatterConsumption;
            double? dmcR1 = dryMatter * dryMatterConsumption;
            double x = 100;
            double? result = dmcR1 / x;
            return (double)result;
        }

        /// <summary>
        /// Daily natural matter is that dry matter divided by the food's dry matter percent times
        /// 100, so 2.2 at 40% gives 5.5.
        /// </summary>
        public double CalcNaturalMatterConsumption(int index)
        {
            double naturalMatter = CalcDryMatterConsumption(index);
            double? dryMatter = this.Food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity;
            double? r1 = (naturalMatter / dryMatter);
            double x = 100;
            double? result = (r1 * x);
            return (double)result;
        }

        public double CalcNaturalMatterConsumption(ICollection<Food> food, int index)
        {
            double naturalMatter = CalcDryMatterConsumption(food, index);
            double? dryMatter = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity;
            double? r1 = (naturalMatter / dryMatter);
            double x = 100;
            double? result = (r1 * x);
            return (double)result;
        }


        public double CalcNaturalMatterConsumption(Food food)
        {
            double naturalMatter = CalcDryMatterConsumption(food);
            double? dryMatter = food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity;
            double? r1 = (naturalMatter / dryMatter);
            double x = 100;
            double? result = (r1 * x);
            return (double)result;
        }

        /// <summary>
        /// Natural matter price divided by 1000, times daily natural matter; 200 / 1000 × 5.5 gives
        /// 1.1.
        /// </summary>
        public double CalcOxPerDay(int index)
        {
            double? r0 = this.Food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity;
            double y = 1000;
            double? x = (r0 / y);
            double NaturalMatterR3 = CalcNaturalMatterConsumption(index);
            double? result = (x * NaturalMatterR3);
            return (double)result;
        }

        public double CalcOxPerDay(ICollection<Food> food, int index)
        {
            double? r0 = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity;
            double y = 1000;
            double? x = (r0 / y);
            double NaturalMatterR3 = CalcNaturalMatterConsumption(food, index);
            double? result = (x * NaturalMatterR3);
            return (double)result;
        }

        /// <summary>
        /// Daily natural matter times days times animals, divided by 1000; 5.5 × 100 × 50 / 1000
        /// gives 27.5. The cast throws if AnimalQuantity is null.
        /// </summary>
        public double CalcConsumptionTotal(int index)
        {

            double? r1 = CalcNaturalMatterConsumption(index) * CalcConfinementDay();
            double? r2 = AnimalQuantity;
            double? r3 = r1 * r2;
            double y = 1000;
            double? result = r3 / y;
            return (double)result;
        }

        public double CalcConsumptionTotal(ICollection<Food> food, int index)
        {

            double? r1 = CalcNaturalMatterConsumption(food, index) * CalcConfinementDay();
            double? r2 = AnimalQuantity;
            double? r3 = r1 * r2;
            double y = 1000;
            double? result = r3 / y;
            return (double)result;
        }

        /// <summary>
        /// Price times total consumption; 200 × 27.5 gives 5500.
        /// </summary>
        public double CalcEstimatedPurchaseCostTotal(int index)
        {
            double? matterValue = this.Food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity;
            double consumptionTotal = CalcConsumptionTotal(index);
            double? result = matterValue * consumptionTotal;
            return (double)result;
        }

        public double CalcEstimatedPurchaseCostTotal(ICollection<Food> food, int index)
        {
            double? matterValue = food.ElementAt(index).FoodAttribute[FoodAttributeTypeEnum.NaturalMatterValue].Quantity;
            double consumptionTotal = CalcConsumptionTotal(food, index);
            double? result = matterValue * consumptionTotal;
            return (double)result;
        }

        /// <summary>
        /// Returns true if any of the seven phase, animal or intake fields differs from the given
        /// phase; nullable values compare equal only when both are null or hold the same number.
        /// </summary>
        public bool UpdateRestriction(DietFormulationn dietFormulationn)
        {
            bool isChange = false;
            if (PhaseEnum != dietFormulationn.PhaseEnum)
                isChange = true;
            if (BreedTypeEnum != dietFormulationn.BreedTypeEnum)
                isChange = true;
            if (GenderEnum != dietFormulationn.GenderEnum)
                isChange = true;
            if (StartWeight != dietFormulationn.StartWeight)
                isChange = true;
            if (EndWeight != dietFormulationn.EndWeight)
                isChange = true;
            if (AverageDailyGain != dietFormulationn.AverageDailyGain)
                isChange = true;
            if (DryMatterConsumption != dietFormulationn.DryMatterConsumption)
                isChange = true;

            return isChange;
        }

        /// <summary>
        /// Resets the dry matter limits to their default values when a default exists, and to null
        /// otherwise; ReduceCost is cleared. Absent attributes are left alone, and the cast throws
        /// if a default is present but holds null.
        /// </summary>
        public override void SetFoodRestrictionDefaultFood(Food food)
        {
            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMax))
            {
                if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMaxDefault))
                {
                    food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMax].Quantity = (double)food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMaxDefault].Quantity;
                }
                else
                {
                    food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMax].Quantity = null;
                }
            }
            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMin))
            {
                if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMinDefault))
                {
                    food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMin].Quantity = (double)food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMinDefault].Quantity;
                }
                else
                {
                    food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMin].Quantity = null;
                }
            }

            if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
            {
                food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity = null;
            }
        }
    }
}
