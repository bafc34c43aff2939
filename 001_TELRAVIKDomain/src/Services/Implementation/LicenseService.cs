using Microsoft.Win32;
using Resources.Languages;
using System;
using System.Globalization;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Infrastructure.Hash;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// The licence record of each user and its offline-use clock. LifeTime (the offline allowance)
    /// and LifeTimeClock (the offline time left) are stored encrypted, as TimeSpan texts, with the
    /// key installed for the machine in the registry (HKLM); the clock is counted down while the
    /// program and the machine run, and from the recorded end of the last session when the
    /// machine starts. Anything that cannot be read back fails closed, with LicenseException.
    /// </summary>
    public class LicenseService : ServiceBase, ILicenseService
    {
        private const string RegistryPath = @"SOFTWARE\TELRAVIK\Formulation";
        private const string RegistryKey = "Key";
        private const string RegistryIV = "IV";
        private const string RegistrySalt = "Salt";
        private const string RegistrySessionEnded = "SessionEnded";

        private readonly ILicenseRepository _licenseRepository;
        private readonly ICryptographyKeyRepository _cryptographyKeyRepository;

        public LicenseService(ILicenseRepository licenseRepository, ICryptographyKeyRepository cryptographyKeyRepository)
        {
            _licenseRepository = licenseRepository;
            _cryptographyKeyRepository = cryptographyKeyRepository;
        }

        /// <summary>
        /// Stores a new licence for its user, replacing the user's earlier ones. Its status follows
        /// its dates, so a licence that has ended is stored as expired.
        /// </summary>
        public void Create(License license)
        {
            if (license == null || license.User == null || license.User.Id <= 0)
            {
                throw new ValidationException(StringsWords.MustUserFilled);
            }

            if (license.CreatedDate == DateTime.MinValue)
            {
                license.CreatedDate = DateTime.UtcNow;
            }

            license.UpdateStatus();

            try
            {
                _licenseRepository.Create(license);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public void UpdateStatusByUserId(int id, LicenseStatusTypeEnum licenseStatusTypeEnum)
        {
            try
            {
                _licenseRepository.UpdateStatusByUserId(id, licenseStatusTypeEnum);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Blocks one licence, which must belong to the given user.
        /// </summary>
        public void BlockLicense(int id, int userId)
        {
            try
            {
                License license = _licenseRepository.GetById(id);
                if (license == null || license.User == null || license.User.Id != userId)
                {
                    throw new LicenseException(StringsWords.DontFindLicense, userId);
                }

                license.LicenseStatusTypeEnum = LicenseStatusTypeEnum.Blocked;
                license.BlockedDate = DateTime.UtcNow;
                _licenseRepository.Update(license);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Puts every active licence of this machine in the given blocked status.
        /// </summary>
        public void BlockAllLicenses(LicenseStatusTypeEnum licenseStatusTypeEnum)
        {
            try
            {
                _licenseRepository.UpdateAllActiveLicenses(new License()
                {
                    LicenseStatusTypeEnum = licenseStatusTypeEnum,
                    BlockedDate = DateTime.UtcNow
                });
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// The key installed for the machine. A copy is kept in the database, where the program
        /// reads it to show the clock. A machine without the key has no licence.
        /// </summary>
        public CryptographyKeyDTO RegistryLocalMachineCryptographyKey()
        {
            CryptographyKeyDTO cryptKey = null;
            using (RegistryKey registry = Registry.LocalMachine.OpenSubKey(RegistryPath))
            {
                if (registry != null)
                {
                    cryptKey = new CryptographyKeyDTO()
                    {
                        Key = registry.GetValue(RegistryKey) as string,
                        IV = registry.GetValue(RegistryIV) as string,
                        Salt = registry.GetValue(RegistrySalt) as string
                    };
                }
            }

            if (cryptKey == null || string.IsNullOrEmpty(cryptKey.Key) || string.IsNullOrEmpty(cryptKey.IV) || string.IsNullOrEmpty(cryptKey.Salt))
            {
                throw new LicenseException(StringsWords.DontFindLicense, 0);
            }

            try
            {
                CryptographyKeyDTO stored = _cryptographyKeyRepository.Get();
                if (stored == null || stored.Key != cryptKey.Key || stored.IV != cryptKey.IV || stored.Salt != cryptKey.Salt)
                {
                    _cryptographyKeyRepository.Delete();
                    _cryptographyKeyRepository.Create(cryptKey);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            return cryptKey;
        }

        /// <summary>
        /// One day of the offline allowance is used up; called once a day for every active
        /// licence.
        /// </summary>
        public void DecreaseLocalLifeTime(CryptographyKeyDTO cryptKey)
        {
            try
            {
                foreach (License license in _licenseRepository.GetAllActivatedLicense())
                {
                    TimeSpan lifeTime;
                    if (TryDecrypt(cryptKey, license, license.LifeTime, out lifeTime))
                    {
                        license.LifeTime = Encrypt(cryptKey, Subtract(lifeTime, TimeSpan.FromDays(1)));
                        _licenseRepository.UpdateLifeTime(license);
                    }
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Counts timeSubtract off the offline time left of every active licence; the clock stops
        /// at zero, where the program ends the offline session.
        /// </summary>
        public void DecreaseLocalLifeTimeClock(CryptographyKeyDTO cryptKey, TimeSpan timeSubtract)
        {
            try
            {
                foreach (License license in _licenseRepository.GetAllActivatedLicense())
                {
                    TimeSpan clock;
                    if (TryDecrypt(cryptKey, license, license.LifeTimeClock, out clock))
                    {
                        license.LifeTimeClock = Encrypt(cryptKey, Subtract(clock, timeSubtract));
                        _licenseRepository.UpdateLifeTimeClock(license);
                    }
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// When the machine starts, the time it was off since the last session ended counts
        /// against the clock too. A session end later than the machine's clock means the clock
        /// was set back: the licences are blocked until the next online login.
        /// </summary>
        public void DecreaseLocalLifeTimeClockStartMachine(CryptographyKeyDTO cryptKey)
        {
            DateTime sessionEnded;
            try
            {
                sessionEnded = GetRegistrySessionEndedLocalMachine();
            }
            catch (LicenseException)
            {
                sessionEnded = DateTime.MaxValue;
            }
            if (sessionEnded == DateTime.MinValue)
            {
                return;
            }

            // A session end that cannot be read counts as set back too.
            TimeSpan elapsed = DateTime.UtcNow - sessionEnded;
            if (elapsed < TimeSpan.Zero)
            {
                BlockAllLicenses(LicenseStatusTypeEnum.Blocked);
                return;
            }

            DecreaseLocalLifeTimeClock(cryptKey, elapsed);
        }

        /// <summary>
        /// Records now (UTC) as the end of the session, encrypted with the machine key.
        /// </summary>
        public void SetRegistrySessionEndedLocalMachine(CryptographyKeyDTO cryptKey)
        {
            string value = CryptographyUtil.Encrypt(cryptKey.Key, cryptKey.Salt, cryptKey.IV, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            using (RegistryKey registry = Registry.LocalMachine.CreateSubKey(RegistryPath))
            {
                registry.SetValue(RegistrySessionEnded, value);
            }
        }

        /// <summary>
        /// The recorded end of the last session (UTC); DateTime.MinValue when none was recorded.
        /// </summary>
        public DateTime GetRegistrySessionEndedLocalMachine()
        {
            string value = null;
            using (RegistryKey registry = Registry.LocalMachine.OpenSubKey(RegistryPath))
            {
                if (registry != null)
                {
                    value = registry.GetValue(RegistrySessionEnded) as string;
                }
            }

            if (string.IsNullOrEmpty(value))
            {
                return DateTime.MinValue;
            }

            CryptographyKeyDTO cryptKey = RegistryLocalMachineCryptographyKey();
            DateTime sessionEnded;
            try
            {
                if (DateTime.TryParse(CryptographyUtil.Decrypt(cryptKey.Key, cryptKey.Salt, cryptKey.IV, value), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out sessionEnded))
                {
                    return sessionEnded;
                }
            }
            catch (Exception e) when (e is FormatException || e is System.Security.Cryptography.CryptographicException)
            {
                throw new LicenseException(StringsWords.LookedLicense, e, 0);
            }
            throw new LicenseException(StringsWords.LookedLicense, 0);
        }

        /// <summary>
        /// The user's current licence with its clock in clear text (LifeTimeClock, and as a
        /// TimeSpan in TSLifeTimeClock). No licence, no key or a clock that does not decrypt
        /// raises LicenseException, which sends the user back to the login.
        /// </summary>
        public License DecryptLifeTimeClock(int userId)
        {
            License license;
            CryptographyKeyDTO cryptKey;
            try
            {
                license = _licenseRepository.GetCurrentLicenseByUserId(userId);
                cryptKey = _cryptographyKeyRepository.Get();
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            if (license == null || cryptKey == null)
            {
                throw new LicenseException(StringsWords.DontFindLicense, userId);
            }

            license.TSLifeTimeClock = Decrypt(cryptKey, license.LifeTimeClock, userId);
            license.LifeTimeClock = license.TSLifeTimeClock.ToString("c", CultureInfo.InvariantCulture);
            return license;
        }

        /// <summary>
        /// A licence whose value does not decrypt has been tampered with: it is blocked and left
        /// out of the count.
        /// </summary>
        private bool TryDecrypt(CryptographyKeyDTO cryptKey, License license, string value, out TimeSpan result)
        {
            try
            {
                result = Decrypt(cryptKey, value, license.User.Id);
                return true;
            }
            catch (LicenseException)
            {
                result = TimeSpan.Zero;
                license.LicenseStatusTypeEnum = LicenseStatusTypeEnum.Blocked;
                _licenseRepository.UpdateStatus(license);
                return false;
            }
        }

        private static TimeSpan Subtract(TimeSpan value, TimeSpan timeSubtract)
        {
            TimeSpan result = value - timeSubtract;
            return result < TimeSpan.Zero ? TimeSpan.Zero : result;
        }

        private static string Encrypt(CryptographyKeyDTO cryptKey, TimeSpan value)
        {
            return CryptographyUtil.Encrypt(cryptKey.Key, cryptKey.Salt, cryptKey.IV, value.ToString("c", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A value that is missing, does not decrypt with the key or is not a TimeSpan is refused.
        /// </summary>
        private static TimeSpan Decrypt(CryptographyKeyDTO cryptKey, string value, int userId)
        {
            TimeSpan result;
            try
            {
                if (!string.IsNullOrEmpty(value)
                    && TimeSpan.TryParse(CryptographyUtil.Decrypt(cryptKey.Key, cryptKey.Salt, cryptKey.IV, value), CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is System.Security.Cryptography.CryptographicException)
            {
                throw new LicenseException(StringsWords.LookedLicense, e, userId);
            }
            throw new LicenseException(StringsWords.LookedLicense, userId);
        }
    }
}
