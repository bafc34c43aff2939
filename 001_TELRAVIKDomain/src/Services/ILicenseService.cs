/*
 * Declares license control: creation, status changes and blocking. It also covers decreasing local
 * lifetime values and tracking session end on the local machine, keyed by a CryptographyKeyDTO
 * from RegistryLocalMachineCryptographyKey.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System;

    public interface ILicenseService
    {
        void Create(License license);
        void UpdateStatusByUserId(int id, LicenseStatusTypeEnum licenseStatusTypeEnum);
        void BlockLicense(int id, int userId);
        void BlockAllLicenses(LicenseStatusTypeEnum licenseStatusTypeEnum);

        CryptographyKeyDTO RegistryLocalMachineCryptographyKey();
        void DecreaseLocalLifeTime(CryptographyKeyDTO cryptKey);
        /// <summary>
        /// This overload subtracts a given TimeSpan, while DecreaseLocalLifeTimeClockStartMachine
        /// takes no amount.
        /// </summary>
        void DecreaseLocalLifeTimeClock(CryptographyKeyDTO cryptKey, TimeSpan timeSubtract);
        void DecreaseLocalLifeTimeClockStartMachine(CryptographyKeyDTO cryptKey);

        void SetRegistrySessionEndedLocalMachine(CryptographyKeyDTO cryptKey);
        DateTime GetRegistrySessionEndedLocalMachine();

        License DecryptLifeTimeClock(int userId);
    }
}
