/*
 * Builds chart images for a consolidated diet formulation and returns the string that
 * SaveTemporaryFile gives back for each chart. The constructor stores the formulation, its
 * nutrient totals and the user. It then passes the formulation to the base class's GetFoodChart
 * before any chart is requested, and the chart builders later read the inherited Food list.
 * CreateChart maps a ChartEnum to one of four builders: two pie charts of food inclusion, a 100%
 * column chart of each food's share of four nutrients, and a waterfall of per-head costs. The User
 * profile only changes how energy is counted in the nutrient chart.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Convert;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Forms.DataVisualization.Charting;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// State lives in public settable properties, and reassigning consolidatedDietFormulationn
    /// after construction does not call GetFoodChart again.
    /// </summary>
    public class ConsolidatedDietFormulationnChartDTO : BaseMSChartDTO
    {
        public ConsolidatedDietFormulationnChartDTO(ConsolidatedDietFormulationn consolidatedDietFormulationn, IDictionary<string, Nutrient> nutrient, User user)
        {
            this.consolidatedDietFormulationn = consolidatedDietFormulationn;
            Nutrient = nutrient;
            User = user;
            // Must run before CreateChart, because every builder except Cost iterates the base
            // class's Food list.
            GetFoodChart(this.consolidatedDietFormulationn);
        }

        public ConsolidatedDietFormulationn consolidatedDietFormulationn { get; set; }
        public User User { get; set; }
        /// <summary>
        /// Formulation-wide nutrient totals; CalcNutrient divides each food's contribution by a
        /// matching entry's Result.
        /// </summary>
        public IDictionary<string, Nutrient> Nutrient { get; set; }

        public override string CreateChart(ChartEnum chartEnum)
        {
            switch (chartEnum)
            {
                case ChartEnum.DryMatterPieChart:
                    return DryMatterPieChart();

                case ChartEnum.NaturalMatterPieChart:
                    return NaturalMatterPieChart();

                case ChartEnum.NutrientFoodPercent:
                    return NutrientFoodPercent();

                case ChartEnum.Cost:
                    return Cost();

                default:
                    break;
            }

            // Any ChartEnum value without a case yields null rather than a file result, so callers
            // have to check for it.
            return null;
        }

        private string Cost()
        {
            // Six waterfall bars in label order: revenue, feeding, operation, others, lean cow
            // purchase and estimated margin.
            double[] vector = new double[6];
            string[] labels = new string[] { Resources.Languages.StringsWords.Revenue, Resources.Languages.StringsWords.Feeding, Resources.Languages.StringsWords.Operation, Resources.Languages.StringsWords.Others, Resources.Languages.StringsWords.CowLean, Resources.Languages.StringsWords.EstimatedMarge };

            // A null OtherCost is charted as 0 instead of being dropped, which keeps the six
            // labels and six values aligned.
            var other = consolidatedDietFormulationn.OtherCost == null ? 0 : (double)consolidatedDietFormulationn.OtherCost.Value;

            vector[0] = consolidatedDietFormulationn.CalcRevenues();
            vector[1] = consolidatedDietFormulationn.CalcFoodCost();
            vector[2] = consolidatedDietFormulationn.CalcOperacionalCostTotal();
            vector[3] = other;
            vector[4] = consolidatedDietFormulationn.CalcPurchaseLeanBeef();
            // The last bar is the margin, revenue minus CalcCostTotal; for example, revenue 1200
            // and total cost 950 give 250.
            vector[5] = consolidatedDietFormulationn.CalcRevenues() - consolidatedDietFormulationn.CalcCostTotal();

            var chart = GetWaterfallChart(Resources.Languages.StringsWords.CostCompPerHead.ToUpper(), labels, vector.ToArray());
            return SaveTemporaryFile(chart, consolidatedDietFormulationn.Name);
        }

        private string NutrientFoodPercent()
        {
            //variáveis utilizadas no gráfico
            var data = new List<KeyValuePair<string, double[]>>();
            var labels = new List<string>();

            // Only selected foods with a positive dry matter quantity get a column; a null
            // quantity fails the > 0 test and is skipped as well.
            foreach (var item in this.Food)
            {
                //verifica se o usuário marcou como foi selecionado pelo usuário
                if (item.IsSelected)
                {
                    //Só calcula caso a quantidade de matéria seca exista
                    //Se a quantidade de matéria seca for 0 não divide por zero
                    if (item.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0)
                    {
                        // The vector order must match the four labels added below: energy,
                        // metabolizable protein, FDN, starch.
                        double[] vector = new double[4];

                        vector[0] = CalcNutrient(NutrientTypeEnum.Energy, item);
                        vector[1] = CalcNutrient(NutrientTypeEnum.MetabolizableProtein, item);
                        vector[2] = CalcNutrient(NutrientTypeEnum.FDN, item);
                        vector[3] = CalcNutrient(NutrientTypeEnum.Starch, item);

                        data.Add(new KeyValuePair<string, double[]>(item.ViewerName, vector));
                    }
                }
            }

            labels.Add(Resources.Languages.StringsWords.Energy);
            labels.Add(Resources.Languages.StringsWords.MetaProtein);
            labels.Add(Resources.Languages.StringsWords.FDN);
            labels.Add(Resources.Languages.StringsWords.Starch);

            // Columns are ordered by ViewerName descending, not by value.
            data = data.OrderByDescending(l => l.Key).ToList();

            var chart = Get100ColumnChart(Resources.Languages.StringsWords.PartiIngrentNutri.ToUpper(), labels.ToArray(), data);

            return SaveTemporaryFile(chart, consolidatedDietFormulationn.Name);
        }

        private double CalcNutrient(NutrientTypeEnum nutrientType, Food food)
        {
            // Throws if a food holds two nutrients of the type. Among the formulation's totals, the
            // restriction on the type (e.g. the diet's energy limit, in ELg or EM by profile) comes first.
            var foodNutrient = food.Nutrient.Values.SingleOrDefault(fn => fn.Nutrient.NutrientTypeEnum == nutrientType);
            var nutrient = Nutrient.Values.Where(n => n.NutrientTypeEnum == nutrientType).OrderByDescending(n => n.IsRestriction).FirstOrDefault();

            //Cuidado:
            //Caso a formulação não obtenha esse nutriente esse item não entrará no gráfico
            //Caso a substância seja nula o método abortará e não continuará nesse item
            if (foodNutrient != null && nutrient != null)
            {
                double quantity = foodNutrient.Quantity;

                // For the Coordinator profile, the food's energy value is first converted by
                // CalculateEnergy, and a null result counts as 0.
                if (nutrientType == NutrientTypeEnum.Energy && User.Profile == ProfileEnum.Coordinator)
                    quantity = food.CalculateEnergy(quantity) ?? 0;

                // Share = nutrient per unit of dry matter × the food's dry matter ÷ the
                // formulation total, rounded to two places; for example, 2.5 × 4 / 20 = 0.5. The
                // .Value access relies on NutrientFoodPercent having skipped foods with no
                // positive dry matter.
                return Math.Round((quantity * (double)food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value) / nutrient.Result, 2);
            }

            // A food lacking the nutrient, or a formulation with no total for it, gives 0 for that
            // segment.
            return 0;
        }

        /// <summary>
        /// Pie chart of each selected food's dry matter inclusion; foods at zero or below are left
        /// out, so no empty slices appear.
        /// </summary>
        private string DryMatterPieChart()
        {
            ICollection<double> series = new List<double>();
            ICollection<string> labels = new List<string>();

            foreach (var item in Food)
            {
                if (item.IsSelected)
                {
                    // This reads Quantity.Value before any test, so a selected food with a null
                    // dry matter quantity throws InvalidOperationException.
                    double val = (double)item.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value;
                    if (val > 0)
                    {
                        labels.Add(item.ViewerName);
                        // The slice value goes through ConvertUtil.Truncate with two places,
                        // whereas CalcNutrient uses Math.Round.
                        series.Add(ConvertUtil.Truncate(val, 2));
                    }
                }
            }

            var chart = GetPieChart(Resources.Languages.StringsWords.IncludMS.ToUpper(), labels.ToArray(), series.ToArray());
            return SaveTemporaryFile(chart, consolidatedDietFormulationn.Name);
        }

        /// <summary>
        /// Uses the same filtering and truncation as DryMatterPieChart, applied to the
        /// NaturalMatterFormulationn quantity; a null quantity on a selected food throws here too.
        /// </summary>
        private string NaturalMatterPieChart()
        {
            ICollection<double> series = new List<double>();
            ICollection<string> labels = new List<string>();

            foreach (var item in Food)
            {
                if (item.IsSelected)
                {
                    double val = (double)item.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterFormulationn].Quantity.Value;
                    if (val > 0)
                    {
                        labels.Add(item.ViewerName);
                        series.Add(ConvertUtil.Truncate(val, 2));
                    }
                }
            }

            var chart = GetPieChart(Resources.Languages.StringsWords.IncludMatNature.ToUpper(), labels.ToArray(), series.ToArray());
            return SaveTemporaryFile(chart, consolidatedDietFormulationn.Name);
        }
    }
}
