/*
 * Kinds of numeric attribute attached to a food: dry and natural matter values and bounds,
 * inclusion percentages in ration, supplement, blend and mixer, and mixer batch amounts. Every
 * member except the last carries an explicit value and a Portuguese Description for display. Those
 * values run from 0 to 24 with no gaps.
 */
using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    public enum FoodAttributeTypeEnum
    {
        [Description("Default")]
        Default = 0,
        /// <summary>
        /// Matéria Seca (%)
        /// </summary>
        [Description("Matéria Seca (%)")]
        DryMatter = 1,
        [Description("Valor da Matéria Seca")]
        DryMatterValue = 2,
        [Description("Matéria Natural")]
        NaturalMatterValue = 3,
        [Description("Matéria Seca da Dieta")]
        DryMatterFormulationn = 4,
        [Description("Matéria Natural da Dieta")]
        NaturalMatterFormulationn = 5,
        /// <summary>
        /// Min and max pairs for dry and natural matter appear twice: as plain bounds (6, 7, 11,
        /// 12) and as Default variants (13 to 16).
        /// </summary>
        [Description("Mínimo de Matéria Seca")]
        DryMatterMin = 6,
        [Description("Máximo de Matéria Seca")]
        DryMatterMax = 7,
        [Description("% na Ração")]
        RationPercent = 8,
        [Description("% no Suplemento")]
        SupplementPercent = 9,
        [Description("kg/batida")]
        MixKg = 10,
        [Description("Mínimo de Matéria Natural")]
        NaturalMatterMin = 11,
        [Description("Máximo de Matéria Natural")]
        NaturalMatterMax = 12,
        [Description("Mínimo Default de Matéria Natural")]
        NaturalMatterMinDefault = 13,
        [Description("Máximo Default de Matéria Natural")]
        NaturalMatterMaxDefault = 14,
        [Description("Mínimo Default de Matéria Seca")]
        DryMatterMinDefault = 15,
        [Description("Máximo Default de Matéria Seca")]
        DryMatterMaxDefault = 16,
        [Description("Custo Reduzido")]
        ReduceCost = 17,
        [Description("MixKg x DryMatter")]
        MixKgDryMatter = 18,
        [Description("Porcentagem no Blend")]
        BlendPercent = 19,
        [Description("Porcentagem de matéria natural no Blend")]
        BlendNaturalMatterPercent = 20,
        [Description("% no Misturador")]
        MixerPercent = 21,
        [Description("Batida (kg MN)")]
        MixerMN = 22,
        [Description("Ajuste na Batida (kg MN)")]
        MixerAdjust = 23,
        [Description("% MN Ajustada")]
        FormulationnAdjustMN = 24,
        /// <summary>
        /// Has no Description attribute and no explicit value, so it takes 25, one after
        /// FormulationnAdjustMN.
        /// </summary>
        BlendMixerPercent
    }
}
