/*
 * Declares database setup, clearing and migration, each addressed by a connection name.
 * MigrateToV3 returns a bool and takes SQLiteRepository's EventLog type.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Repository.Implementation.SQLite;

    public interface ISQLiteRepository
    {
        void InitializeDatabase(string connectionName);

        void ClearDatabase(string connectionName);

        bool MigrateToV3(string connectionName, SQLiteRepository.EventLog eventLog);
    }
}
