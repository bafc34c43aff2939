/*
 * Farm persistence and lookups by id, search text or customer, with Cmd variants on a caller's
 * SQLite connection.
 */
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface IFarmRepository
    {
        void Create(Farm farm);

        void Update(Farm farm);

        void Delete(Farm farm);

        ICollection<Farm> List(string search);

        Farm GetById(int id);
        /// <summary>
        /// The overloads differ in result: this one returns a searched collection, and the one
        /// without search returns a dictionary keyed by int.
        /// </summary>
        ICollection<Farm> GetByCustomerId(int customerId, string search);
        IDictionary<int, Farm> GetByCustomerId(int customerId);
        void DeleteCmd(int id, SQLiteConnection conn);
        void CreateCmd(Farm farm, SQLiteConnection conn);

        Farm GetDefaultByCustomerId(int id);
    }
}
