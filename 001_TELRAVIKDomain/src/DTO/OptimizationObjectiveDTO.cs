using System.Collections.Generic;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Cost terms of the objective, one per priced food.
    /// </summary>
    public class OptimizationObjectiveDTO
    {
        public ICollection<OptimizationFoodDTO> Food { get; set; }
    }
}
