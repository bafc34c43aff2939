using System;
using System.ComponentModel;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Infrastructure.Convert;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// One value of a mixer (capacity, percentages, quantity left for the next mixer). The mixer
    /// page edits the capacity through QuantityText.
    /// </summary>
    public class MixerAttribute : EntryModel, INotifyPropertyChanged
    {
        public MixerAttribute()
        { }

        public MixerAttribute(double? quantity)
        {
            this.Quantity = quantity;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Mixer Mixer { get; set; }

        public MixerAttributeTypeEnum MixerAttributeType { get; set; }

        public double? Quantity { get; set; }

        /// <summary>
        /// Set when an edit of QuantityText changed Quantity.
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
                    UpdateQuantity();
                    return;
                }

                if (quantity != Quantity)
                {
                    Quantity = quantity;
                    IsChanged = true;
                }
                UpdateQuantity();
            }
        }

        /// <summary>
        /// Tells the bound cells that Quantity was set in code.
        /// </summary>
        public void UpdateQuantity()
        {
            OnPropertyChanged("Quantity");
            OnPropertyChanged("QuantityText");
        }

        /// <summary>
        /// Only an attribute of a known type is written.
        /// </summary>
        public bool Save()
        {
            return Enum.IsDefined(typeof(MixerAttributeTypeEnum), MixerAttributeType);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
