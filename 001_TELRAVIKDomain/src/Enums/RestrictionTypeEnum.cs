/*
 * Restriction categories by nutrient group: Default at zero and four named kinds.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum RestrictionTypeEnum
    {
        Default,
        Energy,
        Protein,
        DryMatter,
        Humidity
    }
}
