using System.Collections.Generic;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Infrastructure.Enum;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// Category of a food. FoodCategoryDefaultTypeEnum keeps the library category when the food
    /// itself was moved to another one (for example an edited food).
    /// </summary>
    public class FoodCategory : EntryModel
    {
        public FoodCategoryTypeEnum FoodCategoryTypeEnum { get; set; }

        public FoodCategoryTypeEnum FoodCategoryDefaultTypeEnum { get; set; }

        public ICollection<Food> Food { get; set; }

        /// <summary>
        /// The Description of the category type, as the lists sort and key it.
        /// </summary>
        public string Name
        {
            get { return EnumUtil.GetDescription(FoodCategoryTypeEnum); }
        }
    }
}
