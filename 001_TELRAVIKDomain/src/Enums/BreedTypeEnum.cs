/*
 * Breed types, each with a Portuguese Description for display; Default is zero.
 */
using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    public enum BreedTypeEnum
    {
        /// <summary>
        /// Default
        /// </summary>
        [Description("Default")]
        Default = 0,
        [Description("Bos indicus")]
        Bos_Indicus,
        [Description("Bos taurus")]
        Bos_Taurus,
        [Description("Cruzamento industrial")]
        Industrial_Crossing,
        /// <summary>
        /// The only breed that PotentialAverageGainCalculation treats differently, scaling its
        /// metabolic-weight term by 1.1.
        /// </summary>
        [Description("Cruzamento leiteiro")]
        Dairy_Crossing,
        [Description("Holandês")]
        Dutch
    }
}
