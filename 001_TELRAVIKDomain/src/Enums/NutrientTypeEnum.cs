/*
 * Nutrient kinds with implicit values counting up from Default at zero, so inserting a member
 * shifts every later number.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum NutrientTypeEnum
    {
        Default = 0,
        Energy,
        DryMatter,
        MetabolizableProtein,
        FDN,
        Starch,
        Humidity,
        GrossProtein,
        NDT,
        CNF,
        GrossFiber,
        NNP,
        PDR,
        MCP,
        Grease,
        Lignin,
        MineralMatter,
        FDA
    }
}
