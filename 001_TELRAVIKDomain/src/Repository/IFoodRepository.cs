/*
 * Declares data access for Food records tied to a Formulationn. Most members end in Cmd and run on
 * a SQLiteConnection from the caller; Update and the GetById lookups take no connection.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Data.SQLite;

    public interface IFoodRepository
    {
        void CreateCmd(Formulationn formulationn, SQLiteConnection conn);

        void CreateCmd(Food food, int formulationnId, SQLiteConnection conn);

        void DeleteCmd(Formulationn formulationn, SQLiteConnection conn);

        void DeleteCmd(Food food, SQLiteConnection conn);

        void Update(Food food);

        void UpdateCmd(Food food, SQLiteConnection conn);

        Food GetById(int id);

        /// <summary>
        /// This overload takes an array of ids and returns a collection instead of a single Food.
        /// </summary>
        ICollection<Food> GetById(int[] id);

        ICollection<Food> GetByFormulationnId(int id);

        void UpdateMixerCmd(Food food, SQLiteConnection conn);

        void RemoveMixerByFormulationnIdCmd(int id, SQLiteConnection conn);
    }
}
