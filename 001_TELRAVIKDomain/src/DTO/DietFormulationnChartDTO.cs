/*
 * Turns a diet formulation into chart files, where each builder returns the string from
 * SaveTemporaryFile, named after the formulation. Construction stores the formulation, its
 * nutrient totals and the requesting user. It then calls the base class's GetFoodChart with the
 * formulation, and the builders later iterate the inherited Food list. CreateChart picks one of
 * four builders by ChartEnum: pies of dry and natural matter inclusion, a 100% column of each
 * food's share of energy, protein, FDN and starch, and a per-head cost waterfall. Only the energy
 * figure depends on the user's profile.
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
    public class DietFormulationnChartDTO : BaseMSChartDTO
    {
        public DietFormulationnChartDTO(DietFormulationn dietFormulationn, IDictionary<string, Nutrient> nutrient, User user)
        {
            DietFormulationn = dietFormulationn;
            Nutrient = nutrient;
            User = user;
            // Called once here, before any CreateChart call; assigning a new DietFormulationn
            // later leaves the base class's Food untouched by this class.
            GetFoodChart(DietFormulationn);
        }

        public User User { get; set; }
        public DietFormulationn DietFormulationn { get; set; }
        /// <summary>
        /// Totals for the whole formulation, used as the denominator in CalcNutrient.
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

            // Unhandled chart kinds return null instead of throwing.
            return null;
        }

        private string Cost()
        {
            // Bar order matches the labels: revenue, feeding, operation, others, lean cow
            // purchase, estimated margin.
            double[] vector = new double[6];
            string[] labels = new string[] { Resources.Languages.StringsWords.Revenue, Resources.Languages.StringsWords.Feeding, Resources.Languages.StringsWords.Operation, Resources.Languages.StringsWords.Others, Resources.Languages.StringsWords.CowLean, Resources.Languages.StringsWords.EstimatedMarge };

            // A missing OtherCost becomes 0 so the "others" bar still exists.
            var other = DietFormulationn.OtherCost == null ? 0 : (double)DietFormulationn.OtherCost.Value;

            vector[0] = DietFormulationn.CalcRevenues();
            vector[1] = DietFormulationn.CalcFoodCost();
            vector[2] = DietFormulationn.CalcOperacionalCostTotal();
            vector[3] = other;
            vector[4] = DietFormulationn.CalcPurchaseLeanBeef();
            // The margin bar is revenue minus CalcCostTotal; revenue 800 and total cost 820 give
            // −20.
            vector[5] = DietFormulationn.CalcRevenues() - DietFormulationn.CalcCostTotal();

            var chart = GetWaterfallChart(Resources.Languages.StringsWords.CostCompPerHead.ToUpper(), labels, vector.ToArray());
            return SaveTemporaryFile(chart, DietFormulationn.Name);
        }

        private string NutrientFoodPercent()
        {
            //variáveis utilizadas no gráfico
            var data = new List<KeyValuePair<string, double[]>>();
            var labels = new List<string>();

            // Foods that are unselected, or whose dry matter quantity is null or not positive,
            // produce no column.
            foreach (var item in this.Food)
            {
                //verifica se o usuário marcou como foi selecionado pelo usuário
                if (item.IsSelected)
                {
                    //Só calcula caso a quantidade de matéria seca exista
                    //Se a quantidade de matéria seca for 0 não divide por zero
                    if (item.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity > 0)
                    {
                        // Index order is tied to the label list built after the loop; changing one
                        // requires changing the other.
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

            // Sorting uses the food name in descending order, which decides the column order in
            // the chart.
            data = data.OrderByDescending(l => l.Key).ToList();

            var chart = Get100ColumnChart(Resources.Languages.StringsWords.PartiIngrentNutri.ToUpper(), labels.ToArray(), data);

            return SaveTemporaryFile(chart, DietFormulationn.Name);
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

                // Only Coordinator users get energy recalculated through CalculateEnergy, and a
                // null from it becomes 0.
                if (nutrientType == NutrientTypeEnum.Energy && User.Profile == ProfileEnum.Coordinator)
                    quantity = food.CalculateEnergy(quantity) ?? 0;

                // Share is (quantity × food dry matter) ÷ formulation total, rounded to two
                // decimals; for example, 3 × 5 / 60 = 0.25.
                return Math.Round((quantity * (double)food.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value) / nutrient.Result, 2);
            }

            // Reached when the food or the formulation has no nutrient of this type, so the
            // segment is 0.
            return 0;
        }

        /// <summary>
        /// Pie chart of dry matter inclusion per selected food, keeping only positive quantities.
        /// </summary>
        private string DryMatterPieChart()
        {
            ICollection<double> series = new List<double>();
            ICollection<string> labels = new List<string>();

            foreach (var item in Food)
            {
                if (item.IsSelected)
                {
                    // A selected food whose dry matter quantity is null throws here, since .Value
                    // is read before the > 0 check.
                    double val = (double)item.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value;
                    if (val > 0)
                    {
                        labels.Add(item.ViewerName);
                        // The value is passed through ConvertUtil.Truncate at two places, not
                        // Math.Round.
                        series.Add(ConvertUtil.Truncate(val, 2));
                    }
                }
            }

            var chart = GetPieChart(Resources.Languages.StringsWords.IncludMS.ToUpper(), labels.ToArray(), series.ToArray());
            return SaveTemporaryFile(chart, DietFormulationn.Name);
        }

        /// <summary>
        /// Mirrors DryMatterPieChart on the NaturalMatterFormulationn quantity, with the same null
        /// and zero handling.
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
            return SaveTemporaryFile(chart, DietFormulationn.Name);
        }
    }
}
