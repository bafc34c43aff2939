using Resources.Languages;
using System;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// Versions of the food library: the backup a user sends (the whole library as CSV lines in
    /// Text) and the version record kept where the library was loaded.
    /// </summary>
    public class FoodUpdateService : ServiceBase, IFoodUpdateService
    {
        private readonly IFoodUpdateRepository _foodUpdateRepository;

        public FoodUpdateService(IFoodUpdateRepository foodUpdateRepository)
        {
            _foodUpdateRepository = foodUpdateRepository;
        }

        /// <summary>
        /// Stores a library sent by a user as the new version; the repository numbers it after the
        /// current one. Validation runs before the try block, so ValidationException reaches the
        /// caller unwrapped.
        /// </summary>
        public void DoBackup(FoodUpdate backup)
        {
            ValidateSave(backup);
            try
            {
                _foodUpdateRepository.Create(backup);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// The stored version, or null when there is none.
        /// </summary>
        public FoodUpdate Get()
        {
            try
            {
                return _foodUpdateRepository.Get();
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Records the version the local library now matches (the server's answer to an upload);
        /// it is stamped with the time it was received.
        /// </summary>
        public void Create(FoodUpdate foodUpdate)
        {
            if (foodUpdate == null)
            {
                throw new ValidationException(StringsWords.DontHaveLibraryFood);
            }

            if (foodUpdate.DownloadDate == DateTime.MinValue)
            {
                foodUpdate.DownloadDate = DateTime.UtcNow;
            }

            try
            {
                _foodUpdateRepository.Create(foodUpdate);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        private void ValidateSave(FoodUpdate backup)
        {
            // A null object and a blank Text are rejected with the same message.
            if (backup == null || string.IsNullOrWhiteSpace(backup.Text))
            {
                throw new ValidationException(StringsWords.TextNotEmpty);
            }

            // The backup must belong to a stored user.
            if (backup.User == null || backup.User.Id == 0)
            {
                throw new ValidationException(StringsWords.MustUserFilled);
            }
        }
    }
}
