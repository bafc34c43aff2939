/*
 * Builds chart images for a ration formulation and returns whatever SaveTemporaryFile yields,
 * named after the formulation. CreateChart picks one of two builders. The pie chart shows each
 * selected food's ration percent. The 100% column chart shows each food's share of four nutrients.
 * Both builders walk the inherited Food collection and keep only selected foods with a positive
 * RationPercent. The Nutrient dictionary supplies the ration-level Result values used as
 * denominators, and the User profile changes how energy is computed.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Convert;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;

namespace TELRAVIK.Domain.DTO
{
    public class RationFormulationnChartDTO : BaseMSChartDTO
    {
        /// <summary>
        /// The three properties are assigned before GetFoodChart runs, because the chart builders
        /// later read them.
        /// </summary>
        public RationFormulationnChartDTO(RationFormulationn rationFormulationn, IDictionary<string, Nutrient> nutrient, User user)
        {
            RationFormulationn = rationFormulationn;
            Nutrient = nutrient;
            User = user;
            GetFoodChart(RationFormulationn);
        }

        public IDictionary<string, Nutrient> Nutrient { get; set; }
        public RationFormulationn RationFormulationn { get; set; }
        public User User { get; set; }

        /// <summary>
        /// Any ChartEnum value other than the two handled falls through and yields null instead of
        /// a file.
        /// </summary>
        public override string CreateChart(ChartEnum chartEnum)
        {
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
            // Each food gets four values in the same order as xValues below (NDT, gross protein,
            // FDN, CNF), so both lists must change together.
            ICollection<KeyValuePair<string, double[]>> Foods = new List<KeyValuePair<string, double[]>>();
            var xValues = new List<string>();

            //calculo do nutriente para cada alimento 
            foreach (Food food in Food)
                if (food.IsSelected && food.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity > 0)
                    Foods.Add(new KeyValuePair<string, double[]>(food.ViewerName, new double[] { CalcNutrientNDT(food), CalcNutrient(NutrientTypeEnum.GrossProtein, food), CalcNutrient(NutrientTypeEnum.FDN, food), CalcNutrient(NutrientTypeEnum.CNF, food) }));

            xValues.Add(Resources.Languages.StringsWords.NDT);
            xValues.Add(Resources.Languages.StringsWords.GrossProtein);
            xValues.Add(Resources.Languages.StringsWords.FDN);
            xValues.Add(Resources.Languages.StringsWords.CNF);

            //ordena pelo ViewerName
            Foods = Foods.OrderByDescending(l => l.Key).ToList();
            var chart = Get100ColumnChart(
                $"{Resources.Languages.StringsWords.Participation.ToUpper()} {Resources.Languages.StringsWords.Of.ToUpper()} {Resources.Languages.StringsWords.Ingredients.ToUpper()} {Resources.Languages.StringsWords.Nos.ToUpper()} {Resources.Languages.StringsWords.Nutrients.ToUpper()}",
                xValues.ToArray(), Foods);

            return SaveTemporaryFile(chart, RationFormulationn.Name);
        }

        /// <summary>
        /// Finds the food's Energy entry and converts it to dry-matter terms for a ration. It turns
        /// that into NDT with CalculateNDT, weights it by the food's ration percent, and divides by
        /// the ration's NDT Result, rounding to 2 decimals. For example, NDT 70, percent 40 and
        /// Result 56 give 70*40/56 = 50. It returns 0 when the food has no Energy entry or the
        /// ration has no NDT nutrient. SingleOrDefault throws if more than one entry matches.
        /// </summary>
        private double CalcNutrientNDT(Food food)
        {
            var foodNutrientEnergy =
                food.Nutrient.Values.Where(
                    fn => fn.Nutrient.NutrientTypeEnum == NutrientTypeEnum.Energy).SingleOrDefault();

            var nutrientNDT = Nutrient.Values.Where(n => n.NutrientTypeEnum == NutrientTypeEnum.NDT).SingleOrDefault();
            if (foodNutrientEnergy != null && nutrientNDT != null)
            {
                double quantityFoodNutrient = foodNutrientEnergy.Nutrient.ConvertDryMatter(FormulationnEnum.Ration,
                    food.FoodCategory.FoodCategoryTypeEnum, food.FoodAttribute[FoodAttributeTypeEnum.DryMatter],
                    foodNutrientEnergy.Quantity);

                return
                    Math.Round((food.CalculateNDT(quantityFoodNutrient) *
                                (double)food.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity) /
                               nutrientNDT.Result, 2);
            }

            return 0;
        }

        /// <summary>
        /// Works like CalcNutrientNDT but for any nutrient type, using the food's own entry of that
        /// type and the ration's matching Result. Example: 12 after conversion, 25 percent and
        /// Result 10 give 12*25/10 = 30.
        /// </summary>
        private double CalcNutrient(NutrientTypeEnum nutrientType, Food food)
        {
            var foodNutrientEnergy =
                food.Nutrient.Values.Where(
                    fn => fn.Nutrient.NutrientTypeEnum == nutrientType).SingleOrDefault();

            var nutrientResult =
                Nutrient.Values.Where(n => n.NutrientTypeEnum == nutrientType).SingleOrDefault();

            if (foodNutrientEnergy != null && nutrientResult != null)
            {
                double quantityFoodNutrient = foodNutrientEnergy.Nutrient.ConvertDryMatter(FormulationnEnum.Ration,
                    food.FoodCategory.FoodCategoryTypeEnum, food.FoodAttribute[FoodAttributeTypeEnum.DryMatter],
                    foodNutrientEnergy.Quantity);

                // Only for Energy requested by a Coordinator is the converted quantity replaced by
                // CalculateEnergy's result, with a null result counted as 0.
                if (nutrientType == NutrientTypeEnum.Energy && User.Profile == ProfileEnum.Coordinator)
                {
                    var energy = food.CalculateEnergy(quantityFoodNutrient);
                    quantityFoodNutrient = energy == null ? 0 : energy.Value;
                }

                return Math.Round((quantityFoodNutrient * (double)food.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity) / nutrientResult.Result, 2);
            }

            return 0;
        }

        /// <summary>
        /// Each slice is a selected food with a positive ration percent, labelled by ViewerName and
        /// passed through ConvertUtil.Truncate with 2 digits before charting.
        /// </summary>
        private string NaturalMatterPieChart()
        {
            ICollection<double> dataYValues = new List<double>();
            ICollection<string> dataXValues = new List<string>();

            //calculo do percentual de cada alimento
            foreach (Food food in Food)
                if (food.IsSelected)
                {
                    var percent = (double)food.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity;
                    if (percent > 0)
                    {
                        dataXValues.Add(food.ViewerName);
                        dataYValues.Add(ConvertUtil.Truncate(percent, 2));
                    }
                }

            var chart = GetPieChart(Resources.Languages.StringsWords.IncludMatNature.ToUpper(), dataXValues.ToArray(), dataYValues.ToArray());

            return SaveTemporaryFile(chart, RationFormulationn.Name);
        }
    }
}
