using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Values start at 1. Members 4 and 6 share the same Description, so description text cannot
    /// identify a member uniquely.
    /// </summary>
    public enum MixerAttributeTypeEnum
    {
        /// <summary>
        /// Capacidade
        /// </summary>
        [Description("Capacidade")]
        Capacity = 1,
        /// <summary>
        /// % na formulação formulada
        /// </summary>
        [Description("% na formulação MN formulada")]
        PercentInFormulationnFormulated = 2,
        /// <summary>
        /// Preenchido Ajustado
        /// </summary>
        [Description("Preenchido Ajustado")]
        MixerAdjust = 3,
        /// <summary>
        /// % na formulação acumulado
        /// </summary>
        [Description("% na formulação acumulado")]
        PercentInFormulationnAccumulated = 4,
        /// <summary>
        /// % na formulação MN ajustada
        /// </summary>
        [Description("% na formulação MN ajustada")]
        PercentInFormulationnMNAdjusted = 5,
        /// <summary>
        /// % na formulação acumulado
        /// </summary>
        [Description("% na formulação acumulado")]
        PercentInFormulationnMNAccumulated = 6,
        /// <summary>
        /// % no próximo misturador
        /// </summary>
        [Description("% no próximo misturador")]
        PercentInNextMixer = 7,
        /// <summary>
        /// Quantidade no próximo misturador
        /// </summary>
        [Description("Quantidade no próximo misturador")]
        QuantityInNextMixer = 8
    }
}
