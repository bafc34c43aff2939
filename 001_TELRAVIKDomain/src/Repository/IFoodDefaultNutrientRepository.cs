/*
 * Default food nutrient commands on a caller's SQLite connection: create one, delete all, or
 * delete by food id.
 */
using TELRAVIK.Domain.Models;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface IFoodDefaultNutrientRepository
    {
        void CreateCmd(FoodNutrient foodNutrient, SQLiteConnection conn);
        void DeleteAllCmd(SQLiteConnection conn);

        void DeleteCmdByFoodId(int id, SQLiteConnection conn);
    }
}
