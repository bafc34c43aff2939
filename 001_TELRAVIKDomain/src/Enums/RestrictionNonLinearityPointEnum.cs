/*
 * Restriction kinds: Linear at zero, then three named non-linear cases.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum RestrictionNonLinearityPointEnum
    {
        Linear = 0,
        DryMatter = 1,
        CaPerP = 2,
        PDRPerMCP = 3
    }
}
