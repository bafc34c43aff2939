/*
 * Matches the SQLServer contract for NutritionalRestrictionsUpdate on SQLite, except that its
 * connection-bound member creates a version instead of reading the last one.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;
    using System.Data.Common;

    public interface INutritionalRestrictionsUpdateRepositorySQLite
    {
        void DoBackup(NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate);

        NutritionalRestrictionsUpdate GetLastVersion();

        void CreateVersionCmd(NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate, DbConnection conn);
    }
}
