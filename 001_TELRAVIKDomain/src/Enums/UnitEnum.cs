/*
 * Measurement units for nutrient values; every member except Undefined, which is zero, carries its
 * printed unit symbol, such as % or mg/kg, as Description.
 */
using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    public enum UnitEnum
    {
        Undefined = 0,
        [Description("%")]
        Percentage,
        [Description("mcal/kg")]
        MegacaloriePerKilogram,
        [Description("mg/kg")]
        MilligramPerKilogram,
        [Description("g/kg")]
        GramPerKilogram,
        [Description("KUI/kg")]
        InternationalUnitPerGram,
        [Description("UFC")]
        ColonyFormingUnit,
        [Description("g/100 Kg P.V.")]
        GramPer100KilogramLiveWeight
    }
}
