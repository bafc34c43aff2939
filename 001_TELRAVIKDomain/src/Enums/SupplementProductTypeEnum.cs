/*
 * Supplement product kinds: mineral, additive mineral, and protein or energy-protein levels given
 * as a percent of live weight. Each carries a Portuguese display description except Default, which
 * is zero and has none.
 */
using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    public enum SupplementProductTypeEnum
    {
        /// <summary>
        /// Default
        /// </summary>
        Default = 0,
        [Description("Mineral")]
        Mineral,
        [Description("Mineral aditivado")]
        MineralAdditives,
        [Description("Proteico 0.1 % PV")]
        ProteinATenthLivePercentWeight,
        [Description("Proteico 0.2% PV")]
        ProteinTwoTenthsPercentLiveWeight,
        [Description("Proteico-Energ. 0.3 % PV")]
        EnergyProteinThreeTenthsPercentLiveWeight,
        [Description("Proteico-Energ. 0.5 % PV")]
        EnergyProteinFiveTenthsPercentLiveWeight,
        [Description("Proteico-Energ. 0.8 % PV")]
        EnergyProteinEightTenthsPercentLiveWeight
    }
}
