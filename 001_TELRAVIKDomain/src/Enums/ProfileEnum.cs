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
        TradeRepresentative,
        /// <summary>
        /// No profile chosen; the same value as Default.
        /// </summary>
        [Description("Default")]
        NONE = Default,
        /// <summary>
        /// The three profiles of the formulation program, by the names its login uses; each is
        /// the same value as the profile it names.
        /// </summary>
        [Description("Nível 3")]
        SUPER = Nutritionist,
        [Description("Nível 2")]
        ADMINISTRATOR = Coordinator,
        [Description("Nível 1")]
        USER = TradeRepresentative
    }
}
