/*
 * Builds chart images for a supplement formulation. The constructor stores the formulation, its
 * nutrient totals and the user, then calls GetFoodChart, and CreateChart later dispatches to one
 * of two builders. Both builders walk the inherited Food collection and keep only selected foods
 * with a positive supplement percentage. Each passes its numbers to a base-class chart factory and
 * returns what SaveTemporaryFile gives back for the formulation's name.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using CONUTIL = TELRAVIK.Infrastructure.Convert;
using RES = Resources.Languages;

namespace TELRAVIK.Domain.DTO
{
    public class SupplementFormulationnChartDTO : BaseMSChartDTO
    {
        #region Constructor
        /// <summary>
        /// The properties are assigned before GetFoodChart runs, so they are set before any chart
        /// can be requested.
        /// </summary>
        public SupplementFormulationnChartDTO(SupplementFormulationn supplementFormulationn, IDictionary<string, Nutrient> nutrient, User user)
        {
            SupplementFormulationn = supplementFormulationn;
            Nutrient = nutrient;
            User = user;
            GetFoodChart(SupplementFormulationn);
        }
        #endregion

        #region Properties
        public IDictionary<string, Nutrient> Nutrient { get; set; }
        public SupplementFormulationn SupplementFormulationn { get; set; }
        public User User { get; set; }
        #endregion

        #region Methods
        public override string CreateChart(ChartEnum chartEnum)
        {
            // Any other ChartEnum value falls through and yields null, so callers must check the
            // result.
            switch (chartEnum)
            {
                case ChartEnum.NaturalMatterPieChart:
                    return NaturalMatterPieChart();
                case ChartEnum.NutrientFoodPercent:
                    return NutrientFoodPercent();
            }
            return null;
        }

        private string NutrientFoodPercent()
        {
            ICollection<KeyValuePair<string, double[]>> listNutrientFood = new List<KeyValuePair<string, double[]>>();
            // Maps a nutrient column name to its localized axis label; only nutrients whose
            // formulation result is positive are added, so it holds zero to four entries.
            IDictionary<string, string> nutrientChart = new Dictionary<string, string>();

            if (IsInChart("Calcio (%)"))
                nutrientChart.Add("Calcio (%)", RES.StringsWords.CalciumAccented);
            if (IsInChart("Fosforo (%)"))
                nutrientChart.Add("Fosforo (%)", RES.StringsWords.PhosphorAccented);
            if (IsInChart("Sodio (%)"))
                nutrientChart.Add("Sodio (%)", RES.StringsWords.SodiumAccented);
            if (IsInChart("NNP eq. Proteico (%)"))
                nutrientChart.Add("NNP eq. Proteico (%)", RES.StringsWords.MnpProteico);

            foreach (Food food in Food)
            {
                // A null SupplementPercent quantity compares as false, so such foods are skipped
                // along with unselected ones.
                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity > 0)
                {
                    // Slot i matches label i because ElementAt and Values.ToArray enumerate the
                    // same dictionary in the same order.
                    double[] aux = new double[nutrientChart.Count];
                    for (int i = 0; i < aux.Length; i++)
                    {
                        aux[i] = CalcNutrient(nutrientChart.ElementAt(i).Key, food);
                    }
                    listNutrientFood.Add(new KeyValuePair<string, double[]>(food.ViewerName, aux));
                }
            }

            listNutrientFood = listNutrientFood.OrderByDescending(l => l.Key).ToList();

            var chart = Get100ColumnChart($"{RES.StringsWords.Participation.ToUpper()} {RES.StringsWords.Of.ToUpper()} {RES.StringsWords.Ingredients.ToUpper()} {RES.StringsWords.Nos.ToUpper()} {RES.StringsWords.Nutrients.ToUpper()}", nutrientChart.Values.ToArray(), listNutrientFood);
            return SaveTemporaryFile(chart, SupplementFormulationn.Name);
        }

        /// <summary>
        /// Returns true only when exactly one nutrient has this column name and its Result is above
        /// zero; SingleOrDefault throws if the name appears twice. A positive Result keeps
        /// CalcNutrient's later division away from zero.
        /// </summary>
        private bool IsInChart(string nutrientName)
        {
            var nutrient = Nutrient.Values.Where(n => n.ColumnName == nutrientName).SingleOrDefault();
            if (nutrient != null)
                if (nutrient.Result > 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Computes the food's share of a formulation nutrient: its amount after ConvertDryMatter,
        /// times its supplement percent, divided by the formulation's Result and rounded to two
        /// places. For example, 20 at 10 percent against a Result of 4 gives 20*10/4 = 50. Returns
        /// 0 when the food or the formulation lacks the nutrient.
        /// </summary>
        private double CalcNutrient(string nutrientName, Food food)
        {
            var foodNutrient = food.Nutrient.Values.Where(fn => fn.Nutrient.ColumnName == nutrientName).SingleOrDefault();
            var nutrient = Nutrient.Values.Where(n => n.ColumnName == nutrientName).SingleOrDefault();
            if (foodNutrient != null && nutrient != null)
                return Math.Round((foodNutrient.Nutrient.ConvertDryMatter(FormulationnEnum.Supplement, food.FoodCategory.FoodCategoryTypeEnum, food.FoodAttribute[FoodAttributeTypeEnum.DryMatter], foodNutrient.Quantity) * (double)food.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity.Value) / nutrient.Result, 2);
            return 0;
        }

        private string NaturalMatterPieChart()
        {
            ICollection<double> listPercent = new List<double>();
            ICollection<string> listLegend = new List<string>();
            // Legend and percent lists grow together, so entry i of one labels entry i of the
            // other; foods keep the collection's order here, unlike the sorted column chart.
            foreach (Food food in Food)
            {
                if (food.IsSelected)
                {
                    double aux = (double)food.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity.Value;
                    if (aux > 0)
                    {
                        listLegend.Add(food.ViewerName);
                        listPercent.Add(CONUTIL.ConvertUtil.Truncate(aux, 2));
                    }
                }
            }
            var chart = GetPieChart(RES.StringsWords.IncludMatNature.ToUpper(), listLegend.ToArray(), listPercent.ToArray());
            return SaveTemporaryFile(chart, SupplementFormulationn.Name);
        }
        #endregion
    }
}
