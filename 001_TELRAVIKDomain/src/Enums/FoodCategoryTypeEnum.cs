using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Default is described as special or competitor products, not as an empty category. Zero
    /// therefore denotes a real category.
    /// </summary>
    public enum FoodCategoryTypeEnum
    {
        /// <summary>
        /// Produtos especiais ou concorrentes
        /// </summary>
        [Description("Produtos especiais ou concorrentes")]
        Default = 0,
        /// <summary>
        /// Concentrados Energéticos
        /// </summary>
        [Description("Concentrados Energéticos")]
        Energy_Concentrates,
        /// <summary>
        /// Concentrados Proteicos
        /// </summary>
        [Description("Concentrados Proteicos")]
        Protein_Concentrates,
        /// <summary>
        /// Forragens e Outros
        /// </summary>
        [Description("Forragens e Outros")]
        Fodder_Other,
        /// <summary>
        /// Minerais e Aditivos
        /// </summary>
        [Description("Minerais e Aditivos")]
        Minerals_Aditives,
        /// <summary>
        /// EvvelorBeef
        /// </summary>
        [Description("EvvelorBeef")]
        EvvelorBeef,
        /// <summary>
        /// PX, núcleos e concentrados Probeef
        /// </summary>
        [Description("PX, núcleos e concentrados Probeef")]
        PX_Cores_Concentrates_Probeef,
        /// <summary>
        /// Rações e Suplementos
        /// </summary>
        [Description("Rações e Suplementos")]
        Rations_Supplements,
        /// <summary>
        /// Blend
        /// </summary>
        [Description("Blend")]
        Blend,
        /// <summary>
        /// Alimentos Editados
        /// </summary>
        [Description("Alimentos Editados")]
        Edited_Food,
        /// <summary>
        /// Sem categoria: reports mark the food like an edited one
        /// </summary>
        [Description("Sem categoria")]
        Null,
        /// <summary>
        /// Retirado da biblioteca: reports mark the food like an edited one
        /// </summary>
        [Description("Retirado da biblioteca")]
        Droped
    }
}
