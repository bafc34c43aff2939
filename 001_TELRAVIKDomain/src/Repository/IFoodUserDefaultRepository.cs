/*
 * Declares commands on a caller-supplied SQLiteConnection that create or delete by Food, plus a
 * delete keyed by formulationn id.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;
    using System.Data.SQLite;

    public interface IFoodUserDefaultRepository
    {
        void CreateCmd(Food food, SQLiteConnection conn);

        void DeleteCmdByFormulationnId(int formulationnId, SQLiteConnection conn);

        void DeleteCmd(Food food, SQLiteConnection conn);
    }
}
