/*
 * Declares persistence for License records. It covers creation, targeted updates of status,
 * lifetime and lifetime clock, and reads by id, by user id or of all activated licenses.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;

    public interface ILicenseRepository
    {
        void Create(License license);
        void Update(License license);
        void UpdateStatusByUserId(int userId, LicenseStatusTypeEnum licenseStatusTypeEnum);
        License GetById(int id);
        License GetCurrentLicenseByUserId(int id);
        void UpdateAllActiveLicenses(License license);
        ICollection<License> GetAllActivatedLicense();
        void UpdateLifeTime(License license);
        void UpdateLifeTimeClock(License license);
        void UpdateStatus(License license);
    }
}
