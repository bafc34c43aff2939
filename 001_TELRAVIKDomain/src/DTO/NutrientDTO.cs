using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Convert;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Grid row of one nutrient restriction. Min and Max are the editable texts over the
    /// nutrient's limits; an edit that changes a limit sets IsChanged, which the page clears.
    /// </summary>
    public class NutrientDTO
    {
        private const int DecimalQuantity = 3;

        public Nutrient Nutrient { get; set; }
        public ProfileEnum ProfileEnum { get; set; }
        public FormulationnEnum FormulationnEnum { get; set; }
        public Formulationn Formulationn { get; set; }
        public bool IsChanged { get; set; }

        public string Name => Nutrient.Name;

        public string Result => ConvertUtil.ToString(Nutrient.Result, DecimalQuantity);

        /// <summary>
        /// An empty text clears the limit. Text that is not a number throws InvalidCastException.
        /// </summary>
        public string Min
        {
            get { return ConvertUtil.ToString(Nutrient.Min, DecimalQuantity); }
            set
            {
                double? min = ConvertUtil.ToDouble(value);
                if (min != Nutrient.Min)
                {
                    Nutrient.Min = min;
                    IsChanged = true;
                }
            }
        }

        public string Max
        {
            get { return ConvertUtil.ToString(Nutrient.Max, DecimalQuantity); }
            set
            {
                double? max = ConvertUtil.ToDouble(value);
                if (max != Nutrient.Max)
                {
                    Nutrient.Max = max;
                    IsChanged = true;
                }
            }
        }

        public string MinDefaultText => ConvertUtil.ToString(Nutrient.MinDefault, DecimalQuantity);

        public string MaxDefaultText => ConvertUtil.ToString(Nutrient.MaxDefault, DecimalQuantity);
    }
}
