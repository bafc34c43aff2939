using System;
using System.ComponentModel;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Infrastructure.Enum;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// One value of a food: a formulation attribute (FoodAttributeType) or a library default
    /// (FoodDefaultAttributeType). The grids edit it through QuantityText.
    /// </summary>
    public class FoodAttribute : EntryModel, INotifyPropertyChanged
    {
        public FoodAttribute()
        { }

        public FoodAttribute(double quantity)
        {
            this.Quantity = quantity;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Food Food { get; set; }

        public FoodAttributeTypeEnum FoodAttributeType { get; set; }

        public FoodDefaultAttributeTypeEnum FoodDefaultAttributeType { get; set; }

        public double? Quantity { get; set; }

        /// <summary>
        /// Set when an edit of QuantityText changed Quantity; the page clears it once handled.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Quantity with two decimals in the current culture, empty when there is none. Setting a
        /// text that reads as another number stores it and marks the attribute changed; the same
        /// text, or a text that is not a number, leaves Quantity as it is.
        /// </summary>
        public string QuantityText
        {
            get
            {
                return ConvertUtil.ToString(Quantity);
            }
            set
            {
                if (value == QuantityText)
                {
                    return;
                }

                double? quantity;
                try
                {
                    quantity = ConvertUtil.ToDouble(value);
                }
                catch (InvalidCastException)
                {
                    UpdateValue();
                    return;
                }

                if (quantity != Quantity)
                {
                    Quantity = quantity;
                    IsChanged = true;
                }
                UpdateValue();
            }
        }

        /// <summary>
        /// Tells the bound grid cells that Quantity was set in code.
        /// </summary>
        public void UpdateValue()
        {
            OnPropertyChanged("Quantity");
            OnPropertyChanged("QuantityText");
        }

        /// <summary>
        /// Only an attribute of a known type is written.
        /// </summary>
        public bool Save()
        {
            return FoodAttributeType != FoodAttributeTypeEnum.Default && Enum.IsDefined(typeof(FoodAttributeTypeEnum), FoodAttributeType);
        }

        /// <summary>
        /// The dry matter percentage shown as one more nutrient row of the food.
        /// </summary>
        public FoodNutrient ToDryMatterFoodNutrient(Food food)
        {
            string name = EnumUtil.GetDescription(FoodAttributeTypeEnum.DryMatter);
            var nutrient = new Nutrient()
            {
                Name = name,
                ColumnName = name,
                NutrientTypeEnum = NutrientTypeEnum.DryMatter,
                Unit = UnitEnum.Percentage,
                MultiplicationFactor = 1,
                IsEditable = true
            };

            return new FoodNutrient()
            {
                Food = food,
                Nutrient = nutrient,
                Quantity = Quantity ?? 0
            };
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
