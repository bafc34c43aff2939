/*
 * Animal sex categories with Portuguese display descriptions; PotentialAverageGainCalculation
 * distinguishes only Female from all other values.
 */
using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    public enum GenderEnum
    {
        [Description("Default")]
        Default = 0,
        [Description("Inteiro")]
        Full,
        [Description("Fêmea")]
        Female,
        [Description("Castrado")]
        Castrated
    }
}
