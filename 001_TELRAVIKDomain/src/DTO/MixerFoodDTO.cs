using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Grid row of one food on the mixer page. Blend components are listed after their blend,
    /// read-only, with Blend set; Index is the row position given by MixerService.AddFoodBlend.
    /// </summary>
    public class MixerFoodDTO
    {
        public MixerFoodDTO(Food food)
        {
            Food = food;
        }

        public Food Food { get; }

        /// <summary>
        /// ARGB colour text of the food's mixer (MixerColorEnum description).
        /// </summary>
        public string MixerColor { get; set; }
        public string NaturalMatterText { get; set; }
        public bool CanDelete { get; set; }
        public bool CanAddMixer { get; set; }
        public bool IsReadOnly { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Blend a component row belongs to; null for other rows.
        /// </summary>
        public Blend Blend { get; set; }

        /// <summary>
        /// Components of a blend row, keyed by Food.Unique(); null for other rows.
        /// </summary>
        public IDictionary<string, Food> FoodBlend { get; set; }
    }
}
