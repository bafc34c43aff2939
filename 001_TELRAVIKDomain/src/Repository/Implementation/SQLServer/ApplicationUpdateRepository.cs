/*
 * Keeps the version records of each application type in dbo.ApplicationUpdate, with a three-part
 * number compared major first, then medium, then minor. Create runs a read, a delete and an insert
 * in one transaction on its own connection: GetLastVersionCmd finds the highest stored version,
 * DeleteCmd clears that type's rows, and the insert writes the next minor number. The Cmd methods
 * work on a connection the caller passes in and leave opening, closing and committing to it, while
 * Create, GetLastVersion and Get open their own. SqlExceptions leave the self-connecting methods
 * as RepositoryException, or as DuplicateKeyRepositoryException for error 2627 in Create.
 */
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Enums;
using System.Data.SqlClient;
using TELRAVIK.Domain.Exceptions;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    public class ApplicationUpdateRepository : SQLServerBaseRepository, IApplicationUpdateRepository
    {

        #region Public Methods

        /// <summary>
        /// Overwrites the object's LastUpdate, version parts and Id, and needs User to be set,
        /// because User.Id is read with no null check. The new row replaces every earlier row of
        /// the same application type, so after a commit this is the only row Create leaves for that
        /// type.
        /// </summary>
        public void Create(ApplicationUpdate applicationUpdate)
        {
            using (var sqlConn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    sqlConn.Open();
                    // Read, delete and insert share this transaction, so a failure at any step
                    // keeps the old row. An exception other than SqlException skips the inner
                    // catch, and the transaction is rolled back when it is disposed without a
                    // commit.
                    using (SqlTransaction sqlTrans = sqlConn.BeginTransaction())
                    {

                        try
                        {

                            // The timestamp is taken on the client in UTC, not on the database
                            // server.
                            applicationUpdate.LastUpdate = DateTime.UtcNow;
                            // This read must come before DeleteCmd, which removes the rows it
                            // looks at. A failure inside it arrives as RepositoryException, which
                            // neither SqlException handler here catches, so it reaches the caller
                            // unchanged.
                            var lastApplicationUpdate = GetLastVersionCmd(applicationUpdate.ApplicationType, sqlConn, sqlTrans);
                            DeleteCmd(applicationUpdate.ApplicationType, sqlConn, sqlTrans);

                            if (lastApplicationUpdate != null)
                            {
                                applicationUpdate.MajorVersion = lastApplicationUpdate.MajorVersion;
                                applicationUpdate.MediumVersion = lastApplicationUpdate.MediumVersion;
                                // Only the minor part grows: a stored 2.3.7 becomes 2.3.8. Major
                                // and medium are copied as they are, and minor never rolls over
                                // into medium.
                                applicationUpdate.MinorVersion = lastApplicationUpdate.MinorVersion + 1;                                
                            }
                            else
                            {
                                // With no earlier row for the type, numbering starts at 1.1.1.
                                applicationUpdate.MajorVersion = 1;
                                applicationUpdate.MediumVersion = 1;
                                applicationUpdate.MinorVersion = 1;
                            }

                            using (SqlCommand cmd = sqlConn.CreateCommand())
                            {

                                // SCOPE_IDENTITY() in the same batch returns the identity made by
                                // this INSERT, so ExecuteScalar yields the new row's Id.
                                string query = @"INSERT INTO dbo.[ApplicationUpdate]
                                                            (UserId
                                                            ,MajorVersion
                                                            ,LastUpdate
                                                            ,MediumVersion
                                                            ,MinorVersion
                                                            ,ApplicationTypeId)
                                                        VALUES
                                                            (@userId 
                                                            ,@majorVersion
                                                            ,@lastUpdate
                                                            ,@mediumVersion
                                                            ,@minorVersion
                                                            ,@applicationTypeId);
                                                        SELECT SCOPE_IDENTITY();";

                                cmd.CommandText = query;
                                cmd.Parameters.AddWithValue("userId", applicationUpdate.User.Id);
                                cmd.Parameters.AddWithValue("majorVersion", applicationUpdate.MajorVersion);
                                cmd.Parameters.AddWithValue("lastUpdate", applicationUpdate.LastUpdate);
                                // The enum is sent as its underlying integer, which is stored in
                                // ApplicationTypeId.
                                cmd.Parameters.AddWithValue("applicationTypeId", applicationUpdate.ApplicationType);
                                cmd.Parameters.AddWithValue("minorVersion", applicationUpdate.MinorVersion);
                                cmd.Parameters.AddWithValue("mediumVersion", applicationUpdate.MediumVersion);
                                // The command must be enlisted explicitly. SqlClient refuses to
                                // run a command on a connection with a pending local transaction
                                // unless Transaction is set.
                                cmd.Transaction = sqlTrans;

                                // SCOPE_IDENTITY() comes back as a decimal, hence the conversion
                                // to int.
                                applicationUpdate.Id = Convert.ToInt32(cmd.ExecuteScalar());

                            }
                            sqlTrans.Commit();
                        }
                        catch (SqlException ex)
                        {
                            // Undoes the delete as well as the insert, then hands the error to the
                            // outer handler.
                            sqlTrans.Rollback();
                            throw ex;
                        }

                    }

                }
                catch (SqlException ex)
                {
                    // Error 2627 is SQL Server's primary key or unique constraint violation. It
                    // gets its own exception type, so duplicates can be caught apart from other
                    // database failures.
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
        /// The insert of Create, with the versions the object already carries, on a connection the
        /// caller owns and keeps open. A SqlException reaches the caller unchanged.
        /// </summary>
        public void CreateVersionCmd(ApplicationUpdate applicationUpdate, DbConnection conn)
        {
            // conn must be a SqlConnection, or the cast yields null and CreateCommand fails. No
            // transaction is set on the command, so the connection must not have a pending local
            // transaction.
            using (SqlCommand cmd = (conn as SqlConnection).CreateCommand())
            {
                string query = @"INSERT INTO dbo.[ApplicationUpdate]
                                            (UserId
                                            ,MajorVersion
                                            ,LastUpdate
                                            ,MediumVersion
                                            ,MinorVersion
                                            ,ApplicationTypeId)
                                        VALUES
                                            (@userId 
                                            ,@majorVersion
                                            ,@lastUpdate
                                            ,@mediumVersion
                                            ,@minorVersion
                                            ,@applicationTypeId);
                                        SELECT SCOPE_IDENTITY();";

                cmd.CommandText = query;
                // A missing User or an empty LastUpdate is stored as SQL NULL. Create, by
                // contrast, would fail on a missing User.
                cmd.Parameters.AddWithValue("userId", applicationUpdate.User != null ? (object)applicationUpdate.User.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("majorVersion", applicationUpdate.MajorVersion);
                cmd.Parameters.AddWithValue("lastUpdate", applicationUpdate.LastUpdate.HasValue ? (object)applicationUpdate.LastUpdate.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("applicationTypeId", applicationUpdate.ApplicationType);
                cmd.Parameters.AddWithValue("minorVersion", applicationUpdate.MinorVersion);
                cmd.Parameters.AddWithValue("mediumVersion", applicationUpdate.MediumVersion);

                // The version parts are written exactly as given. Nothing here compares them with
                // rows already stored for the type, and no older row is removed.
                applicationUpdate.Id = Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Removes every row of the given application type, not just one version, and does nothing
        /// when there are none. It runs in the caller's transaction, so the removal is undone if
        /// that transaction rolls back.
        /// </summary>
        public void DeleteCmd(ApplicationEnum applicationType, DbConnection conn, DbTransaction trans)
        {


            using (SqlCommand cmd = (conn as SqlConnection).CreateCommand())
            {
                string query = @"DELETE 
                                        dbo.[ApplicationUpdate]
                                    WHERE
                                        ApplicationTypeId = @applicationTypeId";
                cmd.CommandText = query;
                cmd.Parameters.AddWithValue("applicationTypeId", applicationType);

                // trans must belong to conn. A null trans only works when the connection has no
                // pending transaction.
                cmd.Transaction = trans as SqlTransaction;

                cmd.ExecuteNonQuery();

            }
        }



        /// <summary>
        /// Returns the highest version of one application type, or null when the type has none.
        /// Unlike GetLastVersionCmd, it also fills Id, the user's Id and BackupTypeEnum, and it
        /// uses its own connection.
        /// </summary>
        public ApplicationUpdate GetLastVersion(ApplicationEnum applicationType)
        {

            ApplicationUpdate applicationUpdate = null;

            using (var sqlConn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    sqlConn.Open();
                    using (SqlCommand cmd = sqlConn.CreateCommand())
                    {
                        // TOP 1 over the three DESC keys compares versions part by part. For
                        // example, 1.3.0 sorts ahead of 1.2.9 because medium 3 beats 2 before
                        // minor is looked at.
                        string query = @"SELECT TOP 1
                                                    Id
                                                    ,UserId
                                                    ,LastUpdate
                                                    ,MajorVersion
                                                    ,MinorVersion
                                                    ,MediumVersion        
                                                    ,ApplicationTypeId        
                                                    ,URL 
                                                    ,FilePath                                        
                                            FROM
                                                    dbo.[ApplicationUpdate]
                                            WHERE
                                                    ApplicationTypeId = @applicationTypeId
                                            ORDER BY MajorVersion DESC
                                                    ,MediumVersion DESC
                                                    ,MinorVersion DESC ";

                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("applicationTypeId", applicationType);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                applicationUpdate = new ApplicationUpdate();
                                // A NULL column becomes 0 for numbers and null for strings. A
                                // version part of 0 may therefore be a stored zero or a missing
                                // value.
                                applicationUpdate.Id = reader["Id"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                applicationUpdate.MajorVersion = reader["MajorVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["MajorVersion"]);
                                applicationUpdate.MinorVersion = reader["MinorVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["MinorVersion"]);
                                applicationUpdate.MediumVersion = reader["MediumVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["MediumVersion"]);
                                // The literal 0 converts to any enum type, so a NULL type id
                                // becomes the enum's zero value.
                                applicationUpdate.ApplicationType = reader["ApplicationTypeId"] == System.DBNull.Value ? 0 : (ApplicationEnum)Convert.ToInt32(reader["ApplicationTypeId"]);
                                applicationUpdate.FilePath = reader["FilePath"] == System.DBNull.Value ? null : reader["FilePath"].ToString();
                                applicationUpdate.URL = reader["URL"] == System.DBNull.Value ? null : reader["URL"].ToString(); 
                                applicationUpdate.BackupTypeEnum = BackupTypeEnum.Application;

                                if (reader["LastUpdate"] != System.DBNull.Value)
                                {
                                    applicationUpdate.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
                                }
                                // The returned User carries only its Id; its other fields keep
                                // their defaults.
                                User user = new User();

                                user.Id = reader["UserId"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["UserId"]);

                                applicationUpdate.User = user;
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
            return applicationUpdate;
        }

        /// <summary>
        /// Reads on the caller's connection and transaction, so it sees changes that transaction
        /// has already made. Each row read replaces the previous object, so the object returned is
        /// built from the last row read; when the type has a single row, that row is the one
        /// returned. Id, User and BackupTypeEnum are left unset.
        /// </summary>
        public ApplicationUpdate GetLastVersionCmd(ApplicationEnum applicationType, DbConnection conn, DbTransaction trans)
        {

            ApplicationUpdate applicationUpdate = null;

            try
            {
                // conn must be a SqlConnection; any other provider gives a null command here, and
                // the next line then throws.
                using (SqlCommand cmd = (conn.CreateCommand() as SqlCommand))
                {
                    cmd.Transaction = (SqlTransaction)trans;
                    string query = @"SELECT LastUpdate
                                                ,MajorVersion
                                                ,MinorVersion
                                                ,MediumVersion       
                                                ,ApplicationTypeId        
                                                ,URL 
                                                ,FilePath
                                            FROM
                                                dbo.[ApplicationUpdate]
                                            WHERE
                                                ApplicationTypeId = @applicationTypeId
                                            ORDER BY 
                                                MajorVersion DESC
                                                ,MediumVersion DESC
                                                ,MinorVersion DESC";

                    cmd.CommandText = query;
                    cmd.Parameters.AddWithValue("applicationTypeId", applicationType);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            applicationUpdate = new ApplicationUpdate();

                            applicationUpdate.MajorVersion = reader["MajorVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["MajorVersion"]);
                            applicationUpdate.MinorVersion = reader["MinorVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["MinorVersion"]);
                            applicationUpdate.MediumVersion = reader["MediumVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["MediumVersion"]);
                            applicationUpdate.ApplicationType = reader["ApplicationTypeId"] == System.DBNull.Value ? 0 : (ApplicationEnum)Convert.ToInt32(reader["ApplicationTypeId"]);
                            applicationUpdate.FilePath = reader["FilePath"] == System.DBNull.Value ? null : reader["FilePath"].ToString();
                            applicationUpdate.URL = reader["URL"] == System.DBNull.Value ? null : reader["URL"].ToString();


                            if (reader["LastUpdate"] != System.DBNull.Value)
                            {
                                applicationUpdate.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
                            }

                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is translated. Rolling back the caller's transaction is left
                // to the caller.
                throw new RepositoryException(ex.Message, ex);
            }
            return applicationUpdate;
        }



        /// <summary>
        /// Lists the versions of all application types in one list, ordered by version alone, so
        /// the types are mixed together. The INNER JOIN drops any row whose UserId matches no User.
        /// Each item carries the Username but neither the user's Id nor the row's Id, and the list
        /// is empty when nothing matches.
        /// </summary>
        public ICollection<ApplicationUpdate> Get()
        {
            ICollection<ApplicationUpdate> applicationUpdates = new List<ApplicationUpdate>();

            using (var sqlConn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    sqlConn.Open();
                    using (SqlCommand cmd = sqlConn.CreateCommand())
                    {
                        // The aliases give the reader plain column names. UserUsername keeps the
                        // joined user's name apart from the update's own columns.
                        string query = @"SELECT 
                                                a.LastUpdate as LastUpdate
                                                ,a.MajorVersion as MajorVersion
                                                ,a.MinorVersion as MinorVersion
                                                ,a.MediumVersion as MediumVersion
                                                ,a.ApplicationTypeId as ApplicationTypeId
                                                ,u.Username as UserUsername 
                                                ,a.FilePath as FilePath       
                                                ,a.URL 
                                            FROM
                                                dbo.[ApplicationUpdate] a
                                            INNER JOIN dbo.[User] u
                                                ON u.Id = a.UserId
                                            ORDER BY 
                                                MajorVersion DESC
                                                ,MediumVersion DESC
                                                ,MinorVersion DESC";

                        cmd.CommandText = query;
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ApplicationUpdate applicationUpdate = new ApplicationUpdate();

                                applicationUpdate.MajorVersion = reader["MajorVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["MajorVersion"]);
                                applicationUpdate.MinorVersion = reader["MinorVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["MinorVersion"]);
                                applicationUpdate.MediumVersion = reader["MediumVersion"] == System.DBNull.Value ? 0 : Convert.ToInt32(reader["MediumVersion"]);
                                applicationUpdate.ApplicationType = reader["ApplicationTypeId"] == System.DBNull.Value ? 0 : (ApplicationEnum)Convert.ToInt32(reader["ApplicationTypeId"]);                                
                                applicationUpdate.BackupTypeEnum = BackupTypeEnum.Application;
                                applicationUpdate.FilePath = reader["FilePath"] == System.DBNull.Value ? null : reader["FilePath"].ToString();
                                applicationUpdate.URL = reader["URL"] == System.DBNull.Value ? null : reader["URL"].ToString();
                                if (reader["LastUpdate"] != System.DBNull.Value)
                                {
                                    applicationUpdate.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
                                }
                                User user = new User();
                                user.Username = reader["UserUsername"] == System.DBNull.Value ? null : reader["UserUsername"].ToString();
                                applicationUpdate.User = user;


                                applicationUpdates.Add(applicationUpdate);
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
            return applicationUpdates;
        }

        #endregion



    }

}
