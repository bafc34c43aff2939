using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Values do not follow declaration order. The nutrient variants 11 to 13 sit between 4 and 5.
    /// Sorting by value rather than by order changes section placement.
    /// </summary>
    public enum ReportSectionTypeEnum
    {
        /// <summary>
        /// INFORMAÇÕES INICIAIS
        /// </summary>
        [Description("INFORMAÇÕES INICIAIS")]
        Info = 0,
        /// <summary>
        /// DESCRIÇÃO GERAL
        /// </summary>
        [Description("DESCRIÇÃO GERAL")]
        Description = 1,
        /// <summary>
        /// DADOS ECONÔMICOS
        /// </summary>
        [Description("DADOS ECONÔMICOS")]
        Economic_Data = 2,
        /// <summary>
        /// FORMULAÇÃO
        /// </summary>
        [Description("FORMULAÇÃO")]
        Formulationn = 3,
        /// <summary>
        /// NÍVEIS NUTRICIONAIS
        /// </summary>
        [Description("NÍVEIS NUTRICIONAIS")]
        Nutrient = 4,
        /// <summary>
        /// NÍVEIS NUTRICIONAIS (RESUMIDO)
        /// </summary>
        [Description("NÍVEIS NUTRICIONAIS (RESUMIDO)")]
        Short_Nutrient = 11,
        /// <summary>
        /// NÍVEIS NUTRICIONAIS (COMPLETO)
        /// </summary>
        [Description("NÍVEIS NUTRICIONAIS (COMPLETO)")]
        Complete_Nutrient = 12,
        /// <summary>
        /// SEM NÍVEIS NUTRICIONAIS
        /// </summary>
        [Description("SEM NÍVEIS NUTRICIONAIS")]
        No_Nutrient = 13,
        /// <summary>
        /// ESTIMATIVA DE COMPRA DE INSUMOS
        /// </summary>
        [Description("ESTIMATIVA DE COMPRA DE INSUMOS")]
        Input_Purchase_Estimate = 5,
        /// <summary>
        /// INCLUSÃO NA MATÉRIA NATURAL
        /// </summary>
        [Description("INCLUSÃO NA MATÉRIA NATURAL")]
        Natural_Matter_Chart = 6,
        /// <summary>
        /// INCLUSÃO NA MATÉRIA SECA
        /// </summary>
        [Description("INCLUSÃO NA MATÉRIA SECA")]
        Dry_Matter_Chart = 7,
        /// <summary>
        /// PARTICIPAÇÃO DE INGREDIENTES NOS NUTRIENTES
        /// </summary>
        [Description("PARTICIPAÇÃO DE INGREDIENTES NOS NUTRIENTES")]
        Nutrient_Chart = 8,
        /// <summary>
        /// COMPONENTES DO CUSTO POR CABEÇA
        /// </summary>
        [Description("COMPONENTES DO CUSTO POR CABEÇA")]
        Cost_Chart = 9,
        /// <summary>
        /// MISTURADORES
        /// </summary>
        [Description("MISTURADORES")]
        Mixer = 10
    }
}
