/*
 * Attribute kinds of a library food default: dry matter percent plus minimum and maximum for diet
 * and for ration, valued 0 to 5.
 */
using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    public enum FoodDefaultAttributeTypeEnum
    {
        [Description("Default")]
        Default = 0,
        /// <summary>
        /// Matéria Seca (%)
        /// </summary>
        [Description("Matéria Seca (%)")]
        DryMatter = 1,
        [Description("Min - Dieta")]
        DietMin = 2,
        [Description("Max - Dieta")]
        DietMax = 3,
        [Description("Min - Ração (2%)")]
        RationMin = 4,
        [Description("Max - Ração (2%)")]
        RationMax = 5
    }
}
