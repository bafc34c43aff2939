/*
 * Chart kinds: Default at zero, then pie, nutrient-percent and cost charts.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum ChartEnum
    {
        Default,
        DryMatterPieChart,
        NaturalMatterPieChart,
        NutrientFoodPercent,
        Cost
    }
}
