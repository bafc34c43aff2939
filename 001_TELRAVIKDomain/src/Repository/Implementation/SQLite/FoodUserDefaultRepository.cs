/*
 * Maintains links in FoodUserDefault between a user, a formulationn and a default food, using only
 * a connection supplied by the caller. None of these methods opens or closes the connection,
 * assigns a transaction to its command, or wraps errors, so a DbException reaches the caller as it
 * is.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class FoodUserDefaultRepository : SQLiteBaseRepository, IFoodUserDefaultRepository
    {
        public void CreateCmd(Food food, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO FoodUserDefault 
                                                (UserId
                                                ,FormulationnId
                                                ,FoodDefaultId)
                                            VALUES
                                                (@userId
                                                ,@formulationnId
                                                ,@foodDefaultId);
                                            SELECT last_insert_rowid() AS Id;";

                // food.User and food.Formulationn must be non-null, or a NullReferenceException is
                // thrown before the statement runs.
                cmd.Parameters.AddWithValue("userId", food.User.Id);
                cmd.Parameters.AddWithValue("formulationnId", food.Formulationn.Id);
                cmd.Parameters.AddWithValue("foodDefaultId", food.Id);

                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteCmdByFormulationnId(int formulationnId, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // Rows are kept: each link to this formulationn has its FormulationnId set to
                // NULL, leaving the user and food in place.
                cmd.CommandText = @"UPDATE FoodUserDefault SET FormulationnId = null
                                        WHERE FormulationnId = @formulationnId;";

                cmd.Parameters.AddWithValue("formulationnId", formulationnId);

                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteCmd(Food food, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // Removes every link for this food, whatever its user or formulationn.
                cmd.CommandText = @"DELETE FROM FoodUserDefault WHERE FoodDefaultId = @foodDefaultId;";

                cmd.Parameters.AddWithValue("foodDefaultId", food.Id);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
