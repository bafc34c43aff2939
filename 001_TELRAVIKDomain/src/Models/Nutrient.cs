using System.Collections.Generic;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// A nutrient of the library, or the total of a nutrient in a formulation (Result), with the
    /// limits a restriction puts on it.
    /// </summary>
    public class Nutrient : EntryModel
    {
        /// <summary>
        /// A result may exceed a limit by this much and still be within it, the same margin the
        /// result is snapped by after an optimization.
        /// </summary>
        private const double Tolerance = 0.00001;

        public Nutrient()
        { }

        /// <summary>
        /// Copies every value, so the copy keeps its Result when the original is reset.
        /// </summary>
        public Nutrient(Nutrient nutrient)
        {
            this.IsSelected = nutrient.IsSelected;
            this.Id = nutrient.Id;
            this.Name = nutrient.Name;
            this.ColumnName = nutrient.ColumnName;
            this.ColumnOrder = nutrient.ColumnOrder;
            this.ViewerOrder = nutrient.ViewerOrder;
            this.Unit = nutrient.Unit;
            this.NutrientTypeEnum = nutrient.NutrientTypeEnum;
            this.MultiplicationFactor = nutrient.MultiplicationFactor;
            this.IsEditable = nutrient.IsEditable;
            this.IsReport = nutrient.IsReport;
            this.IsRestriction = nutrient.IsRestriction;
            this.Restriction = nutrient.Restriction;
            this.Min = nutrient.Min;
            this.Max = nutrient.Max;
            this.MinDefault = nutrient.MinDefault;
            this.MaxDefault = nutrient.MaxDefault;
            this.Result = nutrient.Result;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Key of the nutrient in every dictionary and in the food library files.
        /// </summary>
        public string ColumnName { get; set; }

        public int ColumnOrder { get; set; }

        public int ViewerOrder { get; set; }

        public UnitEnum Unit { get; set; }

        public NutrientTypeEnum NutrientTypeEnum { get; set; }

        public double MultiplicationFactor { get; set; }

        public bool IsEditable { get; set; }

        public bool IsReport { get; set; }

        public bool IsRestriction { get; set; }

        /// <summary>
        /// The restriction this nutrient was built from, when IsRestriction.
        /// </summary>
        public Restriction Restriction { get; set; }

        public double? Min { get; set; }

        public double? Max { get; set; }

        public double? MinDefault { get; set; }

        public double? MaxDefault { get; set; }

        public double Result { get; set; }

        /// <summary>
        /// Brings a food's nutrient amount to the basis of the formulation. Library foods give
        /// their nutrients on dry matter; special products and rations or supplements saved as
        /// food (categories Default and Rations_Supplements) give them on natural matter; a blend
        /// was already converted when it was built. A diet is worked on dry matter and a ration or
        /// supplement on natural matter. Example: 20 on dry matter with 40% dry matter is 8 in a
        /// ration. A missing amount or dry matter counts as zero.
        /// </summary>
        public double ConvertDryMatter(FormulationnEnum formulationnEnum, FoodCategoryTypeEnum foodCategoryTypeEnum, FoodAttribute dryMatter, double? quantity)
        {
            double value = quantity ?? 0;
            if (foodCategoryTypeEnum == FoodCategoryTypeEnum.Blend)
            {
                return value;
            }

            double dryMatterPercent = (dryMatter == null || !dryMatter.Quantity.HasValue) ? 0 : dryMatter.Quantity.Value;
            bool isNaturalMatter = foodCategoryTypeEnum == FoodCategoryTypeEnum.Default || foodCategoryTypeEnum == FoodCategoryTypeEnum.Rations_Supplements;

            switch (formulationnEnum)
            {
                case FormulationnEnum.Diet:
                    if (isNaturalMatter)
                    {
                        return dryMatterPercent > 0 ? value * 100 / dryMatterPercent : 0;
                    }
                    return value;
                case FormulationnEnum.Ration:
                case FormulationnEnum.Supplement:
                    if (isNaturalMatter)
                    {
                        return value;
                    }
                    return value * dryMatterPercent / 100;
                default:
                    return value;
            }
        }

        /// <summary>
        /// A restriction nutrient gets its result from its restriction; any other nutrient reads
        /// the total stored under its column name, or 0 when there is none.
        /// </summary>
        public double GetResult(IDictionary<string, Nutrient> nutrient)
        {
            if (Restriction != null)
            {
                return Restriction.GetResult(nutrient);
            }

            Nutrient total = null;
            if (nutrient != null && ColumnName != null && nutrient.TryGetValue(ColumnName, out total))
            {
                return total.Result;
            }

            return 0;
        }

        /// <summary>
        /// Error when the result is below Min or above Max; a missing limit is not checked.
        /// </summary>
        public InputStatusEnum GetInputStatusEnum()
        {
            if (Min.HasValue && Result < Min.Value - Tolerance)
            {
                return InputStatusEnum.Error;
            }

            if (Max.HasValue && Result > Max.Value + Tolerance)
            {
                return InputStatusEnum.Error;
            }

            return InputStatusEnum.NoError;
        }
    }
}
