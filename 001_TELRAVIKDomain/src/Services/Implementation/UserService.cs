/*
 * Manages user login, account upkeep and password rules on top of the user, license and
 * application-update repositories. Each public login overload checks that username and password
 * are filled in, looks the user up and then goes through the private Authenticate(User, string),
 * which counts failed attempts, locks the account after three, marks passwords older than 60 days
 * and rejects inactive users and blocked, expired or inactive licences. The two hashing overloads
 * then call DoLogin, which resets the attempt counter and ties the licence to a device serial
 * number. Creating a user and both password resets generate a random password, store its hash and
 * e-mail the plain text with the latest application-update link. Repository failures are rethrown
 * as ServiceException, and duplicate-key errors whose message names the password-history key
 * become password validation errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Web.Security;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Infrastructure.Email;
using TELRAVIK.Infrastructure.Hash;
using TELRAVIK.Infrastructure.Validation;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class UserService : ServiceBase, IUserService
    {
        private readonly IHistoryUserAuthenticatedRepository _historyUserAuthenticated;
        private readonly IUserRepository _userRepository;
        private readonly ILicenseRepository _licenseRepository;
        private readonly IApplicationUpdateRepository _applicationUpdateRepository;
        /// <summary>
        /// Words a new password may not contain. ValidatePassword lowercases the password before
        /// testing it against these, so an entry with any capital letter can never match; keep
        /// entries in lowercase.
        /// </summary>
        private readonly ICollection<string> _easyWords = new List<string>
        {
            "syradex",
            "boi",
            "vaca",
            "evvelor",
            "touro",
            "capao",
            "capão",
            "tucura",
            "beef",
            "dairy",
            "leite",
            "bezerro",
            "cavalo"
        };

        /// <summary>
        /// Characters that ValidatePassword counts as special characters. A password needs at least
        /// one of them.
        /// </summary>
        private readonly String _symbols = "!@#$%&*_-+=/\\|";

        public UserService(IUserRepository userRepository, IHistoryUserAuthenticatedRepository historyUserAuthenticated, ILicenseRepository licenseRepository, IApplicationUpdateRepository applicationUpdateRepository)
        {
            _userRepository = userRepository;
            _historyUserAuthenticated = historyUserAuthenticated;
            _licenseRepository = licenseRepository;
            _applicationUpdateRepository = applicationUpdateRepository;
        }

        /// <summary>
        /// Login with an IP address. The password is hashed before the repository call, so the
        /// repository and the stored user both hold the HashUtil.SHA256 form. The licence's
        /// CheckBlock runs before DoLogin, so its own blocking checks come before the attempt
        /// counter and the serial-number binding. A null result is not handled here; DoLogin passes
        /// it to Authenticate, which throws.
        /// </summary>
        public User Authenticate(string username, string password, ApplicationEnum application, string serialNumber, string ip)
        {
            User authenticated = null;
            ValidateLogin(username, password);
            password = HashUtil.SHA256(password);

            try
            {
                // GetProfile limits the lookup to the profiles allowed for the requesting
                // application.
                authenticated = _userRepository.Authenticate(username, password, GetProfile(application));

                if (authenticated != null && authenticated.CurrentLicense != null)
                {
                    authenticated.CurrentLicense.CheckBlock();
                }
                DoLogin(authenticated, password, application, serialNumber, ip);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            return authenticated;
        }

        /// <summary>
        /// Login without an IP. A null lookup result is reported straight away as a missing
        /// internet connection, so this overload never reports bad credentials when no user comes
        /// back. DoLogin gets String.Empty as the IP, which affects whether the licence login is
        /// recorded.
        /// </summary>
        public User Authenticate(string username, string password, ApplicationEnum application, string serialNumber)
        {
            User authenticated = null;
            ValidateLogin(username, password);
            password = HashUtil.SHA256(password);

            try
            {
                authenticated = _userRepository.Authenticate(username, password, GetProfile(application));

                if (authenticated == null)
                {
                    throw new InternetException(Resources.Languages.StringsWords.NeedConexionInternet);
                }

                DoLogin(authenticated, password, application, serialNumber, String.Empty);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            return authenticated;
        }

        /// <summary>
        /// The IT application may only authenticate IT-profile users. Every other application
        /// accepts administrator, user and super profiles but never IT. Because of this, a non-IT
        /// login can only return a non-IT user, and Authenticate guarantees such a user has a
        /// licence before DoLogin reads CurrentLicense, provided the repository honours the profile
        /// filter.
        /// </summary>
        private int[] GetProfile(ApplicationEnum application)
        {
            int[] profiles = null;
            if (application == ApplicationEnum.IT)
            {
                profiles = new int[] { (int)ProfileEnum.IT };
            }
            else
            {
                profiles = new int[] { (int)ProfileEnum.ADMINISTRATOR, (int)ProfileEnum.USER, (int)ProfileEnum.SUPER };
            }

            return profiles;
        }

        /// <summary>
        /// Runs after the user is found and finishes the login. Authenticate throws on any failure,
        /// so the counter reset and the licence work below run only after a successful credential
        /// and licence check. The update also stores whatever Authenticate changed on the object,
        /// such as the IsSystemPassword flag.
        /// </summary>
        private void DoLogin(User authenticated, string password, ApplicationEnum application, string serialNumber, string ip)
        {
            Authenticate(authenticated, password);

            authenticated.AttemptAccessQuantity = 0;//Para zerar tentativa de acesso.
            _userRepository.Update(authenticated);

            // IT-application logins skip all licence handling.
            if (application != ApplicationEnum.IT)
            {
                // The first login with a licence records its serial number. Later logins must
                // present the same serial. A different serial blocks the licence, and the block is
                // saved before the exception, so the licence stays blocked even for the original
                // device.
                if (authenticated.CurrentLicense.LoginSerialNumber == null)
                {
                    authenticated.CurrentLicense.LoginSerialNumber = serialNumber;
                }
                else if (authenticated.CurrentLicense.LoginSerialNumber != serialNumber)
                {
                    authenticated.CurrentLicense.Block(serialNumber, ip);
                    _licenseRepository.Update(authenticated.CurrentLicense);
                    throw new LicenseException(Resources.Languages.StringsWords.LookedLicense, authenticated.CurrentLicense.LicenseStatusTypeEnum, authenticated.Id);
                }

                // The licence login is recorded whenever an IP was given. Without an IP, as in the
                // serial-only overload, it is recorded only if IsBlockedByNoLogin is false.
                if (!string.IsNullOrWhiteSpace(ip) || !IsBlockedByNoLogin(authenticated.CurrentLicense.LastLogin, authenticated.CurrentLicense.StartDate))
                {
                    authenticated.CurrentLicense.Login(ip);
                }

                // Saves both the serial binding and any Login changes in one update.
                _licenseRepository.Update(authenticated.CurrentLicense);
            }
        }

        /// <summary>
        /// True only when there was a previous login, that login is more than 30 days before today,
        /// and the licence started before today. Example: if today is the 31st, a last login on the
        /// 1st of the same 31-day month gives 1st &lt; today minus 30 days, so it returns true. A
        /// login on the 2nd or later gives false. A null last login always gives false.
        /// </summary>
        public bool IsBlockedByNoLogin(DateTime? lastLogin, DateTime startDate)
        {
            if (!lastLogin.HasValue)
                return false;

            if (lastLogin < DateTime.Today.AddDays(-30) && startDate < DateTime.Today)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other overloads, this one does not hash the password. The given string goes
        /// unchanged to the repository and to the comparison in Authenticate. It also skips
        /// DoLogin, so a successful login here neither resets the attempt counter nor touches the
        /// licence serial.
        /// </summary>
        public User Authenticate(string username, string password)
        {
            User authenticated = null;
            ValidateLogin(username, password);

            try
            {
                authenticated = _userRepository.Authenticate(username, password);
                Authenticate(authenticated, password);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            return authenticated;
        }

        /// <summary>
        /// The shared credential and licence gate; every failure ends in an exception. The order
        /// matters: inactive and already-locked users are rejected before the password is compared,
        /// so they never gain more failed attempts. Licence checks run only after the password
        /// matches.
        /// </summary>
        private void Authenticate(User authenticated, string password)
        {
            // With no user found, the current network state decides the message: with a network it
            // reports wrong username or password, and without one it reports a missing connection.
            if (authenticated == null)
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    throw new UnauthorizedAccessException(Resources.Languages.StringsWords.InvalidUserPassword);
                }

                throw new InternetException(Resources.Languages.StringsWords.NeedConexionInternet);
            }

            // DateTime.MinValue means no password-change date is stored, so no expiry is applied.
            // Example: a password changed 61 days ago makes UtcNow later than the change date plus
            // 60 days, so IsSystemPassword becomes true.
            if (authenticated.PasswordLastUpdate > DateTime.MinValue)
            {
                if (DateTime.UtcNow > authenticated.PasswordLastUpdate.AddDays(60))
                {
                    authenticated.IsSystemPassword = true;
                }
            }

            if (authenticated.Status == StatusUserEnum.Inactive)
            {
                throw new InactiveUserException(Resources.Languages.StringsWords.InactiveUser, authenticated.Id);
            }

            // Once locked, even the correct password is refused here. BlockedUser(id, false)
            // clears the flag but leaves AttemptAccessQuantity as it was.
            if (authenticated.IsBlockedByPassword)
            {
                throw new UserBlockedException(Resources.Languages.StringsWords.LoockedUser, authenticated.Id);
            }

            // Each wrong password is saved at once. The third failure locks the account. Example:
            // the first failure sets the count to 1 and the message shows 3 - 1 = 2 attempts left;
            // the second shows 1; the third reaches 3 and throws UserBlockedException instead. If
            // the count was still 3 when the lock was lifted, a single further failure locks the
            // account again.
            if (authenticated.Password != password)
            {
                authenticated.AttemptAccessQuantity += 1;

                if (authenticated.AttemptAccessQuantity >= 3)
                {
                    authenticated.IsBlockedByPassword = true;
                    _userRepository.Update(authenticated);
                    throw new UserBlockedException(Resources.Languages.StringsWords.LoockedUser, authenticated.Id);
                }
                else
                {
                    _userRepository.Update(authenticated);
                }

                throw new UnauthorizedAccessException(String.Format(Resources.Languages.StringsWords.AttemptLogin, Environment.NewLine, (3 - authenticated.AttemptAccessQuantity)));
            }

            // IT-profile users need no licence; every other profile must have one.
            if (authenticated.Profile != ProfileEnum.IT)
            {
                if (authenticated.CurrentLicense == null)
                {
                    throw new LicenseException(Resources.Languages.StringsWords.DontFindLicense, authenticated.Id);
                }

                // The licence status is refreshed and saved only when a network is available.
                // Offline, the checks below use the stored status.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    authenticated.CurrentLicense.UpdateStatus();
                    _licenseRepository.Update(authenticated.CurrentLicense);
                }

                // Each non-usable licence status maps to its own message. Any status not listed
                // here lets the login continue.
                if (authenticated.CurrentLicense.LicenseStatusTypeEnum == LicenseStatusTypeEnum.Blocked || authenticated.CurrentLicense.LicenseStatusTypeEnum == LicenseStatusTypeEnum.BlockedBySerialNumber)
                {
                    throw new LicenseException(Resources.Languages.StringsWords.LookedLicense, authenticated.CurrentLicense.LicenseStatusTypeEnum, authenticated.Id);
                }
                else if (authenticated.CurrentLicense.LicenseStatusTypeEnum == LicenseStatusTypeEnum.Expired)
                {
                    throw new LicenseException(Resources.Languages.StringsWords.ExpiredLicense, authenticated.CurrentLicense.LicenseStatusTypeEnum, authenticated.Id);
                }
                else if (authenticated.CurrentLicense.LicenseStatusTypeEnum == LicenseStatusTypeEnum.NoLogin)
                {
                    throw new LicenseException(Resources.Languages.StringsWords.LockLicenseByLackMinAccess, authenticated.CurrentLicense.LicenseStatusTypeEnum, authenticated.Id);
                }
                else if (authenticated.CurrentLicense.LicenseStatusTypeEnum == LicenseStatusTypeEnum.Inactive)
                {
                    throw new LicenseException(Resources.Languages.StringsWords.InactiveLicense, authenticated.CurrentLicense.LicenseStatusTypeEnum, authenticated.Id);
                }
                else if (authenticated.CurrentLicense.LicenseStatusTypeEnum == LicenseStatusTypeEnum.BlockedOutdatedStatus)
                {
                    throw new LicenseException(Resources.Languages.StringsWords.LoockedLicense, authenticated.CurrentLicense.LicenseStatusTypeEnum, authenticated.Id);
                }
                else if (authenticated.CurrentLicense.LicenseStatusTypeEnum == LicenseStatusTypeEnum.BlockedOutdatedUpdate)
                {
                    throw new LicenseException(Resources.Languages.StringsWords.LoockedLicenseUpdate, authenticated.CurrentLicense.LicenseStatusTypeEnum, authenticated.Id);
                }
            }
        }

        /// <summary>
        /// Validates and normalises the user, then gives them a random password. Only the hash is
        /// stored on the user; the plain text is kept in pass for the welcome e-mail.
        /// </summary>
        public void Create(User user)
        {
            ValidateSave(user);
            var pass = GeneratePassword();
            user.Password = HashUtil.SHA256(pass);

            user.IsBlockedByPassword = false;

            try
            {
                // E-mail and username must each be unique. A match with the same Id is not a
                // conflict, so saving an existing record does not collide with itself.
                var userToFind = _userRepository.GetByEmail(user.Email);

                if (userToFind != null && userToFind.Id != user.Id)
                {
                    throw new ValidationException(Resources.Languages.StringsWords.EmailRegistered, "user.email");
                }

                userToFind = _userRepository.GetByUsername(user.Username);

                if (userToFind != null && userToFind.Id != user.Id)
                {
                    throw new ValidationException(Resources.Languages.StringsWords.UserRegistered, "user.username");
                }

                _userRepository.Create(user);
            }
            catch (DuplicateKeyRepositoryException dke)
            {
                if(dke.Message.Contains("UK_UserPasswordHistory"))
                {
                    throw new ValidationException(Resources.Languages.StringsWords.PassNotMustRepeated, "user.password");
                }

                throw dke;
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            // Only active users get the welcome e-mail. It runs after the repository Create call,
            // and the download link comes from the latest IT or general application version,
            // chosen by profile.
            if (user.Status == StatusUserEnum.Active)
            {
                var application = ApplicationEnum.Formulationn;
                
                if (user.Profile == ProfileEnum.IT)
                    application = ApplicationEnum.IT;

                var lastApplicationUpdate = _applicationUpdateRepository.GetLastVersion(application);

                SendEmail(user, pass, lastApplicationUpdate.URL);
            }
        }

        /// <summary>
        /// Looks the user up first so that an id that is already gone reports UserWasDeleted
        /// instead of reaching the repository Delete.
        /// </summary>
        public void Delete(int id)
        {
            try
            {
                var user = _userRepository.GetById(id);

                if(user == null)
                {
                    throw new UserDeletedException(Resources.Languages.StringsWords.UserWasDeleted);
                }

                _userRepository.Delete(id);

            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Unlike GetByUsername, a missing user here is an error, not a null result.
        /// </summary>
        public User GetById(int id)
        {
            User user = null;

            try
            {
                user = _userRepository.GetById(id);
                if (user == null)
                {
                    throw new UserDeletedException(Resources.Languages.StringsWords.UserWasDeleted);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            return user;
        }

        /// <summary>
        /// Returns null when no user has this username; no exception is thrown for that case.
        /// </summary>
        public User GetByUsername(String username)
        {
            User user = null;

            try
            {
                user = _userRepository.GetByUsername(username);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            return user;
        }

        public ICollection<User> List(int start, int offset, string search)
        {
            ICollection<User> users = null;

            try
            {
                users = _userRepository.List(start, offset, search);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            return users;
        }

        /// <summary>
        /// General edit of a user. The attempt counter and lock flag are always copied from the
        /// stored record, so this method cannot change them; only the login flow, BlockedUser and
        /// UpdateAttemptAccessQuantity change those.
        /// </summary>
        public void Update(User user)
        {
            ValidateSave(user);

            try
            {
                var userExists = _userRepository.GetById(user.Id);

                if(userExists == null)
                {
                    throw new UserDeletedException(Resources.Languages.StringsWords.UserWasDeleted);
                }

                var storedUser = userExists;

                // Same uniqueness rule as Create: the only user allowed to already hold this
                // e-mail or username is the one being edited.
                userExists = _userRepository.GetByEmail(user.Email);

                if (userExists != null && userExists.Id != user.Id)
                {
                    throw new ValidationException(Resources.Languages.StringsWords.EmailRegistered, "user.email");
                }

                userExists = _userRepository.GetByUsername(user.Username);

                if (userExists != null && userExists.Id != user.Id)
                {
                    throw new ValidationException(Resources.Languages.StringsWords.UserRegistered, "user.username");
                }

                user.AttemptAccessQuantity = storedUser.AttemptAccessQuantity;
                user.IsBlockedByPassword = storedUser.IsBlockedByPassword;
                user.Status = user.Status;

                _userRepository.Update(user);
            }
            catch (DuplicateKeyRepositoryException dke)
            {
                if (dke.Message.Contains("UK_UserPasswordHistory"))
                {
                    throw new ValidationException(Resources.Languages.StringsWords.PassNotMustRepeated, "user.password");
                }

                throw dke;
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public void UpdateStatus(int id, StatusUserEnum status)
        {
            try
            {
                _userRepository.UpdateStatus(id, status);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Sets or clears the password lock. An unknown id is ignored without error.
        /// </summary>
        public void BlockedUser(int id, bool isBlockedUser)
        {
            try
            {
                var user = _userRepository.GetById(id);
                if (user != null)
                {
                    user.IsBlockedByPassword = isBlockedUser;
                    _userRepository.Update(user);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Adds one failed attempt by username without checking the lock threshold; only
        /// Authenticate locks at three. An unknown username is ignored.
        /// </summary>
        public void UpdateAttemptAccessQuantity(string username)
        {
            try
            {
                var user = _userRepository.GetByUsername(username);
                if (user != null)
                {
                    user.AttemptAccessQuantity += 1;
                    _userRepository.Update(user);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// The old password is checked against the Password of the given userLogged object, not
        /// against a freshly loaded record. The new password must pass ValidatePassword. The
        /// returned value is the new password's hash, so the caller can update its own copy of the
        /// user.
        /// </summary>
        public string UpdatePassword(User userLogged, string oldPassword, string newPassword)
        {
            oldPassword = HashUtil.SHA256(oldPassword);
            if (userLogged.Password != oldPassword)
            {
                throw new ValidationException(Resources.Languages.StringsWords.IncorrectPassword, "currentPassword");
            }

            ValidatePassword(newPassword);
            newPassword = HashUtil.SHA256(newPassword);

            try
            {
                // Confirms the account still exists before the change. The repository gets both
                // hashes, the old and the new.
                var user = _userRepository.GetByUsername(userLogged.Username);
                if (user == null)
                {
                    throw new UserDeletedException(Resources.Languages.StringsWords.UserWasDeleted);
                }

                _userRepository.UpdatePassword(userLogged.Id, oldPassword, newPassword);
            }
            catch (DuplicateKeyRepositoryException dke)
            {
                if (dke.Message.Contains("UK_UserPasswordHistory"))
                {
                    throw new ValidationException(Resources.Languages.StringsWords.PassNotMustRepeated, "user.password");
                }

                throw dke;
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            return newPassword;
        }

        /// <summary>
        /// Reset requested from a specific application. An unknown e-mail, an IT user asking from
        /// Formulationn, or a non-IT user asking from IT all give the same NotFoundUser error.
        /// Passing the user's own stored password to Authenticate always matches, so that call only
        /// applies the status, lock and licence checks and never adds a failed attempt.
        /// </summary>
        public void ResetPassword(string email, ApplicationEnum application)
        {
            try
            {
                User user = _userRepository.GetByEmail(email);

                if (user == null || (user.Profile == ProfileEnum.IT && application == ApplicationEnum.Formulationn)
                    || (user.Profile != ProfileEnum.IT && application == ApplicationEnum.IT))
                {
                    throw new ValidationException(Resources.Languages.StringsWords.NotFoundUser);
                }

                Authenticate(user, user.Password);

                // Membership.GeneratePassword(8, 1) returns an 8-character random string with at
                // least one non-alphanumeric character. Only its hash is saved, and the plain text
                // goes by e-mail.
                var password = GeneratePassword();

                _userRepository.UpdatePassword(user.Id, HashUtil.SHA256(password));

                var appToSearch = ApplicationEnum.Formulationn;

                if (user.Profile == ProfileEnum.IT)
                    appToSearch = ApplicationEnum.IT;

                var lastApplicationUpdate = _applicationUpdateRepository.GetLastVersion(appToSearch);

                SendPasswordEmail(user, password, lastApplicationUpdate.URL);
            }
            catch (DuplicateKeyRepositoryException dke)
            {
                if (dke.Message.Contains("UK_UserPasswordHistory"))
                {
                    throw new ValidationException(Resources.Languages.StringsWords.PassNotMustRepeated, "user.password");
                }

                throw dke;
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Reset without an application. It requires only an existing, active user; the lock flag
        /// and licence state are not checked, unlike the overload above.
        /// </summary>
        public void ResetPassword(string email)
        {
            try
            {
                User user = _userRepository.GetByEmail(email);

                if (user == null)
                {
                    throw new UserDeletedException(Resources.Languages.StringsWords.UserWasDeleted);
                }

                if (user.Status != StatusUserEnum.Active)
                {
                    throw new ValidationException(Resources.Languages.StringsWords.NotActiveUser);
                }

                var password = GeneratePassword();

                _userRepository.UpdatePassword(user.Id, HashUtil.SHA256(password));

                var appToSearch = ApplicationEnum.Formulationn;

                if (user.Profile == ProfileEnum.IT)
                    appToSearch = ApplicationEnum.IT;

                var lastApplicationUpdate = _applicationUpdateRepository.GetLastVersion(appToSearch);

                SendPasswordEmail(user, password, lastApplicationUpdate.URL);
            }
            catch(DuplicateKeyRepositoryException dke)
            {
                if (dke.Message.Contains("UK_UserPasswordHistory"))
                {
                    throw new ValidationException(Resources.Languages.StringsWords.PassNotMustRepeated, "user.password");
                }

                throw dke;
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Shared by all login overloads. The username is checked first, so a request missing both
        /// fields reports the username.
        /// </summary>
        private void ValidateLogin(string username, string password)
        {
            if (String.IsNullOrWhiteSpace(username))
            {
                throw new ValidationException(Resources.Languages.StringsWords.RequiredUserField, "user.username");
            }

            if (String.IsNullOrWhiteSpace(password))
            {
                throw new ValidationException(Resources.Languages.StringsWords.RequiredPasswordField, "user.password");
            }
        }

        private String GeneratePassword()
        {
            return Membership.GeneratePassword(8, 1);
        }

        /// <summary>
        /// Rules are checked in order and the first failure throws, so the user sees one error at a
        /// time. Example: "Ab#19475" passes length, reserved words, digit runs and each character
        /// class, but has only two letters, so it fails the three-letter rule.
        /// </summary>
        private void ValidatePassword(string password)
        {
            if (String.IsNullOrWhiteSpace(password))
            {
                throw new ValidationException(Resources.Languages.StringsWords.RequiredPasswordField, "user.password");
            }
            //A senha deve possuir no máximo 16 e no mínimo 8 caracteres;
            if (password.Length < 8 || password.Length > 16)
            {
                throw new ValidationException(Resources.Languages.StringsWords.ValidPassword);
            }
            //A senha não pode possuir as seguintes palavras reservadas: "Syradex", Boi, vaca, evvelor, touro, capão, capao, tucura, beef, dairy, leite, bezerro, cavalo.
            var lowerPass = password.ToLower();
            foreach (string reservedWord in _easyWords)
            {
                if (lowerPass.Contains(reservedWord))
                {
                    throw new ValidationException(string.Format(Resources.Languages.StringsWords.NotReservedWordsPass, reservedWord), "user.password");
                }
            }
            //A senha não pode conter sequência de números. Ex: 1234, 0123. Foi identificado no sistema que 123 é considerado sequência de números;
            for (int i = 0; i < 10; i++)
            {
                var sequence = new System.Text.StringBuilder();
                for (int j = i; j < i + 3; j++)
                {
                    sequence.Append(j.ToString());
                }

                if (password.Contains(sequence.ToString()))
                {
                    throw new ValidationException(Resources.Languages.StringsWords.NotSequencieNumberPass, "user.password");
                }
            }
            //A senha deve possuir letras maiúsculas, letras minúsculas, ao menos um caractere especial (!@#$%&*_-+=/\|) e um número; 
            var symbols = 0;
            var lower = 0;
            var upper = 0;
            var numbers = 0;
            // Each character counts toward at most one class. Characters outside _symbols, ASCII
            // digits and ASCII letters, such as accented letters, spaces or '.', count toward
            // none.
            foreach (var c in password.ToCharArray())
            {
                if (_symbols.Contains(c))
                {
                    symbols += 1;
                }
                else if (c >= '0' && c <= '9')
                {
                    numbers += 1;
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    upper += 1;
                }
                else if (c >= 'a' && c <= 'z')
                {
                    lower += 1;
                }
            }

            if (numbers < 1)
            {
                throw new ValidationException(Resources.Languages.StringsWords.MustNumberPass, "user.password");
            }

            if (lower < 1)
            {
                throw new ValidationException(Resources.Languages.StringsWords.MustLowerCasePass, "user.password");
            }

            if (upper < 1)
            {
                throw new ValidationException(Resources.Languages.StringsWords.MustUpperCasePass, "user.password");
            }

            if (symbols < 1)
            {
                throw new ValidationException(Resources.Languages.StringsWords.MustCharaterSpecialPass, "user.password");
            }

            // Upper- and lowercase letters are counted together, so one uppercase and two
            // lowercase letters are enough.
            if (upper + lower < 3)
            {
                throw new ValidationException(Resources.Languages.StringsWords.MustThreeLeters, "user.password");
            }
        }

        /// <summary>
        /// Besides validating, this changes the object it is given: it clears IsDeleted and trims
        /// the text fields before their length checks. Example: a username "  bob  " is stored as
        /// "bob" and measured as 3. Limits are 20 for the username, 30 for first and last name, 50
        /// for e-mail, 16 for phone and 100 for company. A user with ProfileEnum.NONE is rejected.
        /// </summary>
        private void ValidateSave(User user)
        {
            if (user == null)
            {
                throw new ValidationException(Resources.Languages.StringsWords.RequiredUserField, "user.username");
            }

            user.IsDeleted = false;

            if (String.IsNullOrWhiteSpace(user.Username))
            {
                throw new ValidationException(Resources.Languages.StringsWords.RequiredUserField, "user.username");
            }
            user.Username = user.Username.Trim();
            if (user.Username.Length > 20)
            {
                throw new ValidationException(Resources.Languages.StringsWords.MustMaxCharaterUser, "user.username");
            }
            
            if (String.IsNullOrWhiteSpace(user.FirstName))
            {
                throw new ValidationException(Resources.Languages.StringsWords.RequiredNameField, "user.firstName");
            }
            user.FirstName = user.FirstName.Trim();
            if (user.FirstName.Length > 30)
            {
                throw new ValidationException(Resources.Languages.StringsWords.MustMaxCharaterName, "user.firstName");
            }
            
            if (String.IsNullOrWhiteSpace(user.LastName))
            {
                throw new ValidationException(Resources.Languages.StringsWords.RequiredLastNameField, "user.lastName");
            }
            user.LastName = user.LastName.Trim();
            if (user.LastName.Length > 30)
            {
                throw new ValidationException("O campo sobrenome deve conter menos do que 30 caracteres.", "user.lastName");
            }
            
            if (String.IsNullOrWhiteSpace(user.Email))
            {
                throw new ValidationException("Preencha o campo e-mail.", "user.email");
            }
            user.Email = user.Email.Trim();
            if (user.Email.Length > 50)
            {
                throw new ValidationException("O campo e-mail deve conter menos do que 50 caracteres.", "user.email");
            }
            // The format check runs on the trimmed address, after the length check.
            if (!ValidationUtil.ValidEmail(user.Email))
            {
                throw new ValidationException("E-mail inválido.", "user.Email");
            }
            if (String.IsNullOrWhiteSpace(user.PhoneNumber))
            {
                throw new ValidationException("Preencha o campo telefone.", "user.phoneNumber");
            }
            user.PhoneNumber = user.PhoneNumber.Trim();
            if (user.PhoneNumber.Length > 16)
            {
                throw new ValidationException("O campo telefone deve conter menos do que 16 caracteres.", "user.phoneNumber");
            }
            
            if (String.IsNullOrWhiteSpace(user.Enterprise))
            {
                throw new ValidationException("Preencha o campo empresa.", "user.enterprise");
            }
            user.Enterprise = user.Enterprise.Trim();
            if (user.Enterprise.Length > 100)
            {
                throw new ValidationException("O campo empresa deve conter menos do que 100 caracteres.", "user.enterprise");
            }

            if (user.Profile == ProfileEnum.NONE)
            {
                throw new ValidationException("Preencha o campo perfil.", "user.profile");
            }
        }

        /// <summary>
        /// Format argument indexes: 0 is the full name, 1 to 4, 6, 8 and 9 are line breaks, 5 is
        /// the username, 7 is the plain-text password and 10 is the download URL. The resource
        /// template must use these positions. Any failure in sending becomes an EmailException
        /// carrying the user Id, and the original exception is not attached.
        /// </summary>
        private void SendEmail(User user, String password, String url)
        {
            String message = string.Format(Resources.Languages.StringsWords.WelcomNutrismart, user.FullName, Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine,  user.Username, Environment.NewLine, password, Environment.NewLine, Environment.NewLine, url);

            String subject = Resources.Languages.StringsWords.NewUserNutrisMart;

            try
            {
                EmailUtil.Send(user.Email, subject, message);
            }
            catch (Exception)
            {
                throw new EmailException(Resources.Languages.StringsWords.NotPossibleSendEmail, user.Id);
            }
        }

        /// <summary>
        /// Uses the same argument layout as SendEmail, but with the password-reset template and
        /// subject.
        /// </summary>
        private void SendPasswordEmail(User user, String password, String url)
        {
            String message = string.Format(Resources.Languages.StringsWords.PasswordReseted, user.FullName, Environment.NewLine, Environment.NewLine, Environment.NewLine, Environment.NewLine, user.Username, Environment.NewLine, password, Environment.NewLine, Environment.NewLine, url);
            
            String subject = Resources.Languages.StringsWords.NutrisMartPasswordReset;

            try
            {
                EmailUtil.Send(user.Email, subject, message);
            }
            catch (Exception)
            {
                throw new EmailException(Resources.Languages.StringsWords.NotPossibleSendEmail, user.Id);
            }
        }

        /// <summary>
        /// Runs the full ValidateSave, so an incomplete user is rejected and the object's text
        /// fields are trimmed, even though only the Id and culture id reach the repository.
        /// </summary>
        public void UpdateLanguage(User user, int cultureId)
        {
            ValidateSave(user);

            try
            {
                _userRepository.UpdateLanguage(user.Id, cultureId);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Returns whatever the repository returns. The initial empty string only remains if no
        /// repository value replaces it.
        /// </summary>
        public string GetLastCultureName()
        {
            string cultureName = string.Empty;            
            
            try
            {
                cultureName = _userRepository.GetLastCultureName();
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            return cultureName;
        }
    }
}
