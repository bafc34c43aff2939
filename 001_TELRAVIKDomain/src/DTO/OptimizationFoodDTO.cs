namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// One food as a solver variable: a decision, an objective term (Cost) or a blend component
    /// (ProportionalMajorBlend is its share relative to the blend's major component).
    /// </summary>
    public class OptimizationFoodDTO
    {
        public string Variable { get; set; }
        public FoodDTO FoodDTO { get; set; }
        public double Cost { get; set; }
        public double ProportionalMajorBlend { get; set; }
    }
}
