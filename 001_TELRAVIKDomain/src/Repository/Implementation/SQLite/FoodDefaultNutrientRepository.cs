/*
 * Writes and deletes the nutrient amounts of default foods in FoodDefaultNutrient, one row per
 * default food and nutrient. Every method runs on a connection supplied by the caller, which must
 * already be open and is left open. The caller therefore decides its lifetime and any transaction
 * spanning these calls.
 */
using System.Data.SQLite;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class FoodDefaultNutrientRepository : SQLiteBaseRepository, IFoodDefaultNutrientRepository
    {
        /// <summary>
        /// Inclui um novo registro na tabela
        /// </summary>
        /// <param name="foodNutrient"></param>
        /// <param name="conn"></param>
        public void CreateCmd(FoodNutrient foodNutrient, SQLiteConnection conn)
        {
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    string Sql = @"INSERT INTO FoodDefaultNutrient
                                    (FoodDefaultId
                                    ,NutrientId
                                    ,Quantity)
                                VALUES
                                    (@foodDefaultId
                                    ,@nutrientId
                                    ,@quantity);";

                    cmd.CommandText = Sql;
                    // Food.Id goes into FoodDefaultId and Nutrient.Id into NutrientId, so both
                    // references on the model must be set before the call.
                    cmd.Parameters.AddWithValue("foodDefaultId", foodNutrient.Food.Id);
                    cmd.Parameters.AddWithValue("nutrientId", foodNutrient.Nutrient.Id);
                    cmd.Parameters.AddWithValue("quantity", foodNutrient.Quantity);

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
                // Rows are kept when their default food has FoodCategoryTypeId 0 or 7. Every other
                // row is deleted, including rows whose FoodDefaultId has no matching FoodDefault
                // row.
                using (var cmd = conn.CreateCommand())
                {
                    //Deleta todos os nutrientes de alimentos de fórmula, exceto os especificados
                    string Sql = @"DELETE FROM 
	                                        FoodDefaultNutrient 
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
        /// Deleta os nutrientes de um alimento
        /// </summary>
        /// <param name="id"></param>
        /// <param name="conn"></param>
        public void DeleteCmdByFoodId(int id, SQLiteConnection conn)
        {
            // Every nutrient row of one default food is removed. There is no try/catch, so
            // database errors reach the caller unwrapped.
            using (var cmd = conn.CreateCommand())
            {
                string Sql = "DELETE FROM FoodDefaultNutrient where FoodDefaultId = @id";

                cmd.CommandText = Sql;
                cmd.Parameters.AddWithValue("id", id);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
