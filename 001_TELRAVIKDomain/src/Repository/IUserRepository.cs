/*
 * Declares user storage: lookups by id, username or email, creation, updates of status, language
 * and password, deletion, paged listing and last-login reads.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;

    public interface IUserRepository
    {
        User GetById(int id);

        /// <summary>
        /// This overload also takes an array of profile ids; the other one takes only a username
        /// and password.
        /// </summary>
        User Authenticate(string username, string password, int[] profile);

        User Authenticate(string username, string password);

        User GetByUsername(string username);

        User GetByEmail(string email);

        void Create(User user);

        void Update(User user);

        void UpdateLanguage(int userId, int cultureId);

        /// <summary>
        /// Listing is paged by start and offset and filtered by a search string.
        /// </summary>
        ICollection<User> List(int start, int offset, string search);

        void UpdateStatus(int id, StatusUserEnum status);

        void UpdatePassword(int id, string oldPassword, string newPassword);

        void UpdatePassword(int id, string newPassword);

        void Delete(int id);

        User GetLastLoginActive(LicenseStatusTypeEnum license);

        string GetLastCultureName();
    }
}
