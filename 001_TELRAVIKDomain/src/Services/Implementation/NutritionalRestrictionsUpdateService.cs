/*
 * Stores and fetches nutritional restriction updates through a SQL Server repository. DoBackup
 * rejects a missing or blank Text and a missing or zero-id User before calling the repository;
 * GetLastVersion returns whatever the repository gives as the newest. Repository failures in both
 * are rethrown as ServiceException with the original as inner exception.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using Resources.Languages;
namespace TELRAVIK.Domain.Services.Implementation
{
    public class NutritionalRestrictionsUpdateService : ServiceBase, INutritionalRestrictionsUpdateService
    {
        private readonly INutritionalRestrictionsUpdateRepositorySQLServer _nutritonalRestrictionsUpdateRepository;


        public NutritionalRestrictionsUpdateService(INutritionalRestrictionsUpdateRepositorySQLServer nutritonalRestrictionsUpdateRepository)
        {
            _nutritonalRestrictionsUpdateRepository = nutritonalRestrictionsUpdateRepository;
        }

        public void DoBackup(NutritionalRestrictionsUpdate nutritionalRestrictionsUpdate)
        {
            ValidateSave(nutritionalRestrictionsUpdate);
            try
            {

                _nutritonalRestrictionsUpdateRepository.DoBackup(nutritionalRestrictionsUpdate);

            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// The repository result is returned as is, so a null from it reaches the caller.
        /// </summary>
        public NutritionalRestrictionsUpdate GetLastVersion()
        {
            NutritionalRestrictionsUpdate nutritionalRestrictions = null;

            try
            {
                nutritionalRestrictions = _nutritonalRestrictionsUpdateRepository.GetLastVersion();
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            return nutritionalRestrictions;
        }

        /// <summary>
        /// Whitespace-only Text counts as empty and a User with Id 0 counts as missing, both giving
        /// ValidationException.
        /// </summary>
        private void ValidateSave(NutritionalRestrictionsUpdate backup)
        {
            if (backup == null || string.IsNullOrWhiteSpace(backup.Text))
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
