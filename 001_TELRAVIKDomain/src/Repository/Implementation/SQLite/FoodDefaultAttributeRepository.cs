/*
 * Writes and deletes the attribute rows of default foods in FoodDefaultAttribute. Each row is
 * keyed by a default food id and an attribute type and holds a quantity. Every method runs on a
 * connection supplied by the caller, which must already be open and is left open. The caller
 * therefore controls the connection's lifetime and any transaction around the calls.
 */
using System.Data.SQLite;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class FoodDefaultAttributeRepository : SQLiteBaseRepository, IFoodDefaultAttributeRepository
    {
        /// <summary>
        /// Inclui um novo registro na tabela
        /// </summary>
        /// <param name="foodAttribute"></param>
        /// <param name="conn"></param>
        public void CreateCmd(FoodAttribute foodAttribute, SQLiteConnection conn)
        {
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    string Sql = @"INSERT INTO FoodDefaultAttribute 
                                    (FoodDefaultId
                                    ,FoodDefaultAttributeTypeId
                                    ,Quantity)
                                VALUES
                                    (@foodDefaultId
                                    ,@FoodDefaultAttributeTypeId
                                    ,@quantity);";

                    cmd.CommandText = Sql;
                    // The model's Food.Id is written as FoodDefaultId and its
                    // FoodDefaultAttributeType property as the type. The Food on the model must
                    // therefore carry the id of a FoodDefault row.
                    cmd.Parameters.AddWithValue("foodDefaultId", foodAttribute.Food.Id);
                    cmd.Parameters.AddWithValue("FoodDefaultAttributeTypeId", foodAttribute.FoodDefaultAttributeType);
                    cmd.Parameters.AddWithValue("quantity", foodAttribute.Quantity);

                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Data.Common.DbException e)
            {
                // Database errors are rethrown as RepositoryException, with the original kept as
                // the inner exception.
                throw new RepositoryException(e.Message, e);
            }
        }

        /// <summary>
        /// Deleta os registros da tabela, exceto os das categorias especificadas
        /// </summary>
        /// <param name="conn"></param>
        public void DeleteAllCmd(SQLiteConnection conn)
        {
            try
            {
                // Despite the method name, rows are kept when their default food has
                // FoodCategoryTypeId 0 or 7. All other rows are deleted, including rows whose
                // FoodDefaultId matches no FoodDefault row, since such an id is never in the
                // subquery's set.
                using (var cmd = conn.CreateCommand())
                {
                    //Deleta todos os atributos de alimentos de fórmula, exceto os especificados
                    string Sql = @"DELETE FROM 
	                                        FoodDefaultAttribute 
                                        WHERE
	                                        FoodDefaultId NOT IN 
	                                        (SELECT 
		                                        Id 
	                                        FROM 
		                                        FoodDefault 
	                                        WHERE 
		                                        FoodCategoryTypeId IN (0, 7));";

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
        /// Deleta os atributos de um alimento
        /// </summary>
        /// <param name="id"></param>
        /// <param name="conn"></param>
        public void DeleteCmdByFoodId(int id, SQLiteConnection conn)
        {
            // Every attribute row of one default food is removed. There is no try/catch here, so
            // database errors reach the caller unwrapped.
            using (var cmd = conn.CreateCommand())
            {
                string Sql = "DELETE FROM FoodDefaultAttribute where FoodDefaultId = @id";

                cmd.CommandText = Sql;
                cmd.Parameters.AddWithValue("id", id);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
