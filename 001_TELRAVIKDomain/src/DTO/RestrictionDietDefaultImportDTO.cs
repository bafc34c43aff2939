/*
 * Holds one default diet restriction row with the same fields as the general default restriction
 * import plus a phase: nutrient, optional minimum and maximum, phase, profile and non-linearity
 * point. Description attributes give each property a Portuguese label.
 */
namespace TELRAVIK.Domain.DTO
{
    public class RestrictionDietDefaultImportDTO
    {
        [System.ComponentModel.Description("Id Restrição")]
        public int RestrictionId { get; set; }
        [System.ComponentModel.Description("Nutriente")]
        public string NutrientName { get; set; }
        [System.ComponentModel.Description("Mínimo")]
        public double? Min { get; set; }
        [System.ComponentModel.Description("Máximo")]
        public double? Max { get; set; }
        [System.ComponentModel.Description("Fase")]
        public string Phase { get; set; }
        [System.ComponentModel.Description("Perfil")]
        public string Profile { get; set; }
        [System.ComponentModel.Description("Ponto de não linearidade")]
        public string NonLinearityPoint { get; set; }

    }
}
