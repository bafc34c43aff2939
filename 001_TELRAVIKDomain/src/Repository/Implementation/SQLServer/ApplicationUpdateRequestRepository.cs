/*
 * Keeps a postpone counter for each offered update version in SQL Server. Create inserts a row
 * keyed by application type and major, medium and minor version, Get reads that row back, and
 * Update overwrites only its RememberLater count. Create and Update share Execute, which opens its
 * own connection, binds the four key parameters through AddParameters plus rememberLater, and maps
 * SQL errors to repository exceptions. Get binds the same key parameters but opens a connection of
 * its own. The only state shared between calls is the connection name inherited from the base
 * class.
 */
using System.Data.SqlClient;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Exceptions;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// Counts how many times the user postponed ("remind me later") one offered version of an
    /// application: one dbo.ApplicationUpdateRequest row per application type and version.
    /// </summary>
    public class ApplicationUpdateRequestRepository : SQLServerBaseRepository, IApplicationUpdateRequestRepository
    {
        /// <summary>
        /// Inserts a new row. If a row with the same key already exists and the table enforces a
        /// unique key, Execute raises DuplicateKeyRepositoryException, so a caller can Get first,
        /// or catch that exception to switch to Update.
        /// </summary>
        public void Create(ApplicationUpdate applicationUpdate)
        {
            Execute(@"INSERT INTO dbo.[ApplicationUpdateRequest]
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
                                ,@rememberLater)", applicationUpdate);
        }

        /// <summary>
        /// Returns the stored request for the object's application type and version, or null.
        /// </summary>
        public ApplicationUpdate Get(ApplicationUpdate applicationUpdate)
        {
            // Stays null when no row matches the key, which is how a caller learns that nothing is
            // stored for this version yet.
            ApplicationUpdate request = null;
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // TOP 1 with all four key columns in the WHERE clause means at most one
                        // row is read.
                        cmd.CommandText = @"SELECT TOP 1
                                                ApplicationTypeId
                                                ,MajorVersion
                                                ,MediumVersion
                                                ,MinorVersion
                                                ,RememberLater
                                            FROM
                                                dbo.[ApplicationUpdateRequest]
                                            WHERE
                                                ApplicationTypeId = @applicationTypeId
                                                AND MajorVersion = @majorVersion
                                                AND MediumVersion = @mediumVersion
                                                AND MinorVersion = @minorVersion";
                        // Only the four key values are bound, because this SELECT does not use
                        // @rememberLater.
                        AddParameters(cmd, applicationUpdate);

                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            if (rd.Read())
                            {
                                // A NULL RememberLater is read as 0. The other columns go through
                                // Convert.ToInt32 directly, and the type id is cast back to
                                // ApplicationEnum.
                                request = new ApplicationUpdate()
                                {
                                    ApplicationType = (ApplicationEnum)System.Convert.ToInt32(rd["ApplicationTypeId"]),
                                    MajorVersion = System.Convert.ToInt32(rd["MajorVersion"]),
                                    MediumVersion = System.Convert.ToInt32(rd["MediumVersion"]),
                                    MinorVersion = System.Convert.ToInt32(rd["MinorVersion"]),
                                    RememberLater = rd["RememberLater"] == System.DBNull.Value ? 0 : System.Convert.ToInt32(rd["RememberLater"])
                                };
                            }
                        }
                    }
                }
                catch (SqlException sql)
                {
                    // Only SqlException is wrapped; other exceptions, such as conversion errors
                    // while reading, reach the caller unchanged.
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    // Closes the connection on success and on failure alike; the using block then
                    // disposes it.
                    CloseResources(conn);
                }
            }
            return request;
        }

        /// <summary>
        /// Stores the object's RememberLater count on the request for its application type and
        /// version.
        /// </summary>
        public void Update(ApplicationUpdate applicationUpdate)
        {
            // Only RememberLater changes. The row count from ExecuteNonQuery is ignored, so when
            // no row matches the key nothing is updated and no error is raised.
            Execute(@"UPDATE dbo.[ApplicationUpdateRequest] SET
                                RememberLater = @rememberLater
                            WHERE
                                ApplicationTypeId = @applicationTypeId
                                AND MajorVersion = @majorVersion
                                AND MediumVersion = @mediumVersion
                                AND MinorVersion = @minorVersion", applicationUpdate);
        }

        /// <summary>
        /// Binds all five parameters for any command it runs, so the SQL from Create and from
        /// Update can each name whichever of them it needs.
        /// </summary>
        private void Execute(string commandText, ApplicationUpdate applicationUpdate)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = commandText;
                        AddParameters(cmd, applicationUpdate);
                        cmd.Parameters.AddWithValue("rememberLater", applicationUpdate.RememberLater);

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException sql)
                {
                    // 2627 is SQL Server's error number for a violated primary key or unique
                    // constraint. It is raised as DuplicateKeyRepositoryException so callers can
                    // tell a repeated insert apart from other failures.
                    if (sql.Number == 2627)
                    {
                        throw new DuplicateKeyRepositoryException(sql.Message, sql);
                    }
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        private void AddParameters(SqlCommand cmd, ApplicationUpdate applicationUpdate)
        {
            // The enum is bound as its int value to match ApplicationTypeId, mirroring the cast
            // Get applies when reading the row.
            cmd.Parameters.AddWithValue("applicationTypeId", (int)applicationUpdate.ApplicationType);
            cmd.Parameters.AddWithValue("majorVersion", applicationUpdate.MajorVersion);
            cmd.Parameters.AddWithValue("mediumVersion", applicationUpdate.MediumVersion);
            cmd.Parameters.AddWithValue("minorVersion", applicationUpdate.MinorVersion);
        }
    }
}
