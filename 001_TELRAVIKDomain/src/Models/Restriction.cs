using System.Collections.Generic;
using System.Linq;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// A nutritional limit on one nutrient, or on the ratio of two (non-linear points CaPerP and
    /// PDRPerMCP: the first nutrient over the second). RestrictionFormulationn holds the limits a
    /// formulation saved over the defaults.
    /// </summary>
    public class Restriction : EntryModel
    {
        public Restriction()
        {
            RestrictionNonLinearityPoint = RestrictionNonLinearityPointEnum.Linear;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string Expression { get; set; }

        public double? Min { get; set; }

        public double? Max { get; set; }

        /// <summary>
        /// The nutrients the limit applies to, keyed by column name in the order they were added.
        /// </summary>
        public IDictionary<string, Nutrient> Nutrient { get; set; }

        public Restriction RestrictionFormulationn { get; set; }

        public RestrictionNonLinearityPointEnum RestrictionNonLinearityPoint { get; set; }

        public RestrictionTypeEnum RestrictionType { get; set; }

        public RestrictionValueTypeEnum RestrictionValueType { get; set; }

        /// <summary>
        /// Builds the nutrient row of the limit. A limit on one nutrient takes that nutrient's
        /// identity, so it replaces the plain row and the solver finds the nutrient's values by its
        /// Id; a ratio is named after the restriction. The defaults are this restriction's Min and
        /// Max; a formulation override wins per bound, as in the energy and protein restrictions.
        /// </summary>
        public virtual Nutrient ToNutrient()
        {
            var nutrient = new Nutrient();

            if (!IsRatio() && Nutrient != null && Nutrient.Count > 0)
            {
                var single = Nutrient.Values.First();
                nutrient.Id = single.Id;
                nutrient.Name = single.Name;
                nutrient.ColumnName = single.ColumnName;
                nutrient.Unit = single.Unit;
                nutrient.NutrientTypeEnum = single.NutrientTypeEnum;
                nutrient.MultiplicationFactor = single.MultiplicationFactor;
                nutrient.IsEditable = single.IsEditable;
                nutrient.ColumnOrder = single.ColumnOrder;
                nutrient.ViewerOrder = single.ViewerOrder;
            }
            else
            {
                nutrient.Name = Name;
                nutrient.ColumnName = Name;
                nutrient.MultiplicationFactor = 1;
                if (Nutrient != null && Nutrient.Count > 0)
                {
                    nutrient.ColumnOrder = Nutrient.Values.Last().ColumnOrder;
                    nutrient.ViewerOrder = Nutrient.Values.Last().ViewerOrder;
                }
            }

            nutrient.MinDefault = Min;
            nutrient.MaxDefault = Max;
            nutrient.Min = nutrient.MinDefault;
            nutrient.Max = nutrient.MaxDefault;

            if (RestrictionFormulationn != null)
            {
                if (RestrictionFormulationn.Min != null)
                    nutrient.Min = RestrictionFormulationn.Min;
                if (RestrictionFormulationn.Max != null)
                    nutrient.Max = RestrictionFormulationn.Max;
            }

            nutrient.IsRestriction = true;
            nutrient.Restriction = this;

            return nutrient;
        }

        /// <summary>
        /// The formulation total of the nutrient, or for a ratio the first total over the second
        /// (0 when the second is 0). Totals missing from the map count as 0.
        /// </summary>
        public virtual double GetResult(IDictionary<string, Nutrient> nutrient)
        {
            if (nutrient == null || Nutrient == null || Nutrient.Count == 0)
            {
                return 0;
            }

            var values = Nutrient.Values.Select(n => GetTotal(nutrient, n.ColumnName)).ToList();

            if (IsRatio())
            {
                if (values.Count < 2 || values[1] == 0)
                {
                    return 0;
                }
                return values[0] / values[1];
            }

            return values[0];
        }

        private bool IsRatio()
        {
            return RestrictionNonLinearityPoint == RestrictionNonLinearityPointEnum.CaPerP
                || RestrictionNonLinearityPoint == RestrictionNonLinearityPointEnum.PDRPerMCP;
        }

        private static double GetTotal(IDictionary<string, Nutrient> nutrient, string columnName)
        {
            Nutrient total = null;
            if (columnName != null && nutrient.TryGetValue(columnName, out total))
            {
                return total.Result;
            }
            return 0;
        }
    }
}
