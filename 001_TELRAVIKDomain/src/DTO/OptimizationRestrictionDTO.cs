namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Lower and upper limit on one variable; a null limit adds no constraint. Base of the
    /// nutrient and blend restrictions.
    /// </summary>
    public class OptimizationRestrictionDTO
    {
        public string Variable { get; set; }
        public double? Min { get; set; }
        public double? Max { get; set; }
    }
}
