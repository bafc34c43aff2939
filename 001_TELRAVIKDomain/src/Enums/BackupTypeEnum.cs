/*
 * Backup categories with explicit values from 1, so zero is no member.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum BackupTypeEnum
    {
        Customer = 1,
        Food = 2,
        Application = 3,
        NutritionalRestrictions = 4,
    }
}
