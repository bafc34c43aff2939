using System.Collections.Generic;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Keeps a blend's components in their proportion to its major component (Major); Min and
    /// Max bound the sum of the components.
    /// </summary>
    public class OptimizationBlendRestrictionDTO : OptimizationRestrictionDTO
    {
        public IDictionary<string, OptimizationFoodDTO> Food { get; set; }
        public OptimizationFoodDTO Major { get; set; }
    }
}
