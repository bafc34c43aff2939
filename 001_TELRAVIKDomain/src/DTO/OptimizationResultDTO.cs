using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Quality of the first solve. OptimizationQualityEnum follows the solver's quality numbering,
    /// so the solver value is taken by cast.
    /// </summary>
    public class OptimizationResultDTO
    {
        public OptimizationQualityEnum Quality { get; set; }
    }
}
