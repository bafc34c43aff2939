using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Enum order runs opposite to the level shown. IT (1) is displayed as level 4 and
    /// TradeRepresentative (4) as level 1.
    /// </summary>
    public enum ProfileEnum
    {
        [Description("Default")]
        Default = 0,
        [Description("Nível 4")]
        IT,
        [Description("Nível 3")]
        Nutritionist,
        [Description("Nível 2")]
        Coordinator,
        [Description("Nível 1")]
        TradeRepresentative
    }
}
