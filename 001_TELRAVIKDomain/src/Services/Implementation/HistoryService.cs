/*
 * Records a user's sign-in: it creates or updates the stored user, logs an authentication history
 * entry for known users, and stores the user's current license. Repository failures are rethrown
 * as ServiceException.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using System;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class HistoryService : ServiceBase, IHistoryService
    {
        private readonly IUserRepository _userRepository;
        private readonly ILicenseRepository _licenseRepository;
        private readonly IRationFormulationnRepository _rationFormulationnRepository;
        private readonly IHistoryUserAuthenticatedRepository _historyUserAuthenticated;

        public HistoryService(IUserRepository userRepository, IHistoryUserAuthenticatedRepository historyUserAuthenticated,
            ILicenseRepository licenseRepository, IRationFormulationnRepository rationFormulationnRepository)
        {
            _userRepository = userRepository;
            _historyUserAuthenticated = historyUserAuthenticated;
            _licenseRepository = licenseRepository;
            _rationFormulationnRepository = rationFormulationnRepository;
        }

        public void CreateHistory(User user)
        {
            try
            {
                User entity = _userRepository.GetById(user.Id);
                if (entity == null)
                {
                    _userRepository.Create(user);
                }
                else
                {
                    // For an existing user the stored id is kept, and when Profile differs from
                    // the stored one the user's ration formulations get their gross protein
                    // updated.
                    user.Id = entity.Id;
                    _userRepository.Update(user);
                    if (user.Profile != entity.Profile)
                    {
                        _rationFormulationnRepository.UpdateGrossProtein(user);
                    }
                    // History is written only for users already stored, with the pre-update entity
                    // and local time rather than UTC.
                    _historyUserAuthenticated.Create(entity, DateTime.Now);
                }

                // The license is linked back to the user before saving on both paths, so
                // CurrentLicense must be set.
                user.CurrentLicense.User = user;
                _licenseRepository.Create(user.CurrentLicense);

            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }
    }
}
