/*
 * Declares user services: authentication, creation, lookup, update, deletion, paged listing,
 * language, status, password change and reset, blocking, access-attempt updates and a no-login
 * check.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System;
    using System.Collections.Generic;

    public interface IUserService
    {
        /// <summary>
        /// Each further overload drops a parameter: first the ip, then the application and serial
        /// number, leaving only the user name and password.
        /// </summary>
        User Authenticate(String username, String password, ApplicationEnum application, string serialNumber, string ip);

        User Authenticate(String username, String password, ApplicationEnum application, string serialNumber);

        User Authenticate(String userName, String password);

        void Delete(int id);

        void Create(User user);

        User GetById(int id);

        User GetByUsername(String username);

        void Update(User user);

        void UpdateLanguage(User user, int cultureId);

        string GetLastCultureName();

        ICollection<User> List(int start, int offset, string search);

        void UpdateStatus(int id, StatusUserEnum status);

        /// <summary>
        /// Returns a String, unlike the void UpdatePassword members of IUserRepository.
        /// </summary>
        String UpdatePassword(User userLogged, String oldPassword, String newPassword);

        void ResetPassword(String email, ApplicationEnum application);

        void ResetPassword(String email);

        void BlockedUser(int id, bool isBlockedUser);

        void UpdateAttemptAccessQuantity(String username);

        /// <summary>
        /// The lastLogin parameter is DateTime?, so callers may pass null.
        /// </summary>
        bool IsBlockedByNoLogin(DateTime? lastLogin, DateTime startDate);
    }
}
