/*
 * Whether a restriction bounds below, above or both, with Default at zero.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum RestrictionValueTypeEnum
    {
        Default,
        Min,
        Max,
        MinMax
    }
}
