/*
 * Keeps the nutritional restrictions text in dbo.NutritionalRestrictionsUpdate, with a version
 * number that DoBackup raises by one on each save. DoBackup reads the current version through
 * GetLastVersionCmd inside its own transaction, then rewrites the stored record or inserts the
 * first one. GetLastVersion reads the record back, with its user Id, on a separate connection. The
 * stored LastUpdate always comes from the server's GETDATE(), not from the value set on the
 * object.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Enums;
using System.Data.SqlClient;
using TELRAVIK.Domain.Exceptions;
using System;
using System.Data.Common;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    public class NutritionalRestrictionsUpdateRepositorySQLServer : SQLServerBaseRepository, INutritionalRestrictionsUpdateRepositorySQLServer
    {
   
        #region Public Methods

        /// <summary>
        /// Needs User to be set, because User.Id is read with no null check. The version follows
        /// the stored one: a stored 4 makes this save 5, and an empty table makes it 1.
        /// </summary>
        public void DoBackup(NutritionalRestrictionsUpdate backup)
        {
            using (var sqlConn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                // Declared outside the try so the catch can reach it for a rollback.
                SqlTransaction sqlTrans = null;
                try
                {
                    sqlConn.Open();
                    using (sqlTrans = sqlConn.BeginTransaction())
                    {
                         // This is UTC, while GETDATE() gives the server's local time, so the
                         // object and the row can differ by the server's UTC offset.
                         backup.LastUpdate = DateTime.UtcNow;
                        // Runs in the same transaction, so the version read and the write below
                        // commit together. A RepositoryException from this read is not caught by
                        // the SqlException handler and reaches the caller unchanged.
                        NutritionalRestrictionsUpdate lastBackup = GetLastVersionCmd(sqlConn, sqlTrans);

                        if (lastBackup != null)
                        {
                            backup.RestrictionVersion = lastBackup.RestrictionVersion + 1;

                            using (SqlCommand cmd = sqlConn.CreateCommand())
                            {

                                // There is no WHERE clause, so this rewrites every row of the
                                // table, which this class handles as one record.
                                string query = @"UPDATE dbo.[NutritionalRestrictionsUpdate]
                                                            SET
                                                                UserId = @userId,
                                                                LastUpdate = GETDATE(),
                                                                Text = @text,
                                                                RestrictionVersion = @restrictionVersion";

                                cmd.CommandText = query;
                                cmd.Parameters.AddWithValue("userId", backup.User.Id);                               
                                cmd.Parameters.AddWithValue("text", backup.Text);
                                cmd.Parameters.AddWithValue("restrictionVersion", backup.RestrictionVersion);                                
                                cmd.Transaction = sqlTrans;
                                backup.Id = Convert.ToInt32(cmd.ExecuteScalar());

                            }
                        }else
                        {
                            backup.RestrictionVersion = 1;

                            using (SqlCommand cmd = sqlConn.CreateCommand())
                            {

                                string query = @"INSERT INTO dbo.[NutritionalRestrictionsUpdate]
                                                                (UserId ,
                                                                LastUpdate,
                                                                Text,
                                                                RestrictionVersion)
                                                            VALUES 
                                                                (@userId,
                                                                GETDATE(),
                                                                @text,
                                                                @restrictionVersion)";

                                cmd.CommandText = query;
                                cmd.Parameters.AddWithValue("userId", backup.User.Id);
                                cmd.Parameters.AddWithValue("lastUpdate", backup.LastUpdate);
                                cmd.Parameters.AddWithValue("text", backup.Text);
                                cmd.Parameters.AddWithValue("restrictionVersion", backup.RestrictionVersion);
                                cmd.Transaction = sqlTrans;
                                backup.Id = Convert.ToInt32(cmd.ExecuteScalar());
                            }
                        }

                     
                        sqlTrans.Commit();
                     
                    }

                }
                catch (SqlException ex)
                {
                    // sqlTrans is null if Open or BeginTransaction failed, and Connection is null
                    // once a transaction has been committed or rolled back. Rollback is therefore
                    // called only on a transaction still pending.
                    if (sqlTrans != null && sqlTrans.Connection != null)
                    {
                        sqlTrans.Rollback();
                    }
                    if (ex.Number == 2627)
                    {
                        throw new DuplicateKeyRepositoryException(ex.Message, ex);
                    }

                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(sqlConn);
                }
            }
        }




        /// <summary>
        /// Returns the first row the unordered SELECT gives, or null when the table is empty. NULL
        /// columns become 0 or null, and the User carries only its Id.
        /// </summary>
        public NutritionalRestrictionsUpdate GetLastVersion()
        {

            NutritionalRestrictionsUpdate backup = null;

            using (var sqlConn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    sqlConn.Open();
                    using (SqlCommand cmd = sqlConn.CreateCommand())
                    {
                        string query = @"SELECT  *
                                                FROM
                                                    dbo.[NutritionalRestrictionsUpdate]";

                        cmd.CommandText = query;
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                backup = new NutritionalRestrictionsUpdate();
                                backup.Id = reader["Id"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                // BackupTypeEnum is set in code, not read from the row.
                                backup.BackupTypeEnum = BackupTypeEnum.NutritionalRestrictions;
                                backup.Text = reader["Text"] == System.DBNull.Value ? null : reader["Text"].ToString();
                                backup.RestrictionVersion = reader["RestrictionVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionVersion"]);
                                if (reader["LastUpdate"] != System.DBNull.Value)
                                {
                                    backup.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
                                }
                                User user = new User();

                                user.Id = reader["UserId"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["UserId"]);

                                backup.User = user;
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(sqlConn);
                }
            }
            return backup;
        }

        
        /// <summary>
        /// Uses the caller's connection and transaction and fills only RestrictionVersion and
        /// LastUpdate. Each row read replaces the previous object, so the last row read is
        /// returned, or null for an empty table; with one row in the table, that row is the result.
        /// </summary>
        public NutritionalRestrictionsUpdate GetLastVersionCmd(DbConnection conn, DbTransaction trans)
        {

            NutritionalRestrictionsUpdate backup = null;

            try
            {
                // The casts need a SqlConnection and a SqlTransaction; other non-null types throw
                // InvalidCastException.
                using (SqlCommand cmd = (SqlCommand)(conn.CreateCommand()))
                {
                    cmd.Transaction = (SqlTransaction)(trans);
                    string query = @"SELECT 
                                               RestrictionVersion, LastUpdate
                                            FROM
                                                dbo.[NutritionalRestrictionsUpdate]";

                    cmd.CommandText = query;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            backup = new NutritionalRestrictionsUpdate();
                            backup.RestrictionVersion = reader["RestrictionVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["RestrictionVersion"]);
                            if (reader["LastUpdate"] != System.DBNull.Value)
                            {
                                backup.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
                            }
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                throw new RepositoryException(ex.Message, ex);
            }
            return backup;
        }



        #endregion



    }

}
