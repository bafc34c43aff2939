namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// Amount of one nutrient in one food.
    /// </summary>
    public class FoodNutrient : EntryModel
    {
        public Food Food { get; set; }

        public Nutrient Nutrient { get; set; }

        public double Quantity { get; set; }
    }
}
