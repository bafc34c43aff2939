using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Water is 1 and Dry is 2. They are described as the wet and dry seasons.
    /// </summary>
    public enum PeriodFormulationnEnum
    {
        [Description("Default")]
        Default = 0,
        /// <summary>
        /// Águas
        /// </summary>
        [Description("Águas")]
        Water,
        /// <summary>
        /// Secas
        /// </summary>
        [Description("Secas")]
        Dry,
        /// <summary>
        /// No period chosen; the same value as Default.
        /// </summary>
        [Description("Default")]
        NotSelected = Default
    }
}
