using System.Collections.Generic;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Ratio limit between nutrients. Nutrient keeps insertion order: the first entry is the
    /// numerator and the second the denominator.
    /// </summary>
    public class OptimizationRestrictionNutrientNonLinearDTO : OptimizationRestrictionNutrientDTO
    {
        public IDictionary<int, OptimizationRestrictionNutrientDTO> Nutrient { get; set; }
    }
}
