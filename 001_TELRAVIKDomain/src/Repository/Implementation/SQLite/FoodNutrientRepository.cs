/*
 * Keeps the quantity of each nutrient in each food in the SQLite FoodNutrient table, keyed by
 * FoodId and NutrientId. The Cmd methods run on a connection the caller has already opened, so
 * several of them can share one transaction. Update opens its own connection and transaction and
 * calls UpdateCmd for each item. UpdateCmd works as an upsert: it changes the quantity and falls
 * back to CreateCmd when no row matched. CreateCmd and DeleteAllCmd wrap DbException in
 * RepositoryException, while the other Cmd methods let database errors reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class FoodNutrientRepository : SQLiteBaseRepository, IFoodNutrientRepository
    {
        #region Commands

        /// <summary>
        /// Insert a foodnutrient into the database
        /// </summary>
        /// <param name="foodNutrient">The foodnutrient to insert</param>
        /// <param name="conn">The connection to the database</param>
        public void CreateCmd(FoodNutrient foodNutrient, SQLiteConnection conn)
        {
            try
            {
                using (SQLiteCommand createCmd = conn.CreateCommand())
                {
                    //  insert a foodnutrient
                    string sqlInsert = @"INSERT INTO FoodNutrient
                                    (FoodId
                                    ,NutrientId
                                    ,Quantity)
                                VALUES
                                    (@foodId
                                    ,@nutrientId
                                    ,@quantity);";

                    createCmd.CommandText = sqlInsert;
                    // The row's key comes from Food.Id and Nutrient.Id, so both Food and Nutrient
                    // must be set before the call.
                    createCmd.Parameters.AddWithValue("foodId", foodNutrient.Food.Id);
                    createCmd.Parameters.AddWithValue("nutrientId", foodNutrient.Nutrient.Id);
                    createCmd.Parameters.AddWithValue("quantity", foodNutrient.Quantity);
                    createCmd.ExecuteNonQuery();
                }
            }
            catch (DbException dbe)
            {
                // Callers see a RepositoryException with the same message, and the provider's
                // exception is kept as the inner exception.
                throw new RepositoryException(dbe.Message, dbe);
            }
        }

        /// <summary>
        /// Delete all foodnutrient from the database
        /// </summary>
        /// <param name="conn">The connection to the database</param>
        public void DeleteAllCmd(SQLiteConnection conn)
        {
            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    //  delete all foodnutrient
                    string delete = "DELETE FROM FoodNutrient";

                    cmd.CommandText = delete;
                    // With no WHERE clause this removes every row in the table, but the table
                    // itself stays.
                    cmd.ExecuteNonQuery();
                }
            }
            catch (DbException dbe)
            {
                throw new RepositoryException(dbe.Message, dbe);
            }
        }

        /// <summary>
        /// Delete foodnutrients to of a formulationn
        /// </summary>
        /// <param name="formulationnId">The id of the formulationn</param>
        /// <param name="conn">The connection to the database</param>
        public void DeleteByFormulationnIdCmd(int formulationnId, SQLiteConnection conn)
        {
            // There is no try/catch here, so a DbException reaches the caller as it is.
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                //  delete foodnutrients where a food belongs to the formulationn
                string sqlDelete = @"DELETE FROM 
                                        FoodNutrient
                                    WHERE 
                                        FoodId IN
                                            (SELECT Id FROM Food WHERE FormulationnId = @formulationnId);";

                // The subquery reaches the rows through Food.FormulationnId, so it must run while
                // the Food rows still exist; if they were deleted first, nothing would match and
                // these rows would remain.
                cmd.CommandText = sqlDelete;
                cmd.Parameters.AddWithValue("formulationnId", formulationnId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete the foodnutrients of a food
        /// </summary>
        /// <param name="id">The id of the food</param>
        /// <param name="conn">The connection to the database</param>
        public void DeleteCmd(int id, SQLiteConnection conn)
        {
            using (SQLiteCommand deleteCmd = conn.CreateCommand())
            {
                // Removes all rows of the food, whatever their NutrientId.
                string sqlDelete = "DELETE FROM FoodNutrient WHERE FoodId = @id";

                deleteCmd.CommandText = sqlDelete;
                deleteCmd.Parameters.AddWithValue("id", id);
                deleteCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Saves all given quantities as one unit on a fresh connection; an empty collection only
        /// opens and commits an empty transaction.
        /// </summary>
        public void Update(ICollection<FoodNutrient> nutrient)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    // With a single transaction, a failure on any item undoes the updates and
                    // inserts already made for earlier items.
                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            foreach (FoodNutrient nut in nutrient)
                            {
                                UpdateCmd(nut, conn);
                            }

                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            // After the rollback the exception is rethrown; a DbException is then
                            // wrapped by the outer catch, and any other type leaves unchanged.
                            transaction.Rollback();
                            throw;
                        }
                    }

                    return;
                }
                catch (DbException dbe)
                {
                    throw new RepositoryException(dbe.Message, dbe);
                }
                finally
                {
                    // Runs on both success and failure, after the using blocks have been left.
                    CloseResources(conn);
                }
            }
        }

        public void UpdateCmd(FoodNutrient foodNutrient, SQLiteConnection conn)
        {
            int rows;

            using (SQLiteCommand updateCmd = conn.CreateCommand())
            {
                string updateSql = @"UPDATE FoodNutrient 
                                        SET Quantity = @quantity
                                    WHERE FoodId = @foodId
                                          AND NutrientId = @nutrientId;";

                updateCmd.CommandText = updateSql;
                updateCmd.Parameters.AddWithValue("foodId", foodNutrient.Food.Id);
                updateCmd.Parameters.AddWithValue("nutrientId", foodNutrient.Nutrient.Id);
                updateCmd.Parameters.AddWithValue("quantity", foodNutrient.Quantity);

                // ExecuteNonQuery returns the number of rows the WHERE clause matched. SQLite
                // counts a matched row even when the quantity is unchanged, so an existing pair
                // never leads to an insert.
                rows = updateCmd.ExecuteNonQuery();
            }

            // For example, food 3 with nutrient 7 and no row yet gives rows = 0, so the pair is
            // inserted with its quantity instead.
            if (rows == 0)
            {
                CreateCmd(foodNutrient, conn);
            }
        }

        #endregion
    }
}
