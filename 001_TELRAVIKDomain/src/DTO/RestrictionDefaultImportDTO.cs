/*
 * Holds one row of a default restriction import: a nutrient with optional minimum and maximum
 * bounds, a profile and a non-linearity point. Each property's Description attribute carries a
 * Portuguese label for it.
 */
namespace TELRAVIK.Domain.DTO
{
    public class RestrictionDefaultImportDTO
    {
        [System.ComponentModel.Description("Id Restrição")]
        public int RestrictionId { get; set; }
        [System.ComponentModel.Description("Nutriente")]
        public string NutrientName { get; set; }
        [System.ComponentModel.Description("Mínimo")]
        public double? Min { get; set; }
        [System.ComponentModel.Description("Máximo")]
        public double? Max { get; set; }
        [System.ComponentModel.Description("Perfil")]
        public string Profile { get; set; }
        [System.ComponentModel.Description("Ponto de não linearidade")]
        public string NonLinearityPoint { get; set; }
    }
}
