/*
 * Repository operation kinds: Default at zero, then create, update, delete and existing.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum RepositoryMethodEnum
    {
        Default,
        Create,
        Update,
        Delete,
        Existing
    }
}
