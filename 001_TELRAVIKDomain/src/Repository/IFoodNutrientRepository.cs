/*
 * Food nutrient commands on a caller's SQLite connection, plus a batch Update over a collection
 * that takes no connection.
 */
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface IFoodNutrientRepository
    {
        void CreateCmd(FoodNutrient foodNutrient, SQLiteConnection conn);
        void DeleteAllCmd(SQLiteConnection conn);

        void DeleteByFormulationnIdCmd(int formulationnId, SQLiteConnection conn);

        void DeleteCmd(int id, SQLiteConnection conn);
        void Update(ICollection<FoodNutrient> foodNutrient);
        void UpdateCmd(FoodNutrient fn, SQLiteConnection conn);
    }
}
