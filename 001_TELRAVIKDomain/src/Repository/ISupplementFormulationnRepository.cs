/*
 * Declares persistence for SupplementFormulationn in the same shape as the ration repository. Some
 * members take no connection; the Cmd members and Delete(sf, conn) run on a caller-supplied
 * SQLiteConnection.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Data.SQLite;

    public interface ISupplementFormulationnRepository
    {
        void Create(SupplementFormulationn supplementFormulationn);

        void Update(SupplementFormulationn supplementFormulationn);

        void Delete(SupplementFormulationn supplementFormulationn);

        SupplementFormulationn GetById(int id);

        void UpdateCmd(SupplementFormulationn supplementFormulationn, SQLiteConnection conn);

        void DeleteCmd(int id, SQLiteConnection conn);

        /// <summary>
        /// Listing works by search text here, or by farm id through GetByFarm.
        /// </summary>
        ICollection<SupplementFormulationn> List(string search);

        void CreateCmd(SupplementFormulationn supplementFormulationn, SQLiteConnection conn);

        ICollection<SupplementFormulationn> GetByFarm(int id);

        /// <summary>
        /// Only this connection-free Formulate takes the clearMixer flag.
        /// </summary>
        void Formulate(SupplementFormulationn supplementFormulationn, bool clearMixer);

        void FormulateCmd(SupplementFormulationn supplementFormulationn, SQLiteConnection conn);

        void Delete(SupplementFormulationn sf, SQLiteConnection conn);
    }
}
