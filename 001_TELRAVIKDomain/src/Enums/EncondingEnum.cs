/*
 * Holds a text encoding identifier whose value is code page 1252.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum EncondingEnum
    {
        WindowsLatin1ANSI = 1252
    }
}
