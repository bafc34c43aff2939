/*
 * Reads and writes license rows in a SQL Server database. Each public method opens its own
 * connection, runs one statement and calls the base class's CloseResources in finally. Each turns
 * a SqlException into RepositoryException, and five of them turn a key violation into
 * DuplicateKeyRepositoryException instead. A user's current license is the row with the newest
 * CreatedDate, picked by the same subquery in UpdateStatusByUserId and GetCurrentLicenseByUserId.
 * UpdateAllActiveLicenses and GetAllActivatedLicense act on every row whose status is Active,
 * across all users. The three single-field updates share UpdateColumn.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// The readers fill different column sets. GetById and GetCurrentLicenseByUserId skip LifeTime
    /// and LifeTimeClock, and GetAllActivatedLicense skips UserCreated, so a License read by one
    /// method is not complete input for another. Related users always come back holding only their
    /// key.
    /// </summary>
    public class LicenseRepository : SQLServerBaseRepository, ILicenseRepository
    {
        /// <summary>
        /// Inserts a new license and sets license.Id from the generated identity. User and
        /// UserCreated must be set, since their Ids are read directly. LastLogin, the serial
        /// numbers, the IP fields and BlockedDate are not part of the insert; Update writes them
        /// later.
        /// </summary>
        public void Create(License license)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        string strCmd = $@"INSERT INTO dbo.[License] 
                                                (UserId
                                                ,UserCreatedId
                                                ,StartDate
                                                ,FinishDate
                                                ,LicenseStatusId
                                                ,CreatedDate
                                                ,LifeTime
                                                ,LifeTimeClock)
                                            VALUES
                                                (@userId
                                                ,@userCreatedId
                                                ,@startDate
                                                ,@finishDate
                                                ,@licenseStatusId
                                                ,@createdDate
                                                ,@lifeTime
                                                ,@lifeTimeClock);
                                            SELECT SCOPE_IDENTITY();";

                        cmd.CommandText = strCmd;

                        cmd.Parameters.AddWithValue("userId", license.User.Id);
                        cmd.Parameters.AddWithValue("userCreatedId", license.UserCreated.Id);
                        cmd.Parameters.AddWithValue("startDate", license.StartDate);
                        // AddWithValue sends the enum as its underlying integer. That is the
                        // number the readers cast back into LicenseStatusTypeEnum.
                        cmd.Parameters.AddWithValue("licenseStatusId", license.LicenseStatusTypeEnum);
                        // A missing FinishDate has to become DBNull.Value, because a parameter
                        // whose value is null is treated as not supplied and SQL Server rejects
                        // the command. LifeTime and LifeTimeClock below get no such mapping, so
                        // they are expected to be set.
                        if (license.FinishDate.HasValue)
                            cmd.Parameters.AddWithValue("finishDate", license.FinishDate);
                        else
                            cmd.Parameters.AddWithValue("finishDate", DBNull.Value);
                        cmd.Parameters.AddWithValue("createdDate", license.CreatedDate);
                        cmd.Parameters.AddWithValue("lifeTime", license.LifeTime);
                        cmd.Parameters.AddWithValue("lifeTimeClock", license.LifeTimeClock);
                        // SCOPE_IDENTITY() comes back as a decimal, and Convert.ToInt32 turns it
                        // into the key.
                        license.Id = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
                catch (SqlException sql)
                {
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

        /// <summary>
        /// Writes the login and blocking fields and the status onto the row with license.Id. Start,
        /// finish and created dates, LifeTime and LifeTimeClock are untouched. Each field without a
        /// value sets its column to NULL, so the caller must pass the full current state of these
        /// fields, not only the ones that changed. An Id with no row changes nothing and raises no
        /// error.
        /// </summary>
        public void Update(License license)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        string strCmd = $@"UPDATE dbo.[License] SET 
                                                LastLogin = @lastLogin
                                                ,LoginSerialNumber = @loginSerialNumber
                                                ,LicenseStatusId = @licenseStatusId
                                                ,BlockedSerialNumber = @blockedSerialNumber
                                                ,IPLastLogin = @ipLastLogin
                                                ,BlockedIP = @blockedIP
                                                ,BlockedDate = @blockedDate
                                            WHERE Id = @id";

                        cmd.CommandText = strCmd;
                        cmd.Parameters.AddWithValue("id", license.Id);
                        if (!license.LastLogin.HasValue)
                            cmd.Parameters.AddWithValue("lastLogin", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("lastLogin", license.LastLogin);
                        // The same pattern repeats for every optional field: null, or no value for
                        // a nullable date, becomes DBNull, because a null parameter value counts
                        // as not supplied.
                        if (license.LoginSerialNumber == null)
                            cmd.Parameters.AddWithValue("loginSerialNumber", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("loginSerialNumber", license.LoginSerialNumber);
                        cmd.Parameters.AddWithValue("licenseStatusId", license.LicenseStatusTypeEnum);
                        if (license.IPLastLogin == null)
                            cmd.Parameters.AddWithValue("ipLastLogin", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("ipLastLogin", license.IPLastLogin);
                        if (license.BlockedIP == null)
                            cmd.Parameters.AddWithValue("blockedIP", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("blockedIP", license.BlockedIP);
                        if (!license.BlockedDate.HasValue)
                            cmd.Parameters.AddWithValue("blockedDate", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("blockedDate", license.BlockedDate);
                        if (license.BlockedSerialNumber == null)
                            cmd.Parameters.AddWithValue("blockedSerialNumber", DBNull.Value);
                        else
                            cmd.Parameters.AddWithValue("blockedSerialNumber", license.BlockedSerialNumber);


                        // The UPDATE returns no result set, so the value ExecuteScalar gives back
                        // is ignored; only the side effect counts.
                        cmd.ExecuteScalar();
                    }
                }
                catch (SqlException sql)
                {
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

        /// <summary>
        /// Changes the status of only the user's newest license by CreatedDate; older licenses keep
        /// theirs. For a user with no license the subquery yields NULL. Id = NULL matches no row,
        /// so the call does nothing and raises no error.
        /// </summary>
        public void UpdateStatusByUserId(int userId, LicenseStatusTypeEnum licenseStatusTypeEnum)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        string strCmd = $@"UPDATE dbo.[License] SET 
                                                LicenseStatusId = @licenseStatusId
                                            WHERE Id = (SELECT TOP 1 Id FROM License WHERE UserId = @userId
                                                            ORDER BY CreatedDate DESC)";

                        cmd.CommandText = strCmd;
                        // The enum goes in as its underlying integer, as it does in Create and
                        // Update.
                        cmd.Parameters.AddWithValue("licenseStatusId", licenseStatusTypeEnum);
                        cmd.Parameters.AddWithValue("userId", userId);

                        cmd.ExecuteScalar();
                    }
                }
                catch (SqlException sql)
                {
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

        /// <summary>
        /// Returns the license with this Id, or null when no row has it. User and UserCreated carry
        /// only their keys, each 0 when its column is NULL. LifeTime and LifeTimeClock are not
        /// selected, so they stay as a new License has them.
        /// </summary>
        public License GetById(int id)
        {
            License license = null;
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        string strCmd = $@"SELECT
                                                l.Id 
                                                ,l.UserId
                                                ,l.UserCreatedId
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
                                            FROM 
                                                dbo.[License] l
                                            WHERE 
                                                l.Id = @id";

                        cmd.CommandText = strCmd;
                        cmd.Parameters.AddWithValue("id", id);

                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {

                                license = new License();
                                license.Id = rd["Id"] == DBNull.Value ? 0 : Convert.ToInt32(rd["Id"]);

                                User user = new User()
                                {
                                    Id = rd["UserId"] == DBNull.Value ? 0 : Convert.ToInt32(rd["UserId"])
                                };
                                license.User = user;

                                User userCreated = new User()
                                {
                                    Id = rd["UserCreatedId"] == DBNull.Value ? 0 : Convert.ToInt32(rd["UserCreatedId"])
                                };
                                license.UserCreated = userCreated;
                                // Each date is set only when its column is not NULL, so a NULL
                                // leaves the property as the new License had it. The value goes
                                // through ToString and then Convert.ToDateTime, so it is parsed
                                // with the current culture.
                                if (rd["StartDate"] != DBNull.Value)
                                    license.StartDate = Convert.ToDateTime(rd["StartDate"].ToString());
                                if (rd["FinishDate"] != DBNull.Value)
                                    license.FinishDate = Convert.ToDateTime(rd["FinishDate"].ToString());
                                if (rd["LastLogin"] != DBNull.Value)
                                    license.LastLogin = Convert.ToDateTime(rd["LastLogin"].ToString());
                                if (rd["CreatedDate"] != DBNull.Value)
                                    license.CreatedDate = Convert.ToDateTime(rd["CreatedDate"].ToString());
                                if (rd["BlockedDate"] != DBNull.Value)
                                    license.BlockedDate = Convert.ToDateTime(rd["BlockedDate"].ToString());

                                // A NULL string column becomes null, and otherwise its text is
                                // taken as is.
                                license.LoginSerialNumber = rd["LoginSerialNumber"] == DBNull.Value ? null : rd["LoginSerialNumber"].ToString();
                                license.BlockedSerialNumber = rd["BlockedSerialNumber"] == DBNull.Value ? null : rd["BlockedSerialNumber"].ToString();
                                license.IPLastLogin = rd["IPLastLogin"] == DBNull.Value ? null : rd["IPLastLogin"].ToString();
                                license.BlockedIP = rd["BlockedIP"] == DBNull.Value ? null : rd["BlockedIP"].ToString();
                                // A NULL status becomes enum value 0. Otherwise the stored integer
                                // is cast to LicenseStatusTypeEnum, and C# permits that cast even
                                // for a number that no member names.
                                license.LicenseStatusTypeEnum = rd["LicenseStatusId"] == DBNull.Value ? 0 : (LicenseStatusTypeEnum)Convert.ToInt32(rd["LicenseStatusId"].ToString());
                            }
                        }
                    }
                }
                catch (SqlException sql)
                {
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
            return license;
        }

        /// <summary>
        /// The id argument is a user key, not a license key. The subquery picks that user's license
        /// with the newest CreatedDate, the same row that UpdateStatusByUserId changes. Returns
        /// null when the user has no license. The row is mapped as in GetById, so LifeTime and
        /// LifeTimeClock stay unset.
        /// </summary>
        public License GetCurrentLicenseByUserId(int id)
        {
            License license = null;
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        string strCmd = $@"SELECT
                                                 l.Id 
                                                ,l.UserId
                                                ,l.UserCreatedId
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
                                            FROM 
                                                dbo.[License] l
                                            WHERE 
                                                l.Id = (SELECT TOP 1 Id FROM License WHERE UserId = @id ORDER BY CreatedDate DESC)";

                        cmd.CommandText = strCmd;
                        cmd.Parameters.AddWithValue("id", id);

                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                // Mapping matches GetById field for field. A change to the column
                                // list or conversions has to be made in both methods, and also in
                                // GetAllActivatedLicense for the fields that method shares.
                                license = new License();
                                license.Id = rd["Id"] == DBNull.Value ? 0 : Convert.ToInt32(rd["Id"]);

                                User user = new User()
                                {
                                    Id = rd["UserId"] == DBNull.Value ? 0 : Convert.ToInt32(rd["UserId"])
                                };
                                license.User = user;

                                User userCreated = new User()
                                {
                                    Id = rd["UserCreatedId"] == DBNull.Value ? 0 : Convert.ToInt32(rd["UserCreatedId"])
                                };
                                license.UserCreated = userCreated;
                                if (rd["StartDate"] != DBNull.Value)
                                    license.StartDate = Convert.ToDateTime(rd["StartDate"].ToString());
                                if (rd["FinishDate"] != DBNull.Value)
                                    license.FinishDate = Convert.ToDateTime(rd["FinishDate"].ToString());
                                if (rd["LastLogin"] != DBNull.Value)
                                    license.LastLogin = Convert.ToDateTime(rd["LastLogin"].ToString());
                                if (rd["CreatedDate"] != DBNull.Value)
                                    license.CreatedDate = Convert.ToDateTime(rd["CreatedDate"].ToString());
                                if (rd["BlockedDate"] != DBNull.Value)
                                    license.BlockedDate = Convert.ToDateTime(rd["BlockedDate"].ToString());

                                license.LoginSerialNumber = rd["LoginSerialNumber"] == DBNull.Value ? null : rd["LoginSerialNumber"].ToString();
                                license.BlockedSerialNumber = rd["BlockedSerialNumber"] == DBNull.Value ? null : rd["BlockedSerialNumber"].ToString();
                                license.IPLastLogin = rd["IPLastLogin"] == DBNull.Value ? null : rd["IPLastLogin"].ToString();
                                license.BlockedIP = rd["BlockedIP"] == DBNull.Value ? null : rd["BlockedIP"].ToString();
                                license.LicenseStatusTypeEnum = rd["LicenseStatusId"] == DBNull.Value ? 0 : (LicenseStatusTypeEnum)Convert.ToInt32(rd["LicenseStatusId"].ToString());
                            }
                        }
                    }
                }
                catch (SqlException sql)
                {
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
            return license;
        }

        /// <summary>
        /// Copies the status and blocking fields from the given license onto every row whose status
        /// is currently Active. Null values in the license clear the matching columns.
        /// </summary>
        public void UpdateAllActiveLicenses(License license)
        {
            // Take three Active rows and one row with another status. The three Active rows take
            // the new status and blocking values, and the fourth row is left untouched. LastLogin,
            // IPLastLogin and LoginSerialNumber keep their values on every row.
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // The WHERE clause tests the status before the change. If the new status
                        // is not Active, the updated rows stop matching both this statement and
                        // GetAllActivatedLicense afterwards.
                        cmd.CommandText = @"UPDATE dbo.[License] SET 
                                                LicenseStatusId = @licenseStatusId
                                                ,BlockedSerialNumber = @blockedSerialNumber
                                                ,BlockedIP = @blockedIP
                                                ,BlockedDate = @blockedDate
                                            WHERE LicenseStatusId = @currentLicenseStatusId";

                        cmd.Parameters.AddWithValue("licenseStatusId", license.LicenseStatusTypeEnum);
                        cmd.Parameters.AddWithValue("blockedSerialNumber", license.BlockedSerialNumber != null ? license.BlockedSerialNumber : (object)DBNull.Value);
                        cmd.Parameters.AddWithValue("blockedIP", license.BlockedIP != null ? license.BlockedIP : (object)DBNull.Value);
                        cmd.Parameters.AddWithValue("blockedDate", !license.BlockedDate.HasValue ? DBNull.Value : (object)license.BlockedDate);
                        // The filter value is always Active, whatever status the passed license
                        // holds.
                        cmd.Parameters.AddWithValue("currentLicenseStatusId", LicenseStatusTypeEnum.Active);

                        // The count of rows changed is not returned, so zero Active rows passes
                        // silently.
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException sql)
                {
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }

        /// <summary>
        /// Returns every Active license row across all users, with only the user's Id on User; the
        /// result is empty, never null, when none match.
        /// </summary>
        public ICollection<License> GetAllActivatedLicense()
        {
            ICollection<License> list = new List<License>();

            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // UserCreatedId is not selected, so UserCreated stays unset on each
                        // result. Unlike the single-row readers, this query reads LifeTime and
                        // LifeTimeClock. There is no ORDER BY, so the list comes in whatever order
                        // SQL Server returns.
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
                                                dbo.[License] l
                                            WHERE 
                                                l.LicenseStatusId = @licenseStatusId";

                        cmd.Parameters.AddWithValue("licenseStatusId", LicenseStatusTypeEnum.Active);

                        using (SqlDataReader rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                var license = new License();
                                // Each row becomes a fresh License, and a NULL Id reads as 0.
                                license.Id = rd["Id"] == DBNull.Value ? 0 : Convert.ToInt32(rd["Id"]);

                                if (rd["StartDate"] != DBNull.Value)
                                    license.StartDate = Convert.ToDateTime(rd["StartDate"].ToString());
                                if (rd["FinishDate"] != DBNull.Value)
                                    license.FinishDate = Convert.ToDateTime(rd["FinishDate"].ToString());
                                if (rd["LastLogin"] != DBNull.Value)
                                    license.LastLogin = Convert.ToDateTime(rd["LastLogin"].ToString());
                                if (rd["CreatedDate"] != DBNull.Value)
                                    license.CreatedDate = Convert.ToDateTime(rd["CreatedDate"].ToString());
                                if (rd["BlockedDate"] != DBNull.Value)
                                    license.BlockedDate = Convert.ToDateTime(rd["BlockedDate"].ToString());

                                license.LoginSerialNumber = rd["LoginSerialNumber"] == DBNull.Value ? null : rd["LoginSerialNumber"].ToString();
                                license.BlockedSerialNumber = rd["BlockedSerialNumber"] == DBNull.Value ? null : rd["BlockedSerialNumber"].ToString();
                                license.IPLastLogin = rd["IPLastLogin"] == DBNull.Value ? null : rd["IPLastLogin"].ToString();
                                license.BlockedIP = rd["BlockedIP"] == DBNull.Value ? null : rd["BlockedIP"].ToString();
                                license.LicenseStatusTypeEnum = rd["LicenseStatusId"] == DBNull.Value ? 0 : (LicenseStatusTypeEnum)Convert.ToInt32(rd["LicenseStatusId"].ToString());
                                // NULL lifetimes become null strings. Passed on to UpdateLifeTime
                                // or UpdateLifeTimeClock, such a value is written back as NULL.
                                license.LifeTime = rd["LifeTime"] == DBNull.Value ? null : rd["LifeTime"].ToString();
                                license.LifeTimeClock = rd["LifeTimeClock"] == DBNull.Value ? null : rd["LifeTimeClock"].ToString();

                                // Only the user's key is set, and it is 0 when UserId is NULL.
                                license.User = new User()
                                {
                                    Id = rd["UserId"] == DBNull.Value ? 0 : Convert.ToInt32(rd["UserId"])
                                };

                                list.Add(license);
                            }
                        }
                    }
                }
                catch (SqlException sql)
                {
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            return list;
        }

        /// <summary>
        /// Writes only LifeTime for license.Id, and a null LifeTime clears the column.
        /// </summary>
        public void UpdateLifeTime(License license)
        {
            UpdateColumn("LifeTime", license.LifeTime, license.Id);
        }

        /// <summary>
        /// Writes only LifeTimeClock for license.Id, and a null LifeTimeClock clears the column.
        /// </summary>
        public void UpdateLifeTimeClock(License license)
        {
            UpdateColumn("LifeTimeClock", license.LifeTimeClock, license.Id);
        }

        /// <summary>
        /// The enum is cast to int before it is boxed as object. The stored number is the same
        /// integer that Create and Update write.
        /// </summary>
        public void UpdateStatus(License license)
        {
            UpdateColumn("LicenseStatusId", (int)license.LicenseStatusTypeEnum, license.Id);
        }

        /// <summary>
        /// Sets one column of the row with this Id; the column name comes only from the callers
        /// above, the value is a parameter (null clears the column).
        /// </summary>
        private void UpdateColumn(string column, object value, int id)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // The column name is placed in the SQL text because identifiers cannot be
                        // sent as parameters; only the value and the Id travel as parameters.
                        cmd.CommandText = $@"UPDATE dbo.[License] SET
                                                {column} = @value
                                            WHERE Id = @id";

                        // The null check maps a missing value to DBNull, which sets the column to
                        // NULL instead of leaving @value unsupplied.
                        cmd.Parameters.AddWithValue("value", value ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("id", id);

                        // The count of affected rows is ignored, so an Id with no row changes
                        // nothing and reports no error.
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlException sql)
                {
                    throw new RepositoryException(sql.Message, sql);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }
    }
}
