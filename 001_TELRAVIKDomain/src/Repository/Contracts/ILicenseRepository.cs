using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Repository.Contracts
{
    /// <summary>
    /// License storage contract. A user's current license is the one with the latest CreatedDate.
    /// </summary>
    public interface ILicenseRepository : IBaseRepository
    {
        #region New License Methods
        /// <summary>
        /// Creates a new License
        /// </summary>
        /// <param name="license">Licencia a reigstrar.</param>
        void Create(License license);

        /// <summary>
        /// Actualiza la Licencia
        /// </summary>
        /// <param name="license">Licencia a actualizar.</param>
        void Update(License license);

        /// <summary>
        /// Updates License Status.
        /// </summary>
        /// <remarks>Updates using the last created license using the User info</remarks>
        void UpdateStatusByUserId(int userId, LicenseStatusTypeEnum licenseStatusTypeEnum);

        /// <summary>
        /// Busca la Licencia por el Identificador.
        /// </summary>
        /// <param name="id">Identificador de la licencia.</param>
        /// <returns>Licencia.</returns>
        License GetById(int id);

        /// <summary>
        /// Search the User license
        /// </summary>
        /// <param name="id">User</param>
        /// <returns>the license.</returns>
        License GetCurrentLicenseByUserId(int id);

        /// <summary>
        /// Updates ALL the active Licenses
        /// </summary>
        /// <param name="license">license.</param>
        void UpdateAllActiveLicenses(License license);

        /// <summary>
        /// Get all the licenses that are allowed to work.
        /// </summary>
        /// <returns>licenses.</returns>
        ICollection<License> GetAllActivatedLicense();

        /// <summary>
        /// Stores the license's LifeTime value on the row with the license's Id; other columns are
        /// left unchanged.
        /// </summary>
        void UpdateLifeTime(License license);

        /// <summary>
        /// Stores the license's LifeTimeClock value on the row with the license's Id; other columns
        /// are left unchanged.
        /// </summary>
        void UpdateLifeTimeClock(License license);

        /// <summary>
        /// Sets only the status column of the row with the license's Id, leaving login and blocking
        /// details untouched.
        /// </summary>
        void UpdateStatus(License license);
        #endregion
    }
}
