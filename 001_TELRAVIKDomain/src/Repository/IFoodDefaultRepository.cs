/*
 * Library food persistence: commands on a caller's SQLite connection, standalone create and
 * delete, bulk CreateAll from an int-keyed dictionary with a FoodUpdate, and lookups by id,
 * category, user, formulation and uniqueness.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface IFoodDefaultRepository
    {
        void CreateCmd(Food food, SQLiteConnection conn);
        void DeleteAllCmd(SQLiteConnection conn);
        void Delete(Food food);
        ICollection<Food> List(string search);

        /// <summary>
        /// Keyed by string, while List() below returns all foods keyed by int.
        /// </summary>
        IDictionary<string, Food> GetAllLevel();

        void CreateAll(IDictionary<int, Food> dicFoodDefault, FoodUpdate foodUpdate);
        ICollection<Food> GetById(int[] id);
        Food GetById(int id);
        ICollection<Food> GetAllByFoodCategory(FoodCategoryTypeEnum foodCategoryTypeEnum);
        void Create(Food food);
        Food GetByFormulationnId(int id);
        IDictionary<int, Food> List();
        void Create(Food food, SQLiteConnection conn);
        ICollection<Food> GetAllByFoodCategoryAndUserId(FoodCategoryTypeEnum foodCategoryTypeEnum, int userId);
        Food GetByUnique(Food food);
        Food GetByNameUnique(Food f);
    }
}
