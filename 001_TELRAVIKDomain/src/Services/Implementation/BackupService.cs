/*
 * Saves a user's backup data and reopens the stored backup file for reading. DoBackup checks that
 * a backup and its user exist, stamps LastUpdate in UTC, and passes the record with the data
 * stream to the repository. GetByUserId opens the path the repository returns for the user and
 * backup type. Repository failures are rethrown as ServiceException.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using Resources.Languages;
using System;
using System.IO;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class BackupService : ServiceBase, IBackupService
    {
        private readonly IBackupRepository _backupRepository;


        public BackupService(IBackupRepository backupRepository)
        {
            _backupRepository = backupRepository;
        }

        public void DoBackup(Backup backup, Stream data)
        {
            ValidateSave(backup);
            try
            {
                backup.LastUpdate = DateTime.UtcNow;
                _backupRepository.Create(backup, data);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public Stream GetByUserId(User user, BackupTypeEnum backupTypeEnum)
        {
            FileStream fileStream = null;
            try
            {
                // The repository supplies a file path; the opened stream passes to the caller to
                // dispose, and file system errors are not caught here.
                fileStream = new FileStream(_backupRepository.GetByUserId(user, backupTypeEnum), FileMode.Open, FileAccess.Read);
                fileStream.Position = 0;
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            return fileStream;
        }

        private void ValidateSave(Backup backup)
        {
            if (backup == null)
            {
                throw new ValidationException(StringsWords.TextNotEmpty);
            }

            if (backup.User == null || backup.User.Id == 0)
            {
                throw new ValidationException(StringsWords.MustUserFilled);
            }
        }
    }
}
