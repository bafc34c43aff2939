/*
 * Reads the food catalogue and groups it into categories for display, optionally narrowed by a
 * search text. Both List overloads follow the same path. Each opens its own connection and runs
 * one query, then folds every row into a dictionary keyed by category type so that rows of one
 * category share one FoodCategory. It filters each food by the search text in memory, then sorts
 * the foods inside each category and sorts the categories by their enum description. The first
 * overload lists the default foods visible to a user. The second also limits categories to those
 * mapped to a formulation type and adds the category-type-9 foods stored for one formulation.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Convert;
using TELRAVIK.Infrastructure.Enum;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class FoodCategoryRepository : SQLiteBaseRepository, IFoodCategoryRepository
    {
        public ICollection<FoodCategory> List(string search, User user)
        {
            // The search text is normalised once before reading. Each food name gets the same
            // RemoveDiacritics and ToLower treatment before the Contains check, so both sides are
            // compared in one form.
            search = ConvertUtil.RemoveDiacritics(search).ToLower();
            IDictionary<FoodCategoryTypeEnum, FoodCategory> foodCategoryDic = new Dictionary<FoodCategoryTypeEnum, FoodCategory>();
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // A default food with no FoodUserDefault row joins to a null user and is
                        // shown to every user. A food linked to this user appears only while that
                        // user's IsDeleted is 0. A food whose only links are to other users is
                        // dropped, because its joined user id is neither null nor equal to
                        // @userId.
                        string Sql = @"SELECT 
                                            f.Id AS FoodId
                                            ,f.Name AS FoodName
                                            ,f.Number AS FoodNumber
                                            ,f.FoodCategoryTypeId
                                        FROM 
                                            FoodDefault f
                                            LEFT JOIN FoodUserDefault fud
                                                ON fud.FoodDefaultId = f.Id
                                            LEFT JOIN User u
                                                ON u.Id = fud.UserId
                                        WHERE
                                            ((u.Id = @userId
                                            AND u.IsDeleted = 0)
                                            OR u.Id IS NULL)
                                        ORDER BY 
                                            f.FoodCategoryTypeId";

                        cmd.CommandText = Sql;
                        cmd.Parameters.AddWithValue("userId", user.Id);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                FoodCategory foodCategory = null;

                                // A null FoodCategoryTypeId is read as 0, so such foods are
                                // grouped under enum value 0.
                                var foodCategoryTypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == System.DBNull.Value ? 0 : System.Convert.ToInt32(reader["FoodCategoryTypeId"]));
                                // The dictionary groups rows by type whatever order they arrive
                                // in. The grouping does not depend on the SQL ORDER BY.
                                if (!foodCategoryDic.TryGetValue(foodCategoryTypeEnum, out foodCategory))
                                {
                                    // The category is created before the id check and the search
                                    // filter. A category therefore appears in the result even when
                                    // none of its foods match the search, with an empty Food list.
                                    foodCategory = new FoodCategory();
                                    foodCategory.FoodCategoryTypeEnum = foodCategoryTypeEnum;
                                    foodCategory.Food = new List<Food>();
                                    foodCategoryDic.Add(foodCategoryTypeEnum, foodCategory);
                                }

                                // A row with a null FoodId becomes 0 and adds no food, though it
                                // may already have created its category above.
                                var id = (reader["FoodId"] == System.DBNull.Value ? 0 : System.Convert.ToInt32(reader["FoodId"]));
                                if (id != 0)
                                {
                                    Food food = new Food();

                                    food.Id = id;
                                    food.Name = (reader["FoodName"] == System.DBNull.Value ? null : reader["FoodName"].ToString());
                                    food.Number = (reader["FoodNumber"] == System.DBNull.Value ? null : reader["FoodNumber"].ToString());

                                    // An empty or whitespace search keeps every food. Otherwise
                                    // the normalised name must contain the normalised search as a
                                    // substring.
                                    if (string.IsNullOrWhiteSpace(search) || ConvertUtil.RemoveDiacritics(food.Name).ToLower().Contains(search))
                                    {
                                        foodCategory.Food.Add(food);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    throw new RepositoryException(e.Message, e);
                }
                finally
                {
                    // CloseResources runs in finally whether reading succeeds or throws, and the
                    // using block then disposes the connection as well.
                    CloseResources(conn);
                }
            }

            // Foods are sorted by Name in memory, because the query orders rows only by category.
            foreach (var food in foodCategoryDic.Values)
            {
                food.Food = food.Food.OrderBy(f => f.Name).ToList();
            }

            // Categories are ordered by the text GetDescription returns for each enum value, not
            // by the numeric type id.
            return foodCategoryDic.Values.OrderBy(x => x.FoodCategoryTypeEnum.GetDescription()).ToList();
        }

        public ICollection<FoodCategory> List(string search, FormulationnEnum formulationnEnum, User user, int formulationnId)
        {
            search = ConvertUtil.RemoveDiacritics(search).ToLower();
            IDictionary<FoodCategoryTypeEnum, FoodCategory> foodCategoryDic = new Dictionary<FoodCategoryTypeEnum, FoodCategory>();
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // The first branch lists default foods whose category is mapped to the
                        // given formulation type in FormulationnFoodCategory, with the same user
                        // visibility rule as the other overload, and copies Name into ViewerName.
                        // The second branch adds the Food rows of category type 9 that belong to
                        // formulationnId, each with its own ViewerName. UNION drops rows that are
                        // identical in all five columns.
                        string Sql = @"SELECT 
	                                            f.FoodCategoryTypeId
	                                            ,f.Id AS FoodId
	                                            ,f.Name AS FoodName
                                                ,f.Name AS ViewerName
	                                            ,f.Number AS FoodNumber
                                            FROM FoodDefault f
	                                            INNER JOIN FormulationnFoodCategory ffc
		                                            ON ffc.FoodCategoryTypeId = f.FoodCategoryTypeId
		                                            AND ffc.FormulationnEnum = @formulationnEnum
	                                            LEFT JOIN FoodUserDefault fud
		                                            ON fud.FoodDefaultId = f.Id
	                                            LEFT JOIN User u
		                                            ON u.Id = fud.UserId
                                            WHERE
	                                            ((u.Id = @userId
	                                            AND u.IsDeleted = 0)
	                                            OR u.Id IS NULL)	
	
                                            UNION

                                            SELECT 
	                                            f.FoodCategoryTypeId
	                                            ,f.Id AS FoodId
	                                            ,f.Name AS FoodName
                                                ,f.ViewerName AS ViewerName
	                                            ,f.Number AS FoodNumber
                                            FROM 
	                                            Food f
                                            WHERE
	                                            f.FoodCategoryTypeId = 9
	                                            AND f.FormulationnId = @formulationnId
                                            ORDER BY 
	                                            f.FoodCategoryTypeId";

                        cmd.CommandText = Sql;
                        // The formulation type is bound as the enum value itself.
                        cmd.Parameters.AddWithValue("formulationnEnum", formulationnEnum);
                        cmd.Parameters.AddWithValue("formulationnId", formulationnId);
                        cmd.Parameters.AddWithValue("userId", user.Id);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                FoodCategory foodCategory = null;

                                var foodCategoryTypeEnum = (FoodCategoryTypeEnum)(reader["FoodCategoryTypeId"] == System.DBNull.Value ? 0 : System.Convert.ToInt32(reader["FoodCategoryTypeId"]));
                                if (!foodCategoryDic.TryGetValue(foodCategoryTypeEnum, out foodCategory))
                                {
                                    foodCategory = new FoodCategory();
                                    foodCategory.FoodCategoryTypeEnum = foodCategoryTypeEnum;
                                    foodCategory.Food = new List<Food>();
                                    foodCategoryDic.Add(foodCategoryTypeEnum, foodCategory);
                                }

                                var id = (reader["FoodId"] == System.DBNull.Value ? 0 : System.Convert.ToInt32(reader["FoodId"]));
                                if (id != 0)
                                {
                                    Food food = new Food();

                                    food.Id = id;
                                    food.Name = (reader["FoodName"] == System.DBNull.Value ? null : reader["FoodName"].ToString());
                                    food.ViewerName = (reader["ViewerName"] == System.DBNull.Value ? null : reader["ViewerName"].ToString());
                                    food.Number = (reader["FoodNumber"] == System.DBNull.Value ? null : reader["FoodNumber"].ToString());
                                    // Each food gets a new FoodCategory that carries only the type
                                    // enum. It is not the shared category object that collects the
                                    // list.
                                    food.FoodCategory = new FoodCategory();
                                    food.FoodCategory.FoodCategoryTypeEnum = foodCategory.FoodCategoryTypeEnum;

                                    // Here both the search and the later sort use ViewerName
                                    // instead of Name. Formulation foods are therefore found and
                                    // ordered by their viewer name, while default foods use their
                                    // Name, copied by the query.
                                    if (string.IsNullOrWhiteSpace(search) || ConvertUtil.RemoveDiacritics(food.ViewerName).ToLower().Contains(search))
                                    {
                                        foodCategory.Food.Add(food);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    throw new RepositoryException(e.Message, e);
                }
                finally
                {
                    CloseResources(conn);
                }
            }

            foreach (var food in foodCategoryDic.Values)
            {
                // Sorting by ViewerName matches the field the search filter used above.
                food.Food = food.Food.OrderBy(f => f.ViewerName).ToList();
            }

            return foodCategoryDic.Values.OrderBy(x => x.FoodCategoryTypeEnum.GetDescription()).ToList();
        }
    }
}
