/*
 * Holds one default supplement restriction row: the restriction id, a nutrient name, nullable
 * minimum and maximum, the supplement category, a formulation period, a consumption value, a
 * profile and a non-linearity point. Description attributes put a Portuguese label on every
 * property, and the three numeric values may each be null.
 */
namespace TELRAVIK.Domain.DTO
{
    public class RestrictionSupplementDefaultImportDTO
    {
        [System.ComponentModel.Description("Id Restrição")]
        public int RestrictionId { get; set; }
        [System.ComponentModel.Description("Nutriente")]
        public string NutrientName { get; set; }
        [System.ComponentModel.Description("Mínimo")]
        public double? Min { get; set; }
        [System.ComponentModel.Description("Máximo")]
        public double? Max { get; set; }
        [System.ComponentModel.Description("Categoria")]
        public string SupplementCategory { get; set; }
        [System.ComponentModel.Description("Período")]
        public string PeriodFormulation { get; set; }
        [System.ComponentModel.Description("Consumo")]
        public double? Consumption { get; set; }
        [System.ComponentModel.Description("Perfil")]
        public string Profile { get; set; }
        [System.ComponentModel.Description("Ponto de não linearidade")]
        public string NonLinearityPoint { get; set; }
    }
}
