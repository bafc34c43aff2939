/*
 * Declares persistence for RationFormulationn in two forms. Some members take no connection; the
 * Cmd members, Delete(rf, conn) and one UpdateGrossProtein run on a caller-supplied
 * SQLiteConnection. Listing works by search text or by farm id.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Data.SQLite;

    public interface IRationFormulationnRepository
    {
        void Create(RationFormulationn rationFormulationn);

        void Update(RationFormulationn rationFormulationn);

        void Delete(RationFormulationn rationFormulationn);

        ICollection<RationFormulationn> List(string search);

        RationFormulationn GetById(int id);

        void UpdateCmd(RationFormulationn rationFormulationn, SQLiteConnection conn);

        void DeleteCmd(int id, SQLiteConnection conn);

        void CreateCmd(RationFormulationn rationFormulationn, SQLiteConnection conn);

        ICollection<RationFormulationn> GetByFarm(int id);

        /// <summary>
        /// Formulate takes a clearMixer flag that its connection-bound counterpart FormulateCmd
        /// does not.
        /// </summary>
        void Formulate(RationFormulationn rationFormulationn, bool clearMixer);

        void FormulateCmd(RationFormulationn rationFormulationn, SQLiteConnection conn);

        void Delete(RationFormulationn rf, SQLiteConnection conn);

        void UpdateGrossProtein(RationFormulationn rf, SQLiteConnection conn);

        /// <summary>
        /// This overload is keyed by a User instead of a single RationFormulationn and connection.
        /// </summary>
        void UpdateGrossProtein(User user);
    }
}
