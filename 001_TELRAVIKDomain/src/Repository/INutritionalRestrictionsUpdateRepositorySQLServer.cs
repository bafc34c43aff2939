/*
 * Declares the SQLServer contract for NutritionalRestrictionsUpdate: storing one through DoBackup
 * and reading the last version, optionally within a given connection and transaction.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;
    using System.Data.Common;

    public interface INutritionalRestrictionsUpdateRepositorySQLServer
    {
        void DoBackup(NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate);

        NutritionalRestrictionsUpdate GetLastVersion();

        NutritionalRestrictionsUpdate GetLastVersionCmd(DbConnection conn, DbTransaction trans);
    }
}
