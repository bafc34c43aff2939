/*
 * Declares SQLite create, update and delete commands for Formulationn, plus lookups that return
 * results grouped in two levels.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Data.SQLite;

    public interface IFormulationnRepository
    {
        void UpdateCmd(Formulationn formulationn, SQLiteConnection conn);

        void DeleteCmd(int id, SQLiteConnection conn);

        void CreateCmd(Formulationn formulationn, SQLiteConnection conn);

        /// <summary>
        /// Each lookup returns a dictionary keyed by FormulationnEnum. Its values are dictionaries
        /// of Formulationn keyed by string, and GetById takes an array of ids.
        /// </summary>
        IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> GetById(int[] id);

        IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> GetAllLevelByCutomerId(int id);

        IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> GetAllLevelByFarmId(int id);
    }
}
