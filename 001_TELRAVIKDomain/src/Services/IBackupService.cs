/*
 * Declares storing a Backup with its data Stream and reading one back by user and backup type.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.IO;

    public interface IBackupService
    {
        void DoBackup(Backup backup, Stream data);

        Stream GetByUserId(User user, BackupTypeEnum backupTypeEnum);
    }
}
