/*
 * Records and retrieves downloaded food-data versions in the FoodUpdate table, ranked by
 * MatrizVersion, then NutrientVersion, then DownloadDate. Methods without a connection parameter
 * open their own connection and turn a DbException into a RepositoryException. The Cmd variants
 * run on a connection, and for some a transaction, owned by the caller, and let exceptions
 * through, so they can be combined into a larger unit of work. Inserts write the new row id back
 * into the passed FoodUpdate. Reads rebuild the object from columns, mapping NULL versions to 0
 * and converting dates to UTC.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class FoodUpdateRepository : SQLiteBaseRepository, IFoodUpdateRepository
    {
        /// <summary>
        /// Inserts the version and sets foodUpdate.Id from last_insert_rowid, so the caller's
        /// object gains its key as a side effect.
        /// </summary>
        public void Create(FoodUpdate foodUpdate)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The command holds two statements: the INSERT, then a SELECT of the new
                        // rowid. ExecuteReader is used instead of ExecuteNonQuery so that the
                        // SELECT's row can be read.
                        cmd.CommandText = @"INSERT INTO FoodUpdate 
                                                (NutrientVersion
                                                ,MatrizVersion
                                                ,DownloadDate
                                                ,LastUpdate)
                                            VALUES
                                                (@nutrienVersion
                                                ,@matrizVersion
                                                ,@downloadDate
                                                ,@lastUpdate);
                                            SELECT last_insert_rowid() AS Id;";

                        // The parameter is named nutrienVersion to match @nutrienVersion in the
                        // SQL, so the two must be changed together.
                        cmd.Parameters.AddWithValue("nutrienVersion", foodUpdate.NutrientVersion);
                        cmd.Parameters.AddWithValue("matrizVersion", foodUpdate.MatrizVersion);
                        // DownloadDate is passed as it stands, with no change to its Kind.
                        cmd.Parameters.AddWithValue("downloadDate", foodUpdate.DownloadDate);

                        if (!foodUpdate.LastUpdate.HasValue)
                        {
                            cmd.Parameters.AddWithValue("lastUpdate", DBNull.Value);
                        }
                        else
                        {
                            // SpecifyKind relabels the value as UTC without shifting the clock
                            // time: an unspecified 10:00 becomes 10:00 UTC, not a converted hour.
                            // The relabelled value is also written back onto the caller's object.
                            foodUpdate.LastUpdate = DateTime.SpecifyKind(foodUpdate.LastUpdate.Value, DateTimeKind.Utc);
                            cmd.Parameters.AddWithValue("lastUpdate", foodUpdate.LastUpdate);
                        }

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // A NULL id leaves 0. If the SELECT yields no row, Id keeps its
                                // earlier value.
                                foodUpdate.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                            }
                        }
                    }
                }
                catch (DbException dbex)
                {
                    throw new RepositoryException(dbex.Message, dbex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Runs the same insert as Create but on the caller's open connection. No transaction is
        /// assigned to the command, nothing is opened or closed, and a DbException reaches the
        /// caller unwrapped. The cast throws InvalidCastException if the connection's command is
        /// not a SQLiteCommand.
        /// </summary>
        public void CreateVersionCmd(FoodUpdate foodUpdate, DbConnection conn)
        {
            using (SQLiteCommand cmd = (SQLiteCommand)conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO FoodUpdate 
                                                (NutrientVersion
                                                ,MatrizVersion
                                                ,DownloadDate
                                                ,LastUpdate)
                                            VALUES
                                                (@nutrienVersion
                                                ,@matrizVersion
                                                ,@downloadDate
                                                ,@lastUpdate);
                                            SELECT last_insert_rowid() AS Id;";

                cmd.Parameters.AddWithValue("nutrienVersion", foodUpdate.NutrientVersion);
                cmd.Parameters.AddWithValue("matrizVersion", foodUpdate.MatrizVersion);
                cmd.Parameters.AddWithValue("downloadDate", foodUpdate.DownloadDate);

                if (!foodUpdate.LastUpdate.HasValue)
                {
                    cmd.Parameters.AddWithValue("lastUpdate", DBNull.Value);
                }
                else
                {
                    foodUpdate.LastUpdate = DateTime.SpecifyKind(foodUpdate.LastUpdate.Value, DateTimeKind.Utc);
                    cmd.Parameters.AddWithValue("lastUpdate", foodUpdate.LastUpdate);
                }

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        foodUpdate.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the highest version without its Id, or null when the table is empty.
        /// </summary>
        public FoodUpdate GetLastVersion()
        {
            FoodUpdate foodUpdate = null;
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // MatrizVersion is compared first. Given rows (Matriz 2, Nutrient 1) and
                        // (Matriz 1, Nutrient 9), the first wins, because NutrientVersion and then
                        // DownloadDate only break ties. LIMIT 1 keeps that single row.
                        cmd.CommandText = @"SELECT LastUpdate
                                                    ,MatrizVersion
                                                    ,NutrientVersion  
                                                    ,DownloadDate                                                  
                                                FROM
                                                    FoodUpdate
                                                ORDER BY 
                                                    MatrizVersion DESC
                                                    ,NutrientVersion DESC
                                                    ,DownloadDate DESC LIMIT 1";

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // Because of LIMIT 1, the loop body runs at most once.
                            while (reader.Read())
                            {
                                foodUpdate = new FoodUpdate();

                                // NULL versions are read as 0.
                                foodUpdate.NutrientVersion = reader["NutrientVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientVersion"]);
                                foodUpdate.MatrizVersion = reader["MatrizVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MatrizVersion"]);

                                if (reader["LastUpdate"] != DBNull.Value)
                                {
                                    // ToUniversalTime converts according to the parsed value's
                                    // Kind. An Unspecified or Local value is treated as local time
                                    // and shifted by the machine's offset.
                                    foodUpdate.LastUpdate = (Convert.ToDateTime(reader["LastUpdate"])).ToUniversalTime();
                                }

                                if (reader["DownloadDate"] != DBNull.Value)
                                {
                                    foodUpdate.DownloadDate = Convert.ToDateTime(reader["DownloadDate"]).ToUniversalTime();
                                }
                            }
                        }
                    }
                }
                catch (DbException dbex)
                {
                    throw new RepositoryException(dbex.Message, dbex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            return foodUpdate;
        }

        /// <summary>
        /// Returns the newest stored version with its Id; this table keeps one row per download, so
        /// the same order as GetLastVersion is used. Returns null when the table is empty.
        /// </summary>
        public FoodUpdate Get()
        {
            FoodUpdate foodUpdate = null;
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"SELECT Id
                                                    ,LastUpdate
                                                    ,MatrizVersion
                                                    ,NutrientVersion
                                                    ,DownloadDate
                                                FROM
                                                    FoodUpdate
                                                ORDER BY
                                                    MatrizVersion DESC
                                                    ,NutrientVersion DESC
                                                    ,DownloadDate DESC LIMIT 1";

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // ReadFoodUpdate does not read Id, so Id is set here from the
                                // extra column that only this query selects.
                                foodUpdate = ReadFoodUpdate(reader);
                                foodUpdate.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                // Tags the result as the food kind of backup. GetLastVersion and
                                // GetLastVersionCmd leave this property at its initial value.
                                foodUpdate.BackupTypeEnum = BackupTypeEnum.Food;
                            }
                        }
                    }
                }
                catch (DbException dbex)
                {
                    throw new RepositoryException(dbex.Message, dbex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            return foodUpdate;
        }

        /// <summary>
        /// Deletes every version row on the caller's connection and transaction; a DbException reaches
        /// the caller unchanged, so the caller decides whether to roll back.
        /// </summary>
        public void DeleteCmd(DbConnection conn, DbTransaction trans)
        {
            // The casts require SQLite types: a connection, or a non-null transaction, from
            // another provider raises InvalidCastException.
            using (SQLiteCommand cmd = ((SQLiteConnection)conn).CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM FoodUpdate";
                cmd.Transaction = (SQLiteTransaction)trans;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// GetLastVersion on the caller's connection and transaction, which stay open. Returns null
        /// when the table is empty.
        /// </summary>
        public FoodUpdate GetLastVersionCmd(DbConnection conn, DbTransaction trans)
        {
            FoodUpdate foodUpdate = null;
            using (SQLiteCommand cmd = ((SQLiteConnection)conn).CreateCommand())
            {
                cmd.Transaction = (SQLiteTransaction)trans;
                // This is the same ordered query as GetLastVersion. Nothing in this method opens,
                // commits or closes anything.
                cmd.CommandText = @"SELECT LastUpdate
                                            ,MatrizVersion
                                            ,NutrientVersion
                                            ,DownloadDate
                                        FROM
                                            FoodUpdate
                                        ORDER BY
                                            MatrizVersion DESC
                                            ,NutrientVersion DESC
                                            ,DownloadDate DESC LIMIT 1";

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        foodUpdate = ReadFoodUpdate(reader);
                    }
                }
            }
            return foodUpdate;
        }

        /// <summary>
        /// Reads the version columns as GetLastVersion does.
        /// </summary>
        private FoodUpdate ReadFoodUpdate(SQLiteDataReader reader)
        {
            var foodUpdate = new FoodUpdate();

            foodUpdate.NutrientVersion = reader["NutrientVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["NutrientVersion"]);
            foodUpdate.MatrizVersion = reader["MatrizVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MatrizVersion"]);

            if (reader["LastUpdate"] != DBNull.Value)
            {
                foodUpdate.LastUpdate = (Convert.ToDateTime(reader["LastUpdate"])).ToUniversalTime();
            }

            if (reader["DownloadDate"] != DBNull.Value)
            {
                foodUpdate.DownloadDate = Convert.ToDateTime(reader["DownloadDate"]).ToUniversalTime();
            }

            return foodUpdate;
        }
    }
}
