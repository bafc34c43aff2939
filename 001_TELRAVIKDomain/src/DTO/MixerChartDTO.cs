using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Chart of a mixer's load, shown on the mixer page: one 100 % column split into the foods put
    /// in the mixer and what the previous mixer passes on to it, by quantity (kg).
    /// </summary>
    public class MixerChartDTO : BaseMSChartDTO
    {
        public MixerChartDTO(Formulationn formulationn)
        {
            Formulationn = formulationn;
        }

        public Formulationn Formulationn { get; set; }

        /// <summary>
        /// The mixer chart is shown on screen only (GetChart); the reports draw no chart of it.
        /// </summary>
        public override string CreateChart(ChartEnum chartEnum)
        {
            return null;
        }

        /// <summary>
        /// Chart of the mixer with the given order. Each food counts with its adjusted quantity
        /// when one is set, else with the quantity the mixer computed for it (MixerMN), as in the
        /// report's mixer table; foods with no quantity are left out.
        /// </summary>
        public Chart GetChart(int order)
        {
            Mixer mixer = Formulationn.Mixer[order];
            string name = string.Format("{0} {1}", Resources.Languages.StringsWords.Mixer, order);

            var data = new List<KeyValuePair<string, double[]>>();
            if (mixer.Food != null)
            {
                foreach (Food food in mixer.Food)
                {
                    double quantity = GetQuantity(food, FoodAttributeTypeEnum.MixerAdjust);
                    if (quantity <= 0)
                    {
                        quantity = GetQuantity(food, FoodAttributeTypeEnum.MixerMN);
                    }
                    if (quantity > 0)
                    {
                        data.Add(new KeyValuePair<string, double[]>(food.ViewerName, new[] { quantity }));
                    }
                }
            }

            // What the previous mixer passes on is part of this mixer's load.
            MixerAttribute transfer = null;
            if (order > 1 && Formulationn.Mixer.ContainsKey(order - 1) && Formulationn.Mixer[order - 1].MixerAttribute != null
                && Formulationn.Mixer[order - 1].MixerAttribute.TryGetValue(MixerAttributeTypeEnum.QuantityInNextMixer, out transfer)
                && transfer.Quantity > 0)
            {
                data.Add(new KeyValuePair<string, double[]>(string.Format("{0} {1}", Resources.Languages.StringsWords.Mixer, order - 1), new[] { transfer.Quantity.Value }));
            }

            data = data.OrderByDescending(l => l.Key).ToList();

            string title = name;
            MixerAttribute capacity = null;
            if (mixer.MixerAttribute != null && mixer.MixerAttribute.TryGetValue(MixerAttributeTypeEnum.Capacity, out capacity))
            {
                title = string.Format("{0} (Capac. {1} {2})", name, capacity.QuantityText, Resources.Languages.StringsWords.KG);
            }

            return Get100ColumnChart(title.ToUpper(), new[] { name }, data);
        }

        private double GetQuantity(Food food, FoodAttributeTypeEnum foodAttributeTypeEnum)
        {
            FoodAttribute foodAttribute = null;
            if (food.FoodAttribute != null && food.FoodAttribute.TryGetValue(foodAttributeTypeEnum, out foodAttribute) && foodAttribute.Quantity.HasValue)
            {
                return foodAttribute.Quantity.Value;
            }
            return 0;
        }
    }
}
