/*
 * Declares storing a NutritionalRestrictionsUpdate through DoBackup and reading the last version.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Models;

    public interface INutritionalRestrictionsUpdateService
    {
        void DoBackup(NutritionalRestrictionsUpdate backup);

        NutritionalRestrictionsUpdate GetLastVersion();
    }
}
