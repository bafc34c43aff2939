/*
 * Stores, per application type and exact version, how many times the offered update was postponed.
 * Each public method opens its own connection, runs one statement and turns a DbException into a
 * RepositoryException. All three statements bind the type and the three version parts through
 * AddVersionParameters, so they address the same row. Get returns null when no row matches, which
 * is the case where Create applies rather than Update, because Update on a missing row changes
 * nothing.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Counts how many times the user postponed ("remember later") a newer application version
    /// offered at login. A request is identified by the application type and the offered version
    /// number, so each new release starts its own count.
    /// </summary>
    public class ApplicationUpdateRequestRepository : SQLiteBaseRepository, IApplicationUpdateRequestRepository
    {
        /// <summary>
        /// Adds a new row with the given count and does not look for an existing row of the same
        /// version first.
        /// </summary>
        public void Create(ApplicationUpdate applicationUpdate)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"INSERT INTO ApplicationUpdateRequest
                                                    (ApplicationTypeId
                                                    ,MajorVersion
                                                    ,MediumVersion
                                                    ,MinorVersion
                                                    ,RememberLater)
                                                VALUES
                                                    (@applicationTypeId
                                                    ,@majorVersion
                                                    ,@mediumVersion
                                                    ,@minorVersion
                                                    ,@rememberLater);";

                        AddVersionParameters(cmd, applicationUpdate);
                        // The count is stored exactly as the caller set it on applicationUpdate.
                        cmd.Parameters.AddWithValue("rememberLater", applicationUpdate.RememberLater);

                        cmd.ExecuteNonQuery();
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
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// The stored request for the same application type and version, carrying its count;
        /// null when this version was never postponed.
        /// </summary>
        public ApplicationUpdate Get(ApplicationUpdate applicationUpdate)
        {
            // Stays null unless a matching row is read.
            ApplicationUpdate applicationUpdateRequest = null;

            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // LIMIT 1 has no ORDER BY, so if several rows match, which one is returned
                        // is not defined.
                        cmd.CommandText = @"SELECT ApplicationTypeId
                                                ,MajorVersion
                                                ,MediumVersion
                                                ,MinorVersion
                                                ,RememberLater
                                            FROM
                                                ApplicationUpdateRequest
                                            WHERE
                                                ApplicationTypeId = @applicationTypeId
                                                AND MajorVersion = @majorVersion
                                                AND MediumVersion = @mediumVersion
                                                AND MinorVersion = @minorVersion
                                            LIMIT 1";

                        // The match is exact on all four values, so a request for version 3.2.1
                        // does not find a row stored for 3.2.0.
                        AddVersionParameters(cmd, applicationUpdate);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // Only the type, the version and the count are filled in; Id and
                                // LastUpdate keep their defaults.
                                applicationUpdateRequest = new ApplicationUpdate();
                                applicationUpdateRequest.ApplicationType = reader["ApplicationTypeId"] == DBNull.Value ? 0 : (ApplicationEnum)Convert.ToInt32(reader["ApplicationTypeId"]);
                                applicationUpdateRequest.MajorVersion = reader["MajorVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MajorVersion"]);
                                applicationUpdateRequest.MediumVersion = reader["MediumVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MediumVersion"]);
                                applicationUpdateRequest.MinorVersion = reader["MinorVersion"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MinorVersion"]);
                                // A NULL count reads as 0, the same as never postponed.
                                applicationUpdateRequest.RememberLater = reader["RememberLater"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RememberLater"]);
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

            return applicationUpdateRequest;
        }

        /// <summary>
        /// Stores the count of the request with the same application type and version.
        /// </summary>
        public void Update(ApplicationUpdate applicationUpdate)
        {
            using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // Every row matching the type and version is set. If none match, the
                        // statement affects zero rows and raises no error.
                        cmd.CommandText = @"UPDATE ApplicationUpdateRequest SET
                                                RememberLater = @rememberLater
                                            WHERE
                                                ApplicationTypeId = @applicationTypeId
                                                AND MajorVersion = @majorVersion
                                                AND MediumVersion = @mediumVersion
                                                AND MinorVersion = @minorVersion";

                        AddVersionParameters(cmd, applicationUpdate);
                        // The value is written as given, not added to the stored count: passing 3
                        // stores 3 whatever was there before.
                        cmd.Parameters.AddWithValue("rememberLater", applicationUpdate.RememberLater);

                        cmd.ExecuteNonQuery();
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
        /// The parameter names are shared by the INSERT, SELECT and UPDATE statements, so all three
        /// bind the same four values.
        /// </summary>
        private void AddVersionParameters(SQLiteCommand cmd, ApplicationUpdate applicationUpdate)
        {
            cmd.Parameters.AddWithValue("applicationTypeId", (int)applicationUpdate.ApplicationType);
            cmd.Parameters.AddWithValue("majorVersion", applicationUpdate.MajorVersion);
            cmd.Parameters.AddWithValue("mediumVersion", applicationUpdate.MediumVersion);
            cmd.Parameters.AddWithValue("minorVersion", applicationUpdate.MinorVersion);
        }
    }
}
