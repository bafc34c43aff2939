/*
 * Backups per user and BackupTypeEnum: Create reads its data from a Stream, lookups return
 * strings, and deletion joins a caller's SQL Server transaction.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Data.SqlClient;
using System.IO;

namespace TELRAVIK.Domain.Repository
{
    public interface IBackupRepository
    {
        void Create(Backup backup, Stream data);

        string GetByUserId(User user, BackupTypeEnum backupTypeEnum);

        void DeleteByUserId(User user, BackupTypeEnum backupTypeEnum, SqlConnection conn, SqlTransaction trans);
    }
}
