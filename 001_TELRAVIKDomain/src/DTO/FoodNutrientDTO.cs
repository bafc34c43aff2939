using TELRAVIK.Domain.Models;
using System.ComponentModel;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Grid row of one nutrient of a food.
    /// </summary>
    public class FoodNutrientDTO : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public FoodNutrient FoodNutrient { get; set; }

        /// <summary>
        /// Refreshes the row after FoodNutrient.Quantity was recalculated in code.
        /// </summary>
        public void UpdateValue()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FoodNutrient)));
        }
    }
}
