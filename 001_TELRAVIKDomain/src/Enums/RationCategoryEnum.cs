using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Calf is 1 and ReproductionFattening is 2. Both are implicit, so insertions renumber them.
    /// </summary>
    public enum RationCategoryEnum
    {
        [Description("Default")]
        Default = 0,
        /// <summary>
        /// Creep e bezerro
        /// </summary>
        [Description("Creep e Bezerro")]
        Calf,
        /// <summary> 
        /// Recria e engorda
        /// </summary>
        [Description("Recria e Engorda")]
        ReproductionFattening,
        /// <summary>
        /// No category chosen; the same value as Default.
        /// </summary>
        [Description("Default")]
        NotDefined = Default
    }
}
