using System.Collections.Generic;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Optimizer input built by OptimizationParser: the decision variables keyed "f0", "f1", ...,
    /// the food, nutrient and blend limits and the cost objective. OptimizationService fills
    /// Result after the solve.
    /// </summary>
    public class OptimizationDTO
    {
        public IDictionary<string, OptimizationFoodDTO> Decision { get; set; }
        public ICollection<OptimizationRestrictionDTO> FoodRestriction { get; set; }
        public ICollection<OptimizationRestrictionNutrientDTO> NutrientRestriction { get; set; }
        public ICollection<OptimizationBlendRestrictionDTO> BlendRestriction { get; set; }
        public OptimizationObjectiveDTO Objective { get; set; }
        public OptimizationResultDTO Result { get; set; }
    }
}
