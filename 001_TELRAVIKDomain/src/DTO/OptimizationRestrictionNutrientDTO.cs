using TELRAVIK.Domain.Enums;
using System.Collections.Generic;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Nutrient limit: FoodValues holds the nutrient amount of each food, keyed by the food's
    /// variable name.
    /// </summary>
    public class OptimizationRestrictionNutrientDTO : OptimizationRestrictionDTO
    {
        public IDictionary<string, double> FoodValues { get; set; }
        public RestrictionNonLinearityPointEnum RestrictionNonLinearityPoint { get; set; }
    }
}
