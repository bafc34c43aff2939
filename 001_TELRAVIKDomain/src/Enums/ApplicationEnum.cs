/*
 * Application kinds: a zero Default plus two named application types.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum ApplicationEnum
    {
        Default,
        IT,
        Formulationn
    }
}
