using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Values are implicit. Diet is 1, Ration 2 and Supplement 3.
    /// </summary>
    public enum FormulationnEnum
    {
        [Description("Default")]
        Default = 0,
        [Description("Dieta")]
        Diet,
        [Description("Ração")]
        Ration,
        [Description("Suplemento")]
        Supplement,
        /// <summary>
        /// Food analysis: no formulation kind, so the nutrient list is not filtered by one.
        /// </summary>
        [Description("Análise")]
        Analyze
    }
}
