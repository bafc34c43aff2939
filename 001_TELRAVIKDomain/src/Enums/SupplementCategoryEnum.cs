using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Categoria de suplementos
    /// </summary>
    public enum SupplementCategoryEnum
    {
        /// <summary>
        /// Default
        /// </summary>
        [Description("Default")]
        Default = 0,
        /// <summary>
        /// Creep e bezerro
        /// </summary>
        [Description("Creep e Bezerro")]
        Calf,
        /// <summary>
        /// Cria
        /// </summary>
        [Description("Cria")]
        Production,
        /// <summary>
        /// Recria
        /// </summary>
        [Description("Recria")]
        Reproduction,
        /// <summary> 
        /// Engorda
        /// </summary>
        [Description("Engorda")]
        Fattening,
        /// <summary>
        /// No category chosen; the same value as Default.
        /// </summary>
        [Description("Default")]
        NotSelected = Default
    }
}
