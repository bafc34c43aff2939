/*
 * Writes and deletes the attribute rows of the FoodAttribute table. Each row is keyed by a food id
 * and an attribute type and may hold a quantity. Every method runs on a connection the caller
 * passes in. That connection must already be open and is left open, so several calls can share it
 * and any transaction the caller started on it. The insert, update and delete-all methods turn a
 * DbException into a RepositoryException, while the other deletes let database errors rise
 * unwrapped. Nothing is read back, and the affected-row count from ExecuteNonQuery is discarded.
 */
using System.Data.SQLite;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class FoodAttributeRepository : SQLiteBaseRepository, IFoodAttributeRepository
    {

        /// <summary>
        /// Inclui um novo registro na tabela
        /// </summary>
        /// <param name="foodAttribute"></param>
        /// <param name="conn"></param>
        public void CreateCmd(FoodAttribute foodAttribute, SQLiteConnection conn)
        {
            // The row is written only when Save() on the model returns true. When it returns
            // false, the method returns without touching the database and without telling the
            // caller anything.
            if (foodAttribute.Save())
            {
                try
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        string Sql = @"INSERT INTO FoodAttribute 
                                (FoodId
                                ,FoodAttributeTypeId
                                ,Quantity)
                            VALUES
                                (@foodId
                                ,@FoodAttributeTypeId
                                ,@quantity);";

                        cmd.CommandText = Sql;
                        cmd.Parameters.AddWithValue("foodId", foodAttribute.Food.Id);
                        cmd.Parameters.AddWithValue("FoodAttributeTypeId", foodAttribute.FoodAttributeType);

                        // A missing quantity is bound as DBNull.Value so the column receives SQL
                        // NULL. Any other value is bound as it stands.
                        if (foodAttribute.Quantity == null)
                        {
                            cmd.Parameters.AddWithValue("quantity", System.DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("quantity", foodAttribute.Quantity);
                        }

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (System.Data.Common.DbException e)
                {
                    // The original DbException is kept as the inner exception, so callers catch
                    // RepositoryException but can still reach the provider's error details.
                    throw new RepositoryException(e.Message, e);
                }
            }           
        }

        /// <summary>
        /// Altera dos registros na tabela
        /// </summary>
        /// <param name="foodAttribute"></param>
        /// <param name="conn"></param>
        public void UpdateCmd(FoodAttribute foodAttribute, SQLiteConnection conn)
        {
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    // The pair FoodId and FoodAttributeTypeId identifies the row, and only
                    // Quantity changes. When no row matches the pair, the statement affects zero
                    // rows and nothing is inserted or raised, so the row has to exist already, for
                    // example through CreateCmd.
                    string Sql = @"UPDATE FoodAttribute 
                                            SET Quantity = @quantity
                                        WHERE
                                            FoodId = @foodId
                                            AND FoodAttributeTypeId = @FoodAttributeTypeId;";

                    cmd.CommandText = Sql;
                    cmd.Parameters.AddWithValue("foodId", foodAttribute.Food.Id);
                    cmd.Parameters.AddWithValue("FoodAttributeTypeId", foodAttribute.FoodAttributeType);

                    // The same NULL handling as in CreateCmd applies, so setting the model's
                    // quantity to null writes SQL NULL over the stored value.
                    if (foodAttribute.Quantity == null)
                    {
                        cmd.Parameters.AddWithValue("quantity", System.DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("quantity", foodAttribute.Quantity);
                    }

                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Data.Common.DbException e)
            {
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Deleta todos os registros da tabela
        /// </summary>
        /// <param name="conn"></param>
        public void DeleteAllCmd(SQLiteConnection conn)
        {
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    // There is no WHERE clause, so every attribute of every food is removed,
                    // whatever formulation the food belongs to.
                    string Sql = "DELETE FROM FoodAttribute";

                    cmd.CommandText = Sql;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Data.Common.DbException e)
            {
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Deleta os atributos dos alimentos de uma formulação
        /// </summary>
        /// <param name="formulationnId"></param>
        /// <param name="conn"></param>
        public void DeleteByFormulationnIdCmd(int formulationnId, SQLiteConnection conn)
        {
            // This method and the deletes after it have no try/catch, so a database error reaches
            // the caller as the provider's own exception rather than a RepositoryException.
            using (var cmd = conn.CreateCommand())
            {
                // The subquery selects the ids of all Food rows of the formulation, so one
                // statement removes every attribute of every food in it. A formulation with no
                // foods deletes nothing.
                string Sql = @"DELETE FROM
                                        FoodAttribute 
                                    WHERE 
                                        FoodId IN
                                            (SELECT Id FROM Food WHERE FormulationnId = @formulationnId);";

                cmd.CommandText = Sql;
                cmd.Parameters.AddWithValue("formulationnId", formulationnId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deleta um registro da tabela
        /// </summary>
        /// <param name="id"></param>
        /// <param name="conn"></param>
        public void DeleteCmd(int id, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // The id is matched against FoodId, so this removes every attribute type of that
                // food rather than a single row. It has the same effect as
                // DeleteAttributeByFoodIdCmd.
                string Sql = "DELETE FROM FoodAttribute WHERE FoodId = @id";

                cmd.CommandText = Sql;
                cmd.Parameters.AddWithValue("id", id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deleta um tipo de atributo dos alimentos de uma formulação
        /// </summary>
        /// <param name="formulationnId"></param>
        /// <param name="foodAttributeType"></param>
        /// <param name="conn"></param>
        public void DeleteAttributeByFormulationnIdCmd(int formulationnId, FoodAttributeTypeEnum foodAttributeType, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // Both the formulation id and the attribute type are bound as parameters. The
                // outer statement removes only rows whose FoodId is among the ids the subquery
                // returns.
                string Sql = @"DELETE FROM FoodAttribute WHERE FoodId in
                                            (SELECT Id FROM Food WHERE FormulationnId = @formulationnId 
                                            AND foodAttributeTypeId = @foodAttributeTypeId)";

                cmd.CommandText = Sql;
                cmd.Parameters.AddWithValue("formulationnId", formulationnId);
                cmd.Parameters.AddWithValue("foodAttributeTypeId", foodAttributeType);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deleta os atributos de um alimento
        /// </summary>
        /// <param name="id"></param>
        /// <param name="conn"></param>
        public void DeleteAttributeByFoodIdCmd(int id, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // All attribute rows of one food are removed. A food with no attributes affects no
                // rows and raises nothing.
                string Sql = @"DELETE FROM FoodAttribute WHERE FoodId = @foodId;";

                cmd.CommandText = Sql;
                cmd.Parameters.AddWithValue("foodId", id);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
