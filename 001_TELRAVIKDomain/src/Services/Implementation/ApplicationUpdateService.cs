/*
 * Stores application update records, serves the newest update file for an application type, and
 * counts how often an update request was deferred. Create validates the record, stamps LastUpdate
 * in UTC and hands it to the update repository. Get asks that repository for the last version and
 * opens its file. IncreaseRequest works against a separate request repository. Repository failures
 * surface as ServiceException with the original as inner exception.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using Resources.Languages;
using System;
using System.IO;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class ApplicationUpdateService : ServiceBase, IApplicationUpdateService
    {
        private readonly IApplicationUpdateRepository _applicationUpdateRepository;
        private readonly IApplicationUpdateRequestRepository _applicationUpdateRequestRepository;


        public ApplicationUpdateService(IApplicationUpdateRepository applicationUpdateRepository, IApplicationUpdateRequestRepository applicationUpdateRequestRepository)
        {
            _applicationUpdateRepository = applicationUpdateRepository;
            _applicationUpdateRequestRepository = applicationUpdateRequestRepository;
        }

        public void Create(ApplicationUpdate applicationUpdate)
        {
            ValidateSave(applicationUpdate);
            try
            {
                _applicationUpdateRepository.Create(applicationUpdate);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Returns an open read stream that the caller must dispose. A blank FilePath raises
        /// UpdateException, which is not wrapped, so callers can tell it apart from
        /// ServiceException.
        /// </summary>
        public Stream Get(Domain.Enums.ApplicationEnum applicationType)
        {
            FileStream fileStream = null;
            try
            {
                ApplicationUpdate applicationUpdate = _applicationUpdateRepository.GetLastVersion(applicationType);
                if (!string.IsNullOrWhiteSpace(applicationUpdate.FilePath))
                {
                    // FilePath is taken relative to the application base directory; a rooted
                    // FilePath is returned unchanged by Path.Combine.
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, applicationUpdate.FilePath);

                    fileStream = File.OpenRead(path);
                    fileStream.Position = 0;
                }
                else
                {
                    throw new UpdateException(StringsWords.DontDownloadApp);
                }
                
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            return fileStream;
        }

        /// <summary>
        /// Runs before any repository call and also sets LastUpdate, so the stored timestamp is the
        /// validation time.
        /// </summary>
        private void ValidateSave(ApplicationUpdate applicationUpdate)
        {
            if (applicationUpdate == null)
            {
                throw new ValidationException(StringsWords.Notfile);
            }

            if (applicationUpdate.BackupTypeEnum != Enums.BackupTypeEnum.Application)
            {
                throw new ValidationException(StringsWords.MustAppBackup);
            }


            if (applicationUpdate.User == null || applicationUpdate.User.Id == 0)
            {
                throw new ValidationException(StringsWords.MustUserFilled);
            }

            applicationUpdate.LastUpdate = DateTime.UtcNow;
        }

        /// <summary>
        /// Increments the stored RememberLater counter for this update, persists it and returns the
        /// new value, changing the passed object in place. A first request is created at 0 and then
        /// updated to 1; a stored count of 3 is copied in, raised to 4, saved and returned.
        /// </summary>
        public int IncreaseRequest(ApplicationUpdate applicationUpdate)
        {
            ApplicationUpdate applicationUpdaterequest = _applicationUpdateRequestRepository.Get(applicationUpdate);

            if (applicationUpdaterequest == null)
            {
                applicationUpdate.RememberLater = 0;
                _applicationUpdateRequestRepository.Create(applicationUpdate);
            }
            else
            {
                applicationUpdate.RememberLater = applicationUpdaterequest.RememberLater;
            }
            applicationUpdate.RememberLater = applicationUpdate.RememberLater + 1;
            _applicationUpdateRequestRepository.Update(applicationUpdate);

            return applicationUpdate.RememberLater;

        }
    }
}
