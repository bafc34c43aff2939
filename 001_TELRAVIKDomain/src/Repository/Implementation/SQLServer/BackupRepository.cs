/*
 * Stores one binary backup per user and backup type, in a table named by the type's description
 * followed by Backup. Create clears the user's earlier backup and inserts the new stream in one
 * transaction, passing its connection and transaction to DeleteByUserId. GetByUserId streams the
 * newest stored backup into a temporary file and returns that file's path. Every command sets a
 * 1000-second timeout.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Enums;
using System.Data.SqlClient;
using TELRAVIK.Domain.Exceptions;
using System.Data;
using System;

using TELRAVIK.Infrastructure.Enum;
using System.IO;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    public class BackupRepository : SQLServerBaseRepository, IBackupRepository
    {
     
        #region Public Methods

        /// <summary>
        /// The user must exist with IsDeleted = 0. The INSERT ... SELECT takes its UserId from
        /// dbo.User, so for a missing or deleted user no row is inserted.
        /// </summary>
        public void Create(Backup backup, Stream data)
        {
            using (var sqlConn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    sqlConn.Open();
                    using (SqlTransaction sqlTrans = sqlConn.BeginTransaction())
                    {

                        try
                        {
                            DeleteByUserId(backup.User, backup.BackupTypeEnum, sqlConn, sqlTrans);
     
                            using (SqlCommand cmd = sqlConn.CreateCommand())
                            {

                                // A table name cannot be passed as a parameter, so the text from
                                // GetDescription() is formatted into it ahead of Backup.
                                string query = string.Format(@"INSERT INTO dbo.[{0}Backup] 
                                                            (UserId                                                            
                                                            ,LastUpdate                                                            
                                                            ,Filee)
                                                        SELECT 
                                                            Id                                                             
                                                            ,@lastUpdate                                                            
                                                            ,@filee
                                                        FROM 
                                                            dbo.[User] 
                                                        WHERE
                                                            Id = @userId
                                                            AND IsDeleted = 0;
                                                        SELECT SCOPE_IDENTITY();", backup.BackupTypeEnum.GetDescription());

                                cmd.CommandText = query;
                                // CommandTimeout is in seconds, so this allows about 16.7 minutes.
                                cmd.CommandTimeout = 1000;
                                cmd.Parameters.AddWithValue("userId", backup.User.Id);
                                cmd.Parameters.AddWithValue("lastUpdate", backup.LastUpdate);
                                // SqlClient reads the Stream value while the command runs, so data
                                // must stay open until ExecuteScalar returns. It is not disposed
                                // here.
                                cmd.Parameters.AddWithValue("filee", data);
                                cmd.Transaction = sqlTrans;

                                backup.Id = Convert.ToInt32(cmd.ExecuteScalar());

                            }
                            sqlTrans.Commit();
                        }
                        catch (SqlException ex)
                        {
                            // The rollback also brings back the backup that DeleteByUserId
                            // removed.
                            sqlTrans.Rollback();
                            throw ex;
                        }

                    }

                }
                catch (SqlException ex)
                {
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
        /// Writes the user's newest backup of the given type to a new file in the temp folder and
        /// returns its path; the caller owns that file. When the user has no backup, nothing is
        /// written, yet a path is still returned, and it names no file.
        /// </summary>
        public string GetByUserId(User user, BackupTypeEnum backupTypeEnum)
        {

            string connectionString = GetConnectionString(_connectionName);
            // GetRandomFileName gives a fresh random name, so concurrent calls write to different
            // files.
            string filename = System.IO.Path.GetTempPath() + System.IO.Path.GetRandomFileName();
            using (var sqlConn = new SqlConnection(connectionString))
            {
                try
                {
                    sqlConn.Open();
                    
                    using (SqlCommand cmd = sqlConn.CreateCommand())
                    {
                        string query = string.Format(@"SELECT TOP 1 
                                                                Id
                                                                ,UserId
                                                                ,Filee                                                                
                                                          FROM
                                                                dbo.[{0}Backup]
                                                        WHERE
                                                            UserId = @userId
                                                        ORDER BY lastUpdate DESC", backupTypeEnum.GetDescription());

                        cmd.CommandText = query;
                        cmd.CommandTimeout = 1000;
                        cmd.Parameters.AddWithValue("userId", user.Id);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                int bufferSize = 4096;
                                byte[] buffer = new byte[bufferSize];

                                int bytesRead = 0;
                                long fieldOffset = 0;

                                using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
                                {
                                    // GetBytes copies up to 4096 bytes of column 2 (Filee),
                                    // starting at fieldOffset, and returns 0 past the end. For
                                    // example, a 10,000-byte file is read as 4096, 4096 and 1808
                                    // bytes, then 0 ends the loop.
                                    while ((bytesRead = (int)reader.GetBytes(2, fieldOffset, buffer, 0, bufferSize)) > 0)
                                    {
                                        fileStream.Write(buffer, 0, bytesRead);
                                        fieldOffset += bytesRead;
                                    }

                                }


                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // On a database error, any partly written file is removed before the error is
                    // passed on.
                    if(System.IO.File.Exists(filename))
                    {
                        System.IO.File.Delete(filename);

                    }

                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(sqlConn);
                }
            }
            return filename;
        }


        /// <summary>
        /// Removes all of the user's backups in the chosen table, or nothing if there are none. It
        /// runs inside the caller's transaction, so Create can undo it.
        /// </summary>
        public void DeleteByUserId(User user, BackupTypeEnum backupTypeEnum, SqlConnection conn, SqlTransaction trans)
        {

            using (SqlCommand cmd = (conn.CreateCommand()))
            {
                string query = string.Format(@"DELETE
                                                    dbo.[{0}Backup]
                                                  WHERE
                                                    UserId = @userId;", backupTypeEnum.GetDescription());
                cmd.CommandText = query;
                cmd.Parameters.AddWithValue("userId", user.Id);
                cmd.Transaction = trans;
                 cmd.CommandTimeout = 1000;
                cmd.ExecuteNonQuery();
            }
        }


        #endregion



    }

}
