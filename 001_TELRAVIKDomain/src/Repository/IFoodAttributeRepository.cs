/*
 * Food attribute commands, each on a caller's SQLite connection. They create and update, and
 * delete all rows, by formulation, by attribute id, by food, or for one FoodAttributeTypeEnum
 * within a formulation.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface IFoodAttributeRepository
    {
        void CreateCmd(FoodAttribute food, SQLiteConnection conn);

        void UpdateCmd(FoodAttribute food, SQLiteConnection conn);
        void DeleteAllCmd(SQLiteConnection conn);

        void DeleteByFormulationnIdCmd(int formulationnId, SQLiteConnection conn);

        void DeleteCmd(int id, SQLiteConnection conn);

        void DeleteAttributeByFormulationnIdCmd(int formulationnId, FoodAttributeTypeEnum foodAttributeType, SQLiteConnection conn);

        void DeleteAttributeByFoodIdCmd(int id, SQLiteConnection conn);
    }
}
