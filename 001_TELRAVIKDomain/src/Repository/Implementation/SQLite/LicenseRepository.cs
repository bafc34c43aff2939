/*
 * Stores License rows in a SQLite License table and reads them back as License objects. Each
 * public method opens its own connection from the connection string the base repository supplies,
 * runs its parameterized commands, and closes the connection in a finally block. Database errors
 * (DbException) are rethrown as RepositoryException with the original as the inner exception; any
 * other exception passes through unchanged. Create deletes a user's earlier rows before inserting,
 * and both "current" lookups select a user's newest row by CreatedDate. Readers rebuild User as a
 * stub holding only its Id, and each read selects a different column set, so fields it does not
 * select keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository.Contracts;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// Repository for the Licence
    /// </summary>
    public class LicenseRepository : SQLiteBaseRepository, ILicenseRepository
    {
        #region New License Methods

        /// <summary>
        /// Creates a new License.
        /// </summary>
        /// <param name="license">Licence to be created.</param>
        public void Create(License license)
        {
            // Every call creates and disposes its own connection, so no connection or transaction
            // is shared between calls or between methods.
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    // Runs on the connection already opened here, before the insert, so every
                    // earlier row for this user is removed and the user is left with only the row
                    // inserted below. The delete commits on its own; no transaction spans it and
                    // the insert. license.User must not be null, because both the delete and the
                    // userId parameter read its Id.
                    DeleteAllLicenseByUser(license.User, conn);

                    using (var cmd = conn.CreateCommand())
                    {
                        // Two statements share one command: the INSERT writes the row, then SELECT
                        // last_insert_rowid() returns the new rowid for this connection, and the
                        // reader below takes its value.
                        cmd.CommandText = @"INSERT INTO License
                                                (UserId
                                                ,LastLogin 
                                                ,LoginSerialNumber 
                                                ,LicenseStatusId 
                                                ,BlockedSerialNumber 
                                                ,IPLastLogin
                                                ,BlockedIP 
                                                ,BlockedDate 
                                                ,StartDate
                                                ,FinishDate
                                                ,CreatedDate
                                                ,LifeTime
                                                ,LifeTimeClock)
                                            VALUES
                                                (@userId
                                                ,@lastLogin
                                                ,@loginSerialNumber
                                                ,@licenseStatusId
                                                ,@blockedSerialNumber
                                                ,@ipLastLogin
                                                ,@blockedIP
                                                ,@blockedDate
                                                ,@startDate
                                                ,@finishDate
                                                ,@createdDate
                                                ,@lifeTime
                                                ,@lifeTimeClock);
                                            SELECT last_insert_rowid() AS Id;";
                        // Required values are bound directly. The optional fields below are mapped
                        // to DBNull.Value when missing, so the column receives SQL NULL.
                        cmd.Parameters.AddWithValue("userId", license.User.Id);
                        cmd.Parameters.AddWithValue("startDate", license.StartDate);
                        // The enum value is passed as is, whereas UpdateStatus casts it to int
                        // before binding.
                        cmd.Parameters.AddWithValue("licenseStatusId", license.LicenseStatusTypeEnum);
                        cmd.Parameters.AddWithValue("createdDate", license.CreatedDate);

                        if (!license.LastLogin.HasValue)
                        {
                            cmd.Parameters.AddWithValue("lastLogin", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("lastLogin", license.LastLogin);
                        }

                        if (!license.FinishDate.HasValue)
                        {
                            cmd.Parameters.AddWithValue("finishDate", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("finishDate", license.FinishDate);
                        }

                        // Strings are checked for null only, so an empty string is stored as an
                        // empty string, not as NULL.
                        if (license.LoginSerialNumber == null)
                        {
                            cmd.Parameters.AddWithValue("loginSerialNumber", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("loginSerialNumber", license.LoginSerialNumber);
                        }

                        if (license.IPLastLogin == null)
                        {
                            cmd.Parameters.AddWithValue("ipLastLogin", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("ipLastLogin", license.IPLastLogin);
                        }

                        if (license.BlockedIP == null)
                        {
                            cmd.Parameters.AddWithValue("blockedIP", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("blockedIP", license.BlockedIP);
                        }

                        if (!license.BlockedDate.HasValue)
                        {
                            cmd.Parameters.AddWithValue("blockedDate", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("blockedDate", license.BlockedDate);
                        }

                        if (license.BlockedSerialNumber == null)
                        {
                            cmd.Parameters.AddWithValue("blockedSerialNumber", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("blockedSerialNumber", license.BlockedSerialNumber);
                        }

                        // LifeTime and LifeTimeClock are bound as given, without the
                        // null-to-DBNull mapping used for the fields above.
                        cmd.Parameters.AddWithValue("lifeTime", license.LifeTime);
                        cmd.Parameters.AddWithValue("lifeTimeClock", license.LifeTimeClock);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Writes the generated key back into the caller's object, so after
                                // Create returns the same License instance carries its database
                                // Id. A NULL result would leave 0.
                                license.Id = (int)(reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]));
                            }
                        }
                    }

                }
                catch (DbException ex)
                {
                    // Only DbException is translated here. The message is kept, and the original
                    // exception is nested as the inner exception.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs whether or not the commands succeed, before the using block disposes
                    // the connection.
                    CloseResources(conn);
                }
            }
        }


        /// <summary>
        /// Removes every License row for the user, whatever its status. It uses the connection the
        /// caller has already opened and neither opens nor closes it. It relies on the caller's try
        /// block to turn DbException into RepositoryException.
        /// </summary>
        private void DeleteAllLicenseByUser(User user, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM License WHERE UserId = @userID";
                cmd.Parameters.AddWithValue("userID", user.Id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates the License.
        /// </summary>
        /// <param name="license">License to be updated.</param>
        public void Update(License license)
        {
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // Overwrites only the login columns, the blocking columns and the status
                        // for the row with this Id. UserId, StartDate, FinishDate, CreatedDate,
                        // LifeTime and LifeTimeClock are left untouched. A null field in the
                        // object clears the matching column instead of keeping the stored value.
                        cmd.CommandText = @"UPDATE License SET 
                                                LastLogin = @lastLogin
                                                ,LoginSerialNumber = @loginSerialNumber
                                                ,LicenseStatusId = @licenseStatusId
                                                ,BlockedSerialNumber = @blockedSerialNumber
                                                ,IPLastLogin = @ipLastLogin
                                                ,BlockedIP = @blockedIP
                                                ,BlockedDate = @blockedDate
                                            WHERE Id = @id";

                        // license.Id selects the row. If no row has this Id, the UPDATE changes
                        // nothing and no error is raised.
                        cmd.Parameters.AddWithValue("id", license.Id);

                        if (!license.LastLogin.HasValue)
                        {
                            cmd.Parameters.AddWithValue("lastLogin", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("lastLogin", license.LastLogin);
                        }

                        if (license.LoginSerialNumber == null)
                        {
                            cmd.Parameters.AddWithValue("loginSerialNumber", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("loginSerialNumber", license.LoginSerialNumber);
                        }

                        cmd.Parameters.AddWithValue("licenseStatusId", license.LicenseStatusTypeEnum);

                        if (license.IPLastLogin == null)
                        {
                            cmd.Parameters.AddWithValue("ipLastLogin", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("ipLastLogin", license.IPLastLogin);
                        }

                        if (license.BlockedIP == null)
                        {
                            cmd.Parameters.AddWithValue("blockedIP", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("blockedIP", license.BlockedIP);
                        }

                        if (!license.BlockedDate.HasValue)
                        {
                            cmd.Parameters.AddWithValue("blockedDate", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("blockedDate", license.BlockedDate);
                        }

                        if (license.BlockedSerialNumber == null)
                        {
                            cmd.Parameters.AddWithValue("blockedSerialNumber", DBNull.Value);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("blockedSerialNumber", license.BlockedSerialNumber);
                        }

                        // ExecuteScalar only runs the UPDATE. Its return value is discarded, so
                        // the number of affected rows is never checked.
                        cmd.ExecuteScalar();
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Updates the License Status.
        /// </summary>
        /// <param name="userId">Userid.</param>
        /// <param name="licenseStatusTypeEnum">Desired license state.</param>
        /// <remarks>Updates the last created license option</remarks>
        public void UpdateStatusByUserId(int userId, LicenseStatusTypeEnum licenseStatusTypeEnum)
        {
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // The subquery picks the user's most recent row by CreatedDate, and the
                        // outer UPDATE changes only that row. If the user has no license, the
                        // subquery yields NULL, Id = NULL matches nothing, and the call ends
                        // without error. When several rows share the newest CreatedDate, SQLite
                        // decides which one LIMIT 1 keeps.
                        cmd.CommandText = @"UPDATE License SET 
                                                LicenseStatusId = @licenseStatusId
                                            WHERE Id = 
                                            (SELECT 
                                                Id 
                                            FROM 
                                                License 
                                            WHERE
                                                UserId = @userId 
                                            ORDER BY 
                                                CreatedDate
                                            DESC    
                                                LIMIT 
                                            1);";

                        // The parameters are bound by name, so the order they are added in does
                        // not have to match their order in the SQL.
                        cmd.Parameters.AddWithValue("licenseStatusId", licenseStatusTypeEnum);
                        cmd.Parameters.AddWithValue("userId", userId);

                        cmd.ExecuteScalar();
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Gets the License by id.
        /// </summary>
        /// <param name="id">Id to be searched.</param>
        /// <returns>the license.</returns>
        public License GetById(int id)
        {
            // Stays null when no row matches, so callers get null back for an unknown Id.
            License license = null;

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // LifeTime, LifeTimeClock and UserCreatedId are not selected, so the
                        // returned object keeps their default values.
                        cmd.CommandText = @"SELECT
                                                Id 
                                                ,UserId
                                                ,StartDate
						,FinishDate
						,LastLogin
						,LoginSerialNumber
						,BlockedSerialNumber
                                                ,BlockedDate
                                                ,IPLastLogin
                                                ,BlockedIP
						,LicenseStatusId
						,CreatedDate
                                            FROM 
                                                License 
                                            WHERE 
                                                Id = @id";

                        cmd.Parameters.AddWithValue("id", id);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            // If several rows came back, each pass would replace license, and the
                            // last row read would be returned.
                            while (reader.Read())
                            {
                                // User is a stub carrying only the Id; no other user data is
                                // loaded. A NULL UserId becomes 0.
                                license = new License
                                {
                                    Id = (int)(reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"])),
                                    User = new User
                                    {
                                        Id = (int)(reader["UserId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["UserId"]))
                                    }
                                };

                                // Dates are read as text and parsed by Convert.ToDateTime, which
                                // uses the current culture. A value that culture cannot parse
                                // throws FormatException, which is not wrapped in
                                // RepositoryException. A NULL column leaves the property at its
                                // default.
                                if (reader["StartDate"] != DBNull.Value)
                                {
                                    license.StartDate = Convert.ToDateTime(reader["StartDate"].ToString());
                                }

                                if (reader["FinishDate"] != DBNull.Value)
                                {
                                    license.FinishDate = Convert.ToDateTime(reader["FinishDate"].ToString());
                                }

                                if (reader["LastLogin"] != DBNull.Value)
                                {
                                    license.LastLogin = Convert.ToDateTime(reader["LastLogin"].ToString());
                                }

                                if (reader["CreatedDate"] != DBNull.Value)
                                {
                                    license.CreatedDate = Convert.ToDateTime(reader["CreatedDate"].ToString());
                                }

                                if (reader["BlockedDate"] != DBNull.Value)
                                {
                                    license.BlockedDate = Convert.ToDateTime(reader["BlockedDate"].ToString());
                                }

                                // NULL text columns map back to null, matching how Create and
                                // Update store null strings.
                                license.LoginSerialNumber = reader["LoginSerialNumber"] == DBNull.Value ? null : reader["LoginSerialNumber"].ToString();
                                license.BlockedSerialNumber = reader["BlockedSerialNumber"] == DBNull.Value ? null : reader["BlockedSerialNumber"].ToString();
                                license.IPLastLogin = reader["IPLastLogin"] == DBNull.Value ? null : reader["IPLastLogin"].ToString();
                                license.BlockedIP = reader["BlockedIP"] == DBNull.Value ? null : reader["BlockedIP"].ToString();
                                // A NULL status becomes 0 cast to the enum, whether or not the
                                // enum defines a member for 0.
                                license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)(reader["LicenseStatusId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["LicenseStatusId"].ToString()));
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            // The connection is already closed and disposed at this point. The object is fully
            // built, with nothing left reading from the database.
            return license;
        }

        /// <summary>
        /// Returns the user's newest license by CreatedDate, or null if the user has none. It is
        /// the only read in this class that fills UserCreated, and along with
        /// GetAllActivatedLicense it also loads LifeTime and LifeTimeClock.
        /// </summary>
        public License GetCurrentLicenseByUserId(int id)
        {
            License license = null;

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // Uses the same newest-row subquery as UpdateStatusByUserId, so for a
                        // given user both methods act on the same row.
                        cmd.CommandText = @"SELECT
                                                 Id 
                                                ,UserId
                                                ,UserCreatedId
						,StartDate
						,FinishDate
						,LastLogin
						,LoginSerialNumber
						,BlockedSerialNumber
                                                ,BlockedDate
                                                ,IPLastLogin
                                                ,BlockedIP
						,LicenseStatusId
						,CreatedDate
                                                ,LifeTime
                                                ,LifeTimeClock
                                            FROM 
                                                License
                                            WHERE 
                                                Id = (SELECT Id FROM License WHERE UserId = @id ORDER BY CreatedDate DESC LIMIT 1)";

                        // The parameter named id holds a user Id here, not a license Id. It is
                        // used only inside the subquery.
                        cmd.Parameters.AddWithValue("id", id);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // UserCreated is an Id-only stub like User, with 0 when the column
                                // is NULL.
                                license = new License
                                {
                                    Id = (int)(reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"])),
                                    User = new User
                                    {
                                        Id = (int)(reader["UserId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["UserId"]))
                                    },
                                    UserCreated = new User
                                    {
                                        Id = (int)(reader["UserCreatedId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["UserCreatedId"]))
                                    }
                                };

                                if (reader["StartDate"] != DBNull.Value)
                                {
                                    license.StartDate = Convert.ToDateTime(reader["StartDate"].ToString());
                                }

                                if (reader["FinishDate"] != DBNull.Value)
                                {
                                    license.FinishDate = Convert.ToDateTime(reader["FinishDate"].ToString());
                                }

                                if (reader["LastLogin"] != DBNull.Value)
                                {
                                    license.LastLogin = Convert.ToDateTime(reader["LastLogin"].ToString());
                                }

                                if (reader["CreatedDate"] != DBNull.Value)
                                {
                                    license.CreatedDate = Convert.ToDateTime(reader["CreatedDate"].ToString());
                                }

                                if (reader["BlockedDate"] != DBNull.Value)
                                {
                                    license.BlockedDate = Convert.ToDateTime(reader["BlockedDate"].ToString());
                                }

                                license.LoginSerialNumber = reader["LoginSerialNumber"] == DBNull.Value ? null : reader["LoginSerialNumber"].ToString();
                                license.BlockedSerialNumber = reader["BlockedSerialNumber"] == DBNull.Value ? null : reader["BlockedSerialNumber"].ToString();
                                license.IPLastLogin = reader["IPLastLogin"] == DBNull.Value ? null : reader["IPLastLogin"].ToString();
                                license.BlockedIP = reader["BlockedIP"] == DBNull.Value ? null : reader["BlockedIP"].ToString();
                                license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)(reader["LicenseStatusId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["LicenseStatusId"].ToString()));
                                // LifeTime and LifeTimeClock are kept as raw strings; this class
                                // never parses them. NULL maps to null.
                                license.LifeTime = reader["LifeTime"] == DBNull.Value ? null : reader["LifeTime"].ToString();
                                license.LifeTimeClock = reader["LifeTimeClock"] == DBNull.Value ? null : reader["LifeTimeClock"].ToString();
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            return license;
        }

        /// <summary>
        /// Applies one status and one set of blocking values to every row that is currently Active,
        /// not only to the license passed in. Its Id and User are ignored; only
        /// LicenseStatusTypeEnum, BlockedSerialNumber, BlockedIP and BlockedDate are read. Rows
        /// with any other status are not touched.
        /// </summary>
        public void UpdateAllActiveLicenses(License license)
        {
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        // The WHERE clause tests the status before the change. If the new status
                        // is anything other than Active, the updated rows leave the active set,
                        // and a repeat call with the same values matches none of them.
                        cmd.CommandText = @"UPDATE License SET 
                                                LicenseStatusId = @licenseStatusId
                                                ,BlockedSerialNumber = @blockedSerialNumber                                                                                                
                                                ,BlockedIP = @blockedIP
                                                ,BlockedDate = @blockedDate
                                            WHERE LicenseStatusId = @currentLicenseStatusId";

                        cmd.Parameters.AddWithValue("licenseStatusId", license.LicenseStatusTypeEnum);
                        // The null-to-DBNull mapping is written inline. The (object) cast gives
                        // both branches of the conditional a common type so the expression
                        // compiles.
                        cmd.Parameters.AddWithValue("blockedSerialNumber", license.BlockedSerialNumber != null ? license.BlockedSerialNumber : (object)DBNull.Value);
                        cmd.Parameters.AddWithValue("blockedIP", license.BlockedIP != null ? license.BlockedIP : (object)DBNull.Value);
                        cmd.Parameters.AddWithValue("blockedDate", !license.BlockedDate.HasValue ? DBNull.Value : (object)license.BlockedDate);
                        // This filter value comes from the enum, not from the license argument, so
                        // the set of rows changed never depends on the caller's object.
                        cmd.Parameters.AddWithValue("currentLicenseStatusId", LicenseStatusTypeEnum.Active);

                        cmd.ExecuteScalar();
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Returns every license row whose LicenseStatusId equals 1, across all users, as a new
        /// list. With no matching rows the list is empty, not null.
        /// </summary>
        public ICollection<License> GetAllActivatedLicense()
        {
            ICollection<License> list = new List<License>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"SELECT
                                                l.Id 
                                                ,l.UserId
                                                ,l.StartDate
						,l.FinishDate
						,l.LastLogin
						,l.LoginSerialNumber
						,l.BlockedSerialNumber
                                                ,l.BlockedDate
                                                ,l.IPLastLogin
                                                ,l.BlockedIP
						,l.LicenseStatusId
						,l.CreatedDate
                                                ,l.LifeTime
                                                ,l.LifeTimeClock
                                            FROM 
                                                License l
                                            WHERE 
                                                l.LicenseStatusId = @licenseStatusId";

                        // The filter is bound as the literal 1, not as a LicenseStatusTypeEnum
                        // member.
                        cmd.Parameters.AddWithValue("licenseStatusId", 1);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A new object is built for each row. UserCreatedId is not
                                // selected, so UserCreated stays unset on every returned license.
                                var license = new License();

                                license.Id = (int)(reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]));

                                if (reader["StartDate"] != DBNull.Value)
                                {
                                    license.StartDate = Convert.ToDateTime(reader["StartDate"].ToString());
                                }

                                if (reader["FinishDate"] != DBNull.Value)
                                {
                                    license.FinishDate = Convert.ToDateTime(reader["FinishDate"].ToString());
                                }

                                if (reader["LastLogin"] != DBNull.Value)
                                {
                                    license.LastLogin = Convert.ToDateTime(reader["LastLogin"].ToString());
                                }

                                if (reader["CreatedDate"] != DBNull.Value)
                                {
                                    license.CreatedDate = Convert.ToDateTime(reader["CreatedDate"].ToString());
                                }

                                if (reader["BlockedDate"] != DBNull.Value)
                                {
                                    license.BlockedDate = Convert.ToDateTime(reader["BlockedDate"].ToString());
                                }

                                license.LoginSerialNumber = reader["LoginSerialNumber"] == DBNull.Value ? null : reader["LoginSerialNumber"].ToString();
                                license.BlockedSerialNumber = reader["BlockedSerialNumber"] == DBNull.Value ? null : reader["BlockedSerialNumber"].ToString();
                                license.IPLastLogin = reader["IPLastLogin"] == DBNull.Value ? null : reader["IPLastLogin"].ToString();
                                license.BlockedIP = reader["BlockedIP"] == DBNull.Value ? null : reader["BlockedIP"].ToString();
                                license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)(reader["LicenseStatusId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["LicenseStatusId"].ToString()));
                                license.LifeTime = reader["LifeTime"] == DBNull.Value ? null : reader["LifeTime"].ToString();
                                license.LifeTimeClock = reader["LifeTimeClock"] == DBNull.Value ? null : reader["LifeTimeClock"].ToString();

                                // User is attached last as an Id-only stub; a NULL UserId becomes
                                // 0.
                                license.User = new User();
                                license.User.Id = (int)(reader["UserId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["UserId"]));

                                list.Add(license);
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            // The list is complete before the connection closes, and nothing in it reads from the
            // database later.
            return list;
        }

        /// <summary>
        /// Writes only LifeTime for the row with license.Id and leaves every other column as
        /// stored. If no row has that Id, nothing changes and no error is raised.
        /// </summary>
        public void UpdateLifeTime(License license)
        {
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"UPDATE License SET
                                                LifeTime = @lifeTime
                                            WHERE Id = @id";

                        // The value is bound as given, with no null-to-DBNull mapping like the one
                        // in Create and Update.
                        cmd.Parameters.AddWithValue("lifeTime", license.LifeTime);
                        cmd.Parameters.AddWithValue("id", license.Id);

                        cmd.ExecuteScalar();
                    }

                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Writes only LifeTimeClock for the row with license.Id and leaves every other column
        /// unchanged. This lets the two lifetime fields be stored independently of each other and
        /// of Update.
        /// </summary>
        public void UpdateLifeTimeClock(License license)
        {
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"UPDATE License SET
                                                LifeTimeClock = @lifeTimeClock
                                            WHERE Id = @id";

                        // As in UpdateLifeTime, the string is bound directly, without the DBNull
                        // mapping.
                        cmd.Parameters.AddWithValue("lifeTimeClock", license.LifeTimeClock);
                        cmd.Parameters.AddWithValue("id", license.Id);

                        cmd.ExecuteScalar();
                    }

                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Writes only the status of the row chosen by license.Id, unlike UpdateStatusByUserId,
        /// which finds the row from the user's newest CreatedDate.
        /// </summary>
        public void UpdateStatus(License license)
        {
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"UPDATE License SET
                                                LicenseStatusId = @licenseStatusId
                                            WHERE Id = @id";

                        // The enum is cast to its integer value before binding, so the column
                        // receives the number that the readers cast back to the enum.
                        cmd.Parameters.AddWithValue("licenseStatusId", (int)license.LicenseStatusTypeEnum);
                        cmd.Parameters.AddWithValue("id", license.Id);

                        cmd.ExecuteScalar();
                    }

                }
                catch (DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }
        #endregion

    }
}
