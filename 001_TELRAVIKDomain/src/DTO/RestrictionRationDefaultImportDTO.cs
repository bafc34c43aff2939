/*
 * Holds one default ration restriction row: a nutrient name with nullable minimum and maximum, the
 * ration category, a consumption value, a profile and a non-linearity point. Description
 * attributes attach a Portuguese label to every property, and Min, Max and Consumption are
 * nullable, so a row may lack any of them.
 */
namespace TELRAVIK.Domain.DTO
{
    public class RestrictionRationDefaultImportDTO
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
        public string RationCategory { get; set; }
        [System.ComponentModel.Description("Consumo")]
        public double? Consumption { get; set; }
        [System.ComponentModel.Description("Perfil")]
        public string Profile { get; set; }
        [System.ComponentModel.Description("Ponto de não linearidade")]
        public string NonLinearityPoint { get; set; }

    }
}
