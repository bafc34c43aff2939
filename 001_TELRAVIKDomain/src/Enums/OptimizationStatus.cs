using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Default has an empty Description, so shown text for it is blank.
    /// </summary>
    public enum OptimizationStatus
    {
        /// <summary>
        /// Default
        /// </summary>
        [Description("")]
        Default = 0,
        /// <summary>
        /// Cenário atual
        /// </summary>
        [Description("Cenário atual")]
        Current = 1,
        /// <summary>
        /// Cenário anterior
        /// </summary>
        [Description("Cenário anterior")]
        Previous = 2
    }
}
