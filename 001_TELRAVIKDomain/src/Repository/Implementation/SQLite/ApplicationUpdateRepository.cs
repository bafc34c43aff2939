/*
 * Keeps the installed version of each application in the local SQLite ApplicationUpdate table.
 * Create and the two readers are public wrappers: each opens its own connection and turns a
 * DbException into a RepositoryException. DeleteCmd, CreateVersionCmd and GetLastVersionCmd run on
 * a connection the caller already opened, so they can be combined inside a caller's transaction.
 * Create chains DeleteCmd and CreateVersionCmd, and GetLastVersion delegates to GetLastVersionCmd.
 * Both read paths map rows through Read.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// The version of each application installed on this machine: one row per application type,
    /// replaced when a newer version is recorded. Unlike the server copy, the version is stored as
    /// it is given (the running build's own number), never raised here.
    /// </summary>
    public class ApplicationUpdateRepository : SQLiteBaseRepository, IApplicationUpdateRepository
    {
        /// <summary>
        /// Replaces the row of the application's type with this version, in one transaction: a
        /// failed insert keeps the earlier row.
        /// </summary>
        public void Create(ApplicationUpdate applicationUpdate)
        {
            // The connection comes from the named connection string and is disposed when this
            // block ends, so no connection outlives the call.
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // The delete must run before the insert, because it matches every row
                            // of the type; inserting first would let it remove the new row as
                            // well.
                            DeleteCmd(applicationUpdate.ApplicationType, conn, tran);
                            // The new Id is written onto applicationUpdate before the commit, so
                            // the object keeps that Id even if the commit then fails.
                            CreateVersionCmd(applicationUpdate, conn);

                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            // Rollback restores the deleted row before the original exception is
                            // rethrown.
                            tran.Rollback();
                            // Only a DbException is wrapped by the outer catch; any other
                            // exception reaches the caller unchanged.
                            throw;
                        }
                    }
                }
                catch (DbException dbex)
                {
                    // The message is copied and the original exception is kept as the inner
                    // exception.
                    throw new RepositoryException(dbex.Message, dbex);
                }
                finally
                {
                    // This runs on success and on failure, before the using statement disposes the
                    // connection.
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Removes every row of the type, on the caller's connection and transaction.
        /// </summary>
        public void DeleteCmd(ApplicationEnum applicationType, DbConnection conn, DbTransaction trans)
        {
            // The cast throws InvalidCastException when conn is not a SQLite connection.
            using (SQLiteCommand cmd = (SQLiteCommand)conn.CreateCommand())
            {
                // The as cast gives null for a null or non-SQLite transaction, and the command
                // then gets no explicit transaction.
                cmd.Transaction = trans as SQLiteTransaction;
                cmd.CommandText = @"DELETE FROM ApplicationUpdate
                                    WHERE ApplicationTypeId = @applicationTypeId";

                // The enum is stored as its integer value, which Read casts back to
                // ApplicationEnum.
                cmd.Parameters.AddWithValue("applicationTypeId", (int)applicationType);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts the version as given on a connection the caller owns; the new row id is set on
        /// the passed object. A DbException reaches the caller unchanged.
        /// </summary>
        public void CreateVersionCmd(ApplicationUpdate applicationUpdate, DbConnection conn)
        {
            using (SQLiteCommand cmd = (SQLiteCommand)conn.CreateCommand())
            {
                // Two statements run in one command, and the trailing SELECT returns the rowid the
                // insert just produced on this connection.
                cmd.CommandText = @"INSERT INTO ApplicationUpdate
                                                (MajorVersion
                                                ,MediumVersion
                                                ,MinorVersion
                                                ,ApplicationTypeId
                                                ,LastUpdate)
                                            VALUES
                                                (@majorVersion
                                                ,@mediumVersion
                                                ,@minorVersion
                                                ,@applicationTypeId
                                                ,@lastUpdate);
                                            SELECT last_insert_rowid() AS Id;";

                cmd.Parameters.AddWithValue("majorVersion", applicationUpdate.MajorVersion);
                cmd.Parameters.AddWithValue("mediumVersion", applicationUpdate.MediumVersion);
                cmd.Parameters.AddWithValue("minorVersion", applicationUpdate.MinorVersion);
                cmd.Parameters.AddWithValue("applicationTypeId", (int)applicationUpdate.ApplicationType);

                // A missing LastUpdate is stored as NULL, not as a default date, so Read leaves
                // LastUpdate null for that row.
                if (applicationUpdate.LastUpdate.HasValue)
                {
                    cmd.Parameters.AddWithValue("lastUpdate", applicationUpdate.LastUpdate.Value);
                }
                else
                {
                    cmd.Parameters.AddWithValue("lastUpdate", DBNull.Value);
                }

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL result leaves Id at 0.
                        applicationUpdate.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no version of the type is recorded (a new database).
        /// </summary>
        public ApplicationUpdate GetLastVersion(ApplicationEnum applicationType)
        {
            ApplicationUpdate applicationUpdate = null;

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    // No transaction is passed, so the read runs on the fresh connection alone.
                    applicationUpdate = GetLastVersionCmd(applicationType, conn, null);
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

            return applicationUpdate;
        }

        /// <summary>
        /// The highest version of the type, read on the caller's connection and transaction; null
        /// when the type has no row.
        /// </summary>
        public ApplicationUpdate GetLastVersionCmd(ApplicationEnum applicationType, DbConnection conn, DbTransaction trans)
        {
            ApplicationUpdate applicationUpdate = null;

            using (SQLiteCommand cmd = (SQLiteCommand)conn.CreateCommand())
            {
                cmd.Transaction = trans as SQLiteTransaction;
                // The order compares major first, then medium, then minor, so 2.0.0 is taken over
                // 1.9.9. LIMIT 1 keeps only the highest row when several rows of the type exist.
                cmd.CommandText = @"SELECT Id
                                            ,MajorVersion
                                            ,MediumVersion
                                            ,MinorVersion
                                            ,ApplicationTypeId
                                            ,LastUpdate
                                        FROM
                                            ApplicationUpdate
                                        WHERE
                                            ApplicationTypeId = @applicationTypeId
                                        ORDER BY
                                            MajorVersion DESC
                                            ,MediumVersion DESC
                                            ,MinorVersion DESC LIMIT 1";

                cmd.Parameters.AddWithValue("applicationTypeId", (int)applicationType);

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        applicationUpdate = Read(reader);
                    }
                }
            }

            return applicationUpdate;
        }

        /// <summary>
        /// Every recorded version, highest first; an empty table gives an empty list.
        /// </summary>
        public ICollection<ApplicationUpdate> Get()
        {
            ICollection<ApplicationUpdate> applicationUpdates = new List<ApplicationUpdate>();

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // There is no filter on type, so rows of different applications
                        // interleave, ordered only by their version numbers.
                        cmd.CommandText = @"SELECT Id
                                                ,MajorVersion
                                                ,MediumVersion
                                                ,MinorVersion
                                                ,ApplicationTypeId
                                                ,LastUpdate
                                            FROM
                                                ApplicationUpdate
                                            ORDER BY
                                                MajorVersion DESC
                                                ,MediumVersion DESC
                                                ,MinorVersion DESC";

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                applicationUpdates.Add(Read(reader));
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

            return applicationUpdates;
        }

        private ApplicationUpdate Read(SQLiteDataReader reader)
        {
            ApplicationUpdate applicationUpdate = new ApplicationUpdate();

            // Each nullable column falls back to 0 rather than throwing on NULL.
            applicationUpdate.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
            applicationUpdate.MajorVersion = reader["MajorVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MajorVersion"]);
            applicationUpdate.MediumVersion = reader["MediumVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MediumVersion"]);
            applicationUpdate.MinorVersion = reader["MinorVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MinorVersion"]);
            // A NULL type becomes the enum value 0, because the literal 0 converts to any enum.
            applicationUpdate.ApplicationType = reader["ApplicationTypeId"] == DBNull.Value ? 0 : (ApplicationEnum)Convert.ToInt32(reader["ApplicationTypeId"]);
            // Every row read is marked with the Application backup type whatever its stored data,
            // since the table has no column for it.
            applicationUpdate.BackupTypeEnum = BackupTypeEnum.Application;

            // LastUpdate stays null when the column is NULL, matching how CreateVersionCmd stores
            // a missing date.
            if (reader["LastUpdate"] != DBNull.Value)
            {
                applicationUpdate.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
            }

            return applicationUpdate;
        }
    }
}
