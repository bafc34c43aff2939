/*
 * Stores and reads user accounts in a local SQLite database, together with the licence rows linked
 * to each user. Each method opens its own connection from the connection name held by the base
 * repository and runs its SQL through parameters. It maps rows onto User and License objects by
 * hand, wraps any DbException in a RepositoryException, and calls CloseResources in a finally
 * block. Create is the one method that writes two tables: it inserts the user and a first
 * authentication-history entry in one transaction, through the injected history repository.
 * Authenticate with profiles and GetLastCultureName later read that history table to find the user
 * who signed in most recently.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    /// <summary>
    /// No connection is kept between calls; the only instance state is the history repository, so
    /// one instance can serve calls one after another without setup beyond construction.
    /// </summary>
    public class UserRepository : SQLiteBaseRepository, IUserRepository
    {
        #region Dependency Injection
        /// <summary>
        /// Used only by Create, which hands it the open connection so the first history row lands
        /// in the same transaction as the user row.
        /// </summary>
        private readonly IHistoryUserAuthenticatedRepository _historyUserAuthenticated;
        public UserRepository(IHistoryUserAuthenticatedRepository historyUserAuthenticated)
        {
            // Stored as given; Create calls into it, so a null here surfaces only when a user is
            // created.
            _historyUserAuthenticated = historyUserAuthenticated;
        }
        #endregion

        #region User Repository

        /// <summary>
        /// Finds the non-deleted user with this username whose ProfileId is one of the given
        /// profiles, with the licence that has the latest CreatedDate attached as CurrentLicense.
        /// The query filters on username, profile and IsDeleted, and the stored Password column is
        /// copied onto the returned user. The INNER JOIN with HistoryUserAuthenticated means a user
        /// who has no history row is not found. Null comes back when nothing matches.
        /// </summary>
        public User Authenticate(string username, string password, int[] profile)
        {
            // Stays null unless the reader yields a row, which is how the caller is told there was
            // no match.
            User user = null;
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // "0" is the IN list used when profile is null or empty, so in that case
                        // only users whose ProfileId is 0 can match.
                        string inProfiles = "0";
                        if (profile != null && profile.Count() > 0)
                        {
                            // One placeholder per profile value. For profile {2, 5} this builds
                            // @id0 and @id1, bound to 2 and 5, and the joined text "@id0,@id1"
                            // becomes the IN list. Only placeholder names enter the SQL text; the
                            // values travel as command parameters.
                            var prms = new string[profile.Count()];
                            for (int i = 0; i < profile.Count(); i++)
                            {
                                prms[i] = String.Format("@id{0}", i);
                                cmd.Parameters.AddWithValue(prms[i], profile[i]);
                            }

                            // The placeholders were added to cmd before the command text is set,
                            // and they stay on the command, so they are bound when the reader
                            // runs.
                            inProfiles = string.Join(",", prms);
                        }

                        // string.Format puts the IN list at {0}; the SQL holds no other braces, so
                        // formatting touches nothing else. The subquery picks the user's licence
                        // with the latest CreatedDate, and the LEFT JOIN keeps users with no
                        // licence, whose licence columns then come back NULL. The history join
                        // yields one row per authentication entry, so ORDER BY AuthenticatedDate
                        // DESC with LIMIT 1 keeps only the row for the newest entry.
                        var sqlCmd = string.Format(@"SELECT
                                                            u.Id
                                                            ,u.Username
                                                            ,u.Password
                                                            ,u.FirstName
                                                            ,u.LastName
                                                            ,u.Email
                                                            ,u.PhoneNumber
                                                            ,u.Enterprise
                                                            ,u.ProfileId
                                                            ,u.Status
                                                            ,u.AttemptAccessQuantity
                                                            ,u.IsBlockedByPassword
                                                            ,u.IsSystemPassword 
                                                            ,l.Id AS LicenseId 
							                                ,l.StartDate AS LicenseStartDate
							                                ,l.FinishDate AS LicenseFinishDate 
							                                ,l.LastLogin AS LicenseLastLogin
							                                ,l.LoginSerialNumber AS LicenseLoginSerialNumber
							                                ,l.BlockedSerialNumber AS LicenseBlockedSerialNumber
                                                            ,l.BlockedDate AS LicenseBlockedDate
                                                            ,l.IPLastLogin AS LicenseIPLastLogin
                                                            ,l.BlockedIP AS LicenseBlockedIP
							                                ,l.LicenseStatusId AS LicenseStatusId
							                                ,l.CreatedDate AS LicenseCreatedDate
                                                            ,l.LifeTime AS LicenseLifeTime
                                                            ,l.LifeTimeClock AS LicenseLifeTimeClock
                                                        FROM 
                                                            User u
                                                            INNER JOIN HistoryUserAuthenticated hua
                                                                ON hua.UserId = u.Id
							                                LEFT JOIN License l
							                                ON l.UserId = u.Id 
							                                AND l.Id = (SELECT Id FROM License WHERE UserId = u.Id ORDER BY CreatedDate DESC LIMIT 1)
                                                        WHERE 
                                                            u.Username = @username AND 
                                                            u.ProfileId in ({0}) AND
                                                            u.IsDeleted = 0
                                                        ORDER BY 
                                                            hua.AuthenticatedDate DESC
                                                        LIMIT 
                                                            1;", inProfiles);

                        cmd.CommandText = sqlCmd;
                        // Bound after the profile placeholders; the order in which parameters are
                        // added does not matter because each is matched by name.
                        cmd.Parameters.AddWithValue("username", username);

                        using (System.Data.SQLite.SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            // LIMIT 1 means this body runs at most once; with no row, user stays
                            // null.
                            while (dr.Read())
                            {
                                user = new User();
                                // Every column is checked against DBNull before conversion.
                                // Numbers fall back to 0 and strings to null, so a Profile or
                                // Status of 0 on the result can stand for a NULL column.
                                user.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                                user.AttemptAccessQuantity = dr["AttemptAccessQuantity"] == DBNull.Value ? 0 : Convert.ToInt32(dr["AttemptAccessQuantity"]);
                                user.Profile = (ProfileEnum)(dr["ProfileId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ProfileId"]));
                                user.Username = dr["Username"] == DBNull.Value ? null : dr["Username"].ToString();
                                user.Password = dr["Password"] == DBNull.Value ? null : dr["Password"].ToString();
                                user.FirstName = dr["FirstName"] == DBNull.Value ? null : dr["FirstName"].ToString();
                                user.LastName = dr["LastName"] == DBNull.Value ? null : dr["LastName"].ToString();
                                user.Email = dr["Email"] == DBNull.Value ? null : dr["Email"].ToString();
                                user.PhoneNumber = dr["PhoneNumber"] == DBNull.Value ? null : dr["PhoneNumber"].ToString();
                                user.Enterprise = dr["Enterprise"] == DBNull.Value ? null : dr["Enterprise"].ToString();
                                // Convert.ToBoolean on the column's text accepts only "True" or
                                // "False", in any letter case, so the provider must return this
                                // column as a boolean. Text such as "1" would throw a
                                // FormatException, which is not a DbException and therefore leaves
                                // the method unwrapped.
                                user.IsBlockedByPassword = dr["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(dr["IsBlockedByPassword"].ToString());
                                // Status is converted through its text; a value that is not a
                                // whole number throws a FormatException rather than a
                                // RepositoryException.
                                user.Status = (StatusUserEnum)(dr["Status"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Status"].ToString()));
                                user.IsSystemPassword = dr["IsSystemPassword"] != DBNull.Value && Convert.ToBoolean(dr["IsSystemPassword"].ToString());

                                // A NULL LicenseId means the LEFT JOIN found no licence. It maps
                                // to 0, and CurrentLicense then keeps the User default.
                                int licenseId = dr["LicenseId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseId"]);
                                if (licenseId > 0)
                                {
                                    var license = new License();
                                    license.Id = licenseId;
                                    // Dates are parsed from their text with Convert.ToDateTime
                                    // under the current culture. NULL dates are skipped, leaving
                                    // the License defaults in place.
                                    if (dr["LicenseStartDate"] != DBNull.Value)
                                    {
                                        license.StartDate = Convert.ToDateTime(dr["LicenseStartDate"].ToString());
                                    }
                                    if (dr["LicenseFinishDate"] != DBNull.Value)
                                    {
                                        license.FinishDate = Convert.ToDateTime(dr["LicenseFinishDate"].ToString());
                                    }
                                    if (dr["LicenseLastLogin"] != DBNull.Value)
                                    {
                                        license.LastLogin = Convert.ToDateTime(dr["LicenseLastLogin"].ToString());
                                    }
                                    if (dr["LicenseCreatedDate"] != DBNull.Value)
                                    {
                                        license.CreatedDate = Convert.ToDateTime(dr["LicenseCreatedDate"].ToString());
                                    }
                                    if (dr["LicenseBlockedDate"] != DBNull.Value)
                                    {
                                        license.BlockedDate = Convert.ToDateTime(dr["LicenseBlockedDate"].ToString());
                                    }
                                    // Serial numbers and IP addresses are copied as text with null
                                    // for NULL; nothing here checks them against the current
                                    // machine.
                                    license.LoginSerialNumber = dr["LicenseLoginSerialNumber"] == DBNull.Value ? null : dr["LicenseLoginSerialNumber"].ToString();
                                    license.BlockedSerialNumber = dr["LicenseBlockedSerialNumber"] == DBNull.Value ? null : dr["LicenseBlockedSerialNumber"].ToString();
                                    license.IPLastLogin = dr["LicenseIPLastLogin"] == DBNull.Value ? null : dr["LicenseIPLastLogin"].ToString();
                                    license.BlockedIP = dr["LicenseBlockedIP"] == DBNull.Value ? null : dr["LicenseBlockedIP"].ToString();
                                    // A NULL status becomes enum value 0.
                                    license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)(dr["LicenseStatusId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseStatusId"].ToString()));
                                    // LifeTime and LifeTimeClock are kept as unparsed text. Only
                                    // this overload reads LifeTime, and only this overload and
                                    // GetById read LifeTimeClock.
                                    license.LifeTime = dr["LicenseLifeTime"] == DBNull.Value ? null : dr["LicenseLifeTime"].ToString();
                                    license.LifeTimeClock = dr["LicenseLifeTimeClock"] == DBNull.Value ? null : dr["LicenseLifeTimeClock"].ToString();

                                    user.CurrentLicense = license;
                                }
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    // Only DbException is converted, keeping its message and carrying the original
                    // as the inner exception. Conversion errors such as FormatException or
                    // InvalidCastException pass through unchanged.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs on both success and failure, before the using block disposes the
                    // connection.
                    CloseResources(conn);
                }
                // Returning from inside the using still disposes the connection once the finally
                // block has run.
                return user;
            }
        }

        /// <summary>
        /// Returns the non-deleted user with this name and password, with the newest licence
        /// attached, or null when none matches. Unlike the overload with profiles, it needs no
        /// authentication history.
        /// </summary>
        public User Authenticate(string username, string password)
        {
            User user = null;
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // Username and password must both equal the stored values exactly, and the
                        // password is compared against the raw Password column. LIMIT 1 has no
                        // ORDER BY, so if two non-deleted users shared a username and password,
                        // SQLite decides which one is returned. The licence chosen is again the
                        // one with the latest CreatedDate.
                        cmd.CommandText = @"SELECT
                                                u.Id
                                                ,u.Username
                                                ,u.Password
                                                ,u.FirstName
                                                ,u.LastName
                                                ,u.Email
                                                ,u.PhoneNumber
                                                ,u.Enterprise
                                                ,u.ProfileId
                                                ,u.Status
                                                ,u.IsBlockedByPassword
                                                ,l.Id AS LicenseId 
                                                ,l.StartDate AS LicenseStartDate
                                                ,l.FinishDate AS LicenseFinishDate 
                                                ,l.LastLogin AS LicenseLastLogin
                                                ,l.LoginSerialNumber AS LicenseLoginSerialNumber
                                                ,l.BlockedSerialNumber AS LicenseBlockedSerialNumber
                                                ,l.BlockedDate AS LicenseBlockedDate
                                                ,l.IPLastLogin AS LicenseIPLastLogin
                                                ,l.BlockedIP AS LicenseBlockedIP
                                                ,l.LicenseStatusId AS LicenseStatusId
                                                ,l.CreatedDate AS LicenseCreatedDate
                                            FROM 
                                                User u
                                                LEFT JOIN License l
                                                ON l.UserId = u.Id 
                                                AND l.Id = (SELECT Id FROM License WHERE UserId = u.Id ORDER BY CreatedDate DESC LIMIT 1)
                                            WHERE 
                                                u.Password = @password AND 
                                                u.Username = @username AND
                                                u.IsDeleted = 0
                                            LIMIT 1;";

                        cmd.Parameters.AddWithValue("username", username);
                        // Both values are bound as parameters, so quotes or SQL text in them are
                        // matched literally.
                        cmd.Parameters.AddWithValue("password", password);

                        using (System.Data.SQLite.SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            // Only the first row is read, matching the LIMIT 1 in the query.
                            if (dr.Read())
                            {
                                user = new User();
                                // This query selects neither AttemptAccessQuantity nor
                                // IsSystemPassword, so those keep the User defaults on the
                                // returned object.
                                user.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                                user.Profile = (ProfileEnum)(dr["ProfileId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ProfileId"]));
                                user.Username = dr["Username"] == DBNull.Value ? null : dr["Username"].ToString();
                                user.Password = dr["Password"] == DBNull.Value ? null : dr["Password"].ToString();
                                user.FirstName = dr["FirstName"] == DBNull.Value ? null : dr["FirstName"].ToString();
                                user.LastName = dr["LastName"] == DBNull.Value ? null : dr["LastName"].ToString();
                                user.Email = dr["Email"] == DBNull.Value ? null : dr["Email"].ToString();
                                user.PhoneNumber = dr["PhoneNumber"] == DBNull.Value ? null : dr["PhoneNumber"].ToString();
                                user.Enterprise = dr["Enterprise"] == DBNull.Value ? null : dr["Enterprise"].ToString();
                                user.Status = (StatusUserEnum)(dr["Status"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Status"].ToString()));
                                user.IsBlockedByPassword = dr["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(dr["IsBlockedByPassword"].ToString());

                                // The licence mapping matches the profile overload except that
                                // LifeTime and LifeTimeClock are not selected and stay unset.
                                int licenseId = dr["LicenseId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseId"]);
                                if (licenseId > 0)
                                {
                                    var license = new License();
                                    license.Id = licenseId;
                                    if (dr["LicenseStartDate"] != DBNull.Value)
                                        license.StartDate = Convert.ToDateTime(dr["LicenseStartDate"].ToString());
                                    if (dr["LicenseFinishDate"] != DBNull.Value)
                                        license.FinishDate = Convert.ToDateTime(dr["LicenseFinishDate"].ToString());
                                    if (dr["LicenseLastLogin"] != DBNull.Value)
                                        license.LastLogin = Convert.ToDateTime(dr["LicenseLastLogin"].ToString());
                                    if (dr["LicenseCreatedDate"] != DBNull.Value)
                                        license.CreatedDate = Convert.ToDateTime(dr["LicenseCreatedDate"].ToString());
                                    if (dr["LicenseBlockedDate"] != DBNull.Value)
                                        license.BlockedDate = Convert.ToDateTime(dr["LicenseBlockedDate"].ToString());
                                    license.LoginSerialNumber = dr["LicenseLoginSerialNumber"] == DBNull.Value ? null : dr["LicenseLoginSerialNumber"].ToString();
                                    license.BlockedSerialNumber = dr["LicenseBlockedSerialNumber"] == DBNull.Value ? null : dr["LicenseBlockedSerialNumber"].ToString();
                                    license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)(dr["LicenseStatusId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseStatusId"].ToString()));
                                    license.IPLastLogin = dr["LicenseIPLastLogin"] == DBNull.Value ? null : dr["LicenseIPLastLogin"].ToString();
                                    license.BlockedIP = dr["LicenseBlockedIP"] == DBNull.Value ? null : dr["LicenseBlockedIP"].ToString();
                                    // Only CurrentLicense is set here; the License list on the
                                    // user is left as the User default.
                                    user.CurrentLicense = license;
                                }
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            return user;
        }

        /// <summary>
        /// One page of the non-deleted users matching search, ordered by name: rows numbered from
        /// start, at most offset of them. Number is the row's position and TotalRows the number of
        /// matching users. The local database holds no profile/status names nor backups, so the
        /// search covers the user's own columns.
        /// </summary>
        public ICollection<User> List(int start, int offset, string search)
        {
            // An empty list, not null, is returned when no user matches.
            ICollection<User> result = new List<User>();
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // ROW_NUMBER numbers every matching user by FirstName then LastName before
                        // paging, so Number is the user's position in the full result and
                        // MAX(Number) is the count of matches. With 25 matches, start 11 and
                        // offset 10 return positions 11 to 20, each carrying TotalRows 25.
                        // Positions begin at 1, so start 0 and start 1 both begin at the first
                        // user. Here the newest licence is the one with the highest Id, not the
                        // latest CreatedDate.
                        cmd.CommandText = @"WITH UserCTE AS (
                                                SELECT
                                                    u.Id
                                                    ,u.Username
                                                    ,u.FirstName
                                                    ,u.LastName
                                                    ,u.Email
                                                    ,u.PhoneNumber
                                                    ,u.Enterprise
                                                    ,u.ProfileId
                                                    ,u.Status
                                                    ,u.IsBlockedByPassword
                                                    ,l.Id AS LicenseId
                                                    ,l.LastLogin AS LicenseLastLogin
                                                    ,l.LicenseStatusId
                                                    ,ROW_NUMBER() OVER(ORDER BY u.FirstName, u.LastName) AS Number
                                                FROM
                                                    User u
                                                    LEFT JOIN License l
                                                        ON l.UserId = u.Id
                                                        AND l.Id = (SELECT MAX(Id) FROM License WHERE UserId = u.Id)
                                                WHERE
                                                    (u.Username LIKE @search
                                                    OR u.FirstName LIKE @search
                                                    OR u.LastName LIKE @search
                                                    OR u.Email LIKE @search
                                                    OR u.PhoneNumber LIKE @search
                                                    OR u.Enterprise LIKE @search) AND
                                                    u.IsDeleted = 0
                                            )
                                            SELECT *, (SELECT MAX(Number) FROM UserCTE) AS TotalRows
                                            FROM UserCTE WHERE Number >= @start
                                            ORDER BY Number
                                            LIMIT @offset";

                        // The term is wrapped in % on both sides for a contains match, and a null
                        // search formats to "%%", which matches any non-NULL value. SQLite's LIKE
                        // ignores case for ASCII letters, and a % or _ typed in the search acts as
                        // a wildcard.
                        cmd.Parameters.AddWithValue("search", string.Format("%{0}%", search));
                        cmd.Parameters.AddWithValue("start", start);
                        // offset is the page size given to LIMIT; SQLite treats a negative LIMIT
                        // as no limit, so the whole remainder from start is returned.
                        cmd.Parameters.AddWithValue("offset", offset);

                        using (System.Data.SQLite.SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            // Rows arrive ordered by Number, so result keeps the name order of the
                            // query.
                            while (dr.Read())
                            {
                                var user = new User();
                                user.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                                user.Profile = (ProfileEnum)(dr["ProfileId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ProfileId"]));
                                user.Username = dr["Username"] == DBNull.Value ? null : dr["Username"].ToString();
                                user.FirstName = dr["FirstName"] == DBNull.Value ? null : dr["FirstName"].ToString();
                                user.LastName = dr["LastName"] == DBNull.Value ? null : dr["LastName"].ToString();
                                user.Email = dr["Email"] == DBNull.Value ? null : dr["Email"].ToString();
                                user.PhoneNumber = dr["PhoneNumber"] == DBNull.Value ? null : dr["PhoneNumber"].ToString();
                                user.Enterprise = dr["Enterprise"] == DBNull.Value ? null : dr["Enterprise"].ToString();
                                // Number and TotalRows come from the CTE; List is the only read in
                                // this repository that fills them. Every row of a page carries the
                                // same TotalRows.
                                user.Number = dr["Number"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Number"]);
                                user.TotalRows = dr["TotalRows"] == DBNull.Value ? 0 : Convert.ToInt32(dr["TotalRows"]);
                                user.Status = (StatusUserEnum)(dr["Status"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Status"].ToString()));
                                user.IsBlockedByPassword = dr["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(dr["IsBlockedByPassword"].ToString());

                                // The licence built here holds only Id, status and LastLogin;
                                // every other License field keeps its default. A NULL status is
                                // skipped, which leaves the same default value 0.
                                if (dr["LicenseId"] != DBNull.Value)
                                {
                                    var license = new License();
                                    license.Id = Convert.ToInt32(dr["LicenseId"]);
                                    if (dr["LicenseStatusId"] != DBNull.Value)
                                        license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)Convert.ToInt32(dr["LicenseStatusId"]);
                                    if (dr["LicenseLastLogin"] != DBNull.Value)
                                        license.LastLogin = Convert.ToDateTime(dr["LicenseLastLogin"].ToString());
                                    user.CurrentLicense = license;
                                }

                                result.Add(user);
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            return result;
        }

        /// <summary>
        /// Be carefully to don't create a new User repeat if exists username from parameter.
        /// </summary>
        /// <param name="user"></param>
        public void Create(User user)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    // The user row and its first history row share this transaction, so either
                    // both are stored or neither is.
                    using (var tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // The command is created on the connection that owns the transaction,
                            // so its insert runs inside it.
                            using (var cmd = conn.CreateCommand())
                            {
                                var sqlCmd = @"INSERT INTO User
                                                (Id
                                                ,Username
                                                ,Password
                                                ,FirstName
                                                ,LastName
                                                ,Email
                                                ,PhoneNumber
                                                ,Enterprise
                                                ,ProfileId
                                                ,Status
                                                ,AttemptAccessQuantity
                                                ,IsDeleted
                                                ,IsBlockedByPassword
                                                ,IsSystemPassword)
                                            VALUES
                                                (@id
                                                ,@username
                                                ,@password
                                                ,@firstName
                                                ,@lastName
                                                ,@email
                                                ,@phoneNumber
                                                ,@enterprise
                                                ,@profileId
                                                ,@status
                                                ,@attemptAccessQuantity
                                                ,@isDeleted
                                                ,@isBlockedByPassword
                                                ,@isSystemPassword);";

                                cmd.CommandText = sqlCmd;
                                // Id is written as given, so the caller supplies the key value
                                // rather than the database.
                                cmd.Parameters.AddWithValue("id", user.Id);
                                cmd.Parameters.AddWithValue("username", user.Username);
                                cmd.Parameters.AddWithValue("password", user.Password);
                                cmd.Parameters.AddWithValue("firstName", user.FirstName);
                                cmd.Parameters.AddWithValue("lastName", user.LastName);
                                cmd.Parameters.AddWithValue("email", user.Email);
                                cmd.Parameters.AddWithValue("phoneNumber", user.PhoneNumber);
                                cmd.Parameters.AddWithValue("enterprise", user.Enterprise);
                                // Profile and Status are passed as their enum values.
                                cmd.Parameters.AddWithValue("profileId", user.Profile);
                                cmd.Parameters.AddWithValue("status", user.Status);
                                cmd.Parameters.AddWithValue("attemptAccessQuantity", user.AttemptAccessQuantity);
                                // IsDeleted is taken from the object, so a user created with it
                                // set is hidden from every lookup that filters on IsDeleted = 0.
                                cmd.Parameters.AddWithValue("isDeleted", user.IsDeleted);
                                cmd.Parameters.AddWithValue("isBlockedByPassword", user.IsBlockedByPassword);
                                cmd.Parameters.AddWithValue("isSystemPassword", user.IsSystemPassword);

                                // The history entry written right after this insert is stamped
                                // with local time from DateTime.Now and runs on this same
                                // connection. Because SQLite transactions belong to the
                                // connection, it commits or rolls back together with this insert.
                                // Authenticate with profiles can find a user only through such
                                // history rows.
                                cmd.ExecuteNonQuery();

                                //Register first Authentication (on create user)
                                _historyUserAuthenticated.CreateCmd(user, DateTime.Now, conn);
                            }
                            // Reached only when both the insert and the history write have
                            // succeeded.
                            tran.Commit();
                        }
                        catch (Exception)
                        {
                            // Any exception, whether from the database or not, rolls back and is
                            // rethrown unchanged; the outer catch wraps it only if it is a
                            // DbException.
                            tran.Rollback();
                            throw;
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    // Failures in Open or BeginTransaction also end up here, before any rollback
                    // is possible.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }


        /// <summary>
        /// Returns the non-deleted user with this Id and all of its licences, or null when there is
        /// no such user. The join yields one row per licence, newest CreatedDate first. The first
        /// row builds the user, and every row that has a licence adds it to License, so
        /// CurrentLicense is the newest one. A user with no licence gives a single row with NULL
        /// licence columns, which leaves License empty and CurrentLicense unset.
        /// </summary>
        public User GetById(int id)
        {
            User user = null;
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // Password is not selected, so the returned user's Password stays unset.
                        // Update writes Password from the object, so a user loaded here needs its
                        // password filled in before it is passed to Update. Under DESC, SQLite
                        // sorts licences with a NULL CreatedDate last.
                        var sqlCmd = @"SELECT
                                                u.Id
                                                ,u.Username
                                                ,u.FirstName
                                                ,u.LastName
                                                ,u.Email
                                                ,u.PhoneNumber
                                                ,u.Enterprise
                                                ,u.ProfileId
                                                ,u.Status
                                                ,u.IsBlockedByPassword
                                                ,u.IsSystemPassword 
                                                ,l.Id AS LicenseId 
							                    ,l.StartDate AS LicenseStartDate
							                    ,l.FinishDate AS LicenseFinishDate 
							                    ,l.LastLogin AS LicenseLastLogin
							                    ,l.LoginSerialNumber AS LicenseLoginSerialNumber
							                    ,l.BlockedSerialNumber AS LicenseBlockedSerialNumber
                                                ,l.BlockedDate AS LicenseBlockedDate
                                                ,l.IPLastLogin AS LicenseIPLastLogin
                                                ,l.BlockedIP AS LicenseBlockedIP
							                    ,l.LicenseStatusId AS LicenseStatusId
							                    ,l.CreatedDate AS LicenseCreatedDate
                                                ,l.LifeTimeClock AS LifeTimeClock
                                            FROM 
                                                User u
                                                LEFT JOIN License l
                                                    ON l.UserId = u.Id
                                            WHERE 
                                                u.Id = @id AND
                                                u.IsDeleted = 0
                                            ORDER BY 
                                                l.CreatedDate 
                                            DESC";

                        cmd.CommandText = sqlCmd;
                        cmd.Parameters.AddWithValue("id", id);

                        using (System.Data.SQLite.SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // The user columns repeat on every joined row, so they are mapped
                                // only from the first row; License is created there so later rows
                                // can append to it.
                                if (user == null)
                                {
                                    user = new User();
                                    user.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                                    user.Profile = (ProfileEnum)(dr["ProfileId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ProfileId"]));
                                    user.Username = dr["Username"] == DBNull.Value ? null : dr["Username"].ToString();
                                    user.FirstName = dr["FirstName"] == DBNull.Value ? null : dr["FirstName"].ToString();
                                    user.LastName = dr["LastName"] == DBNull.Value ? null : dr["LastName"].ToString();
                                    user.Email = dr["Email"] == DBNull.Value ? null : dr["Email"].ToString();
                                    user.PhoneNumber = dr["PhoneNumber"] == DBNull.Value ? null : dr["PhoneNumber"].ToString();
                                    user.Enterprise = dr["Enterprise"] == DBNull.Value ? null : dr["Enterprise"].ToString();
                                    user.Status = (StatusUserEnum)(dr["Status"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Status"].ToString()));
                                    user.IsBlockedByPassword = dr["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(dr["IsBlockedByPassword"].ToString());
                                    user.IsSystemPassword = dr["IsSystemPassword"] != DBNull.Value && Convert.ToBoolean(dr["IsSystemPassword"].ToString());
                                    user.License = new List<License>();
                                }
                                // The check is repeated for every row because each row may or may
                                // not carry a licence.
                                int licenseId = dr["LicenseId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseId"]);
                                if (licenseId > 0)
                                {
                                    var license = new License();
                                    license.Id = licenseId;
                                    if (dr["LicenseStartDate"] != DBNull.Value)
                                    {
                                        license.StartDate = Convert.ToDateTime(dr["LicenseStartDate"].ToString());
                                    }
                                    if (dr["LicenseFinishDate"] != DBNull.Value)
                                    {
                                        license.FinishDate = Convert.ToDateTime(dr["LicenseFinishDate"].ToString());
                                    }
                                    if (dr["LicenseLastLogin"] != DBNull.Value)
                                    {
                                        license.LastLogin = Convert.ToDateTime(dr["LicenseLastLogin"].ToString());
                                    }
                                    if (dr["LicenseCreatedDate"] != DBNull.Value)
                                    {
                                        license.CreatedDate = Convert.ToDateTime(dr["LicenseCreatedDate"].ToString());
                                    }
                                    if (dr["LicenseBlockedDate"] != DBNull.Value)
                                    {
                                        license.BlockedDate = Convert.ToDateTime(dr["LicenseBlockedDate"].ToString());
                                    }
                                    license.LoginSerialNumber = dr["LicenseLoginSerialNumber"] == DBNull.Value ? null : dr["LicenseLoginSerialNumber"].ToString();
                                    license.BlockedSerialNumber = dr["LicenseBlockedSerialNumber"] == DBNull.Value ? null : dr["LicenseBlockedSerialNumber"].ToString();
                                    license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)(dr["LicenseStatusId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseStatusId"].ToString()));
                                    license.IPLastLogin = dr["LicenseIPLastLogin"] == DBNull.Value ? null : dr["LicenseIPLastLogin"].ToString();
                                    license.BlockedIP = dr["LicenseBlockedIP"] == DBNull.Value ? null : dr["LicenseBlockedIP"].ToString();
                                    // The alias here is LifeTimeClock, without the License prefix
                                    // used in the profile overload, so the reader lookup must use
                                    // this exact name.
                                    license.LifeTimeClock = dr["LifeTimeClock"] == DBNull.Value ? null : dr["LifeTimeClock"].ToString();

                                    // Rows arrive newest first, so the first licence seen becomes
                                    // CurrentLicense and later ones only join the list.
                                    if (user.CurrentLicense == null)
                                    {
                                        user.CurrentLicense = license;
                                    }

                                    // The list keeps the query order, newest licence first.
                                    user.License.Add(license);
                                }
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
                // Null when no row came back, that is, when the Id is unknown or flagged deleted.
                return user;
            }
        }


        /// <summary>
        /// Works the same way as GetById, but matches on Username and also reads Password; it does
        /// not read IsSystemPassword. If two non-deleted users shared the username, their rows
        /// would interleave by licence date, only the first row's user fields would be kept, and
        /// all of their licences would end up in one list.
        /// </summary>
        public User GetByUsername(string username)
        {
            User user = null;
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // No LIMIT here: every licence row of the matched user is read, so License
                        // holds the full history.
                        var sqlCmd = @"SELECT
                                                u.Id
                                                ,u.Username
                                                ,u.FirstName
                                                ,u.LastName
                                                ,u.Email
                                                ,u.PhoneNumber
                                                ,u.Enterprise
                                                ,u.ProfileId
                                                ,u.Status
                                                ,u.Password
                                                ,u.IsBlockedByPassword
                                                ,l.Id AS LicenseId 
							                    ,l.StartDate AS LicenseStartDate
							                    ,l.FinishDate AS LicenseFinishDate 
							                    ,l.LastLogin AS LicenseLastLogin
							                    ,l.LoginSerialNumber AS LicenseLoginSerialNumber
							                    ,l.BlockedSerialNumber AS LicenseBlockedSerialNumber
                                                ,l.BlockedDate AS LicenseBlockedDate
                                                ,l.IPLastLogin AS LicenseIPLastLogin
                                                ,l.BlockedIP AS LicenseBlockedIP
							                    ,l.LicenseStatusId AS LicenseStatusId
							                    ,l.CreatedDate AS LicenseCreatedDate
                                            FROM 
                                                User u
                                                LEFT JOIN License l
                                                    ON l.UserId = u.Id
                                            WHERE 
                                                u.Username = @username AND
                                                u.IsDeleted = 0
                                            ORDER BY 
                                                l.CreatedDate 
                                            DESC;";

                        cmd.CommandText = sqlCmd;
                        cmd.Parameters.AddWithValue("username", username);

                        using (System.Data.SQLite.SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // As in GetById, the user fields come from the first row only.
                                if (user == null)
                                {
                                    user = new User();
                                    user.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                                    user.Profile = (ProfileEnum)(dr["ProfileId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ProfileId"]));
                                    user.Username = dr["Username"] == DBNull.Value ? null : dr["Username"].ToString();
                                    user.FirstName = dr["FirstName"] == DBNull.Value ? null : dr["FirstName"].ToString();
                                    user.LastName = dr["LastName"] == DBNull.Value ? null : dr["LastName"].ToString();
                                    user.Email = dr["Email"] == DBNull.Value ? null : dr["Email"].ToString();
                                    // This lookup reads the stored Password, unlike GetById and
                                    // GetByEmail, so its result carries the value Update will
                                    // write back.
                                    user.Password = dr["Password"] == DBNull.Value ? null : dr["Password"].ToString();
                                    user.PhoneNumber = dr["PhoneNumber"] == DBNull.Value ? null : dr["PhoneNumber"].ToString();
                                    user.Enterprise = dr["Enterprise"] == DBNull.Value ? null : dr["Enterprise"].ToString();
                                    user.IsBlockedByPassword = dr["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(dr["IsBlockedByPassword"].ToString());
                                    user.Status = (StatusUserEnum)(dr["Status"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Status"].ToString()));
                                    user.License = new List<License>();
                                }
                                int licenseId = dr["LicenseId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseId"]);
                                if (licenseId > 0)
                                {
                                    var license = new License();
                                    license.Id = licenseId;
                                    if (dr["LicenseStartDate"] != DBNull.Value)
                                    {
                                        license.StartDate = Convert.ToDateTime(dr["LicenseStartDate"].ToString());
                                    }
                                    if (dr["LicenseFinishDate"] != DBNull.Value)
                                    {
                                        license.FinishDate = Convert.ToDateTime(dr["LicenseFinishDate"].ToString());
                                    }
                                    if (dr["LicenseLastLogin"] != DBNull.Value)
                                    {
                                        license.LastLogin = Convert.ToDateTime(dr["LicenseLastLogin"].ToString());
                                    }
                                    if (dr["LicenseCreatedDate"] != DBNull.Value)
                                    {
                                        license.CreatedDate = Convert.ToDateTime(dr["LicenseCreatedDate"].ToString());
                                    }
                                    if (dr["LicenseBlockedDate"] != DBNull.Value)
                                    {
                                        license.BlockedDate = Convert.ToDateTime(dr["LicenseBlockedDate"].ToString());
                                    }
                                    license.LoginSerialNumber = dr["LicenseLoginSerialNumber"] == DBNull.Value ? null : dr["LicenseLoginSerialNumber"].ToString();
                                    license.BlockedSerialNumber = dr["LicenseBlockedSerialNumber"] == DBNull.Value ? null : dr["LicenseBlockedSerialNumber"].ToString();
                                    license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)(dr["LicenseStatusId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseStatusId"].ToString()));
                                    license.IPLastLogin = dr["LicenseIPLastLogin"] == DBNull.Value ? null : dr["LicenseIPLastLogin"].ToString();
                                    license.BlockedIP = dr["LicenseBlockedIP"] == DBNull.Value ? null : dr["LicenseBlockedIP"].ToString();

                                    // Rows are ordered newest first, so the first licence read
                                    // becomes CurrentLicense.
                                    if (user.CurrentLicense == null)
                                    {
                                        user.CurrentLicense = license;
                                    }

                                    user.License.Add(license);
                                }
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
                // Null when no non-deleted user has this username.
                return user;
            }
        }


        /// <summary>
        /// Sets Status only on a non-deleted user. An unknown or deleted Id changes nothing and
        /// raises no error, since the affected-row count is discarded.
        /// </summary>
        public void UpdateStatus(
            int id
            , StatusUserEnum status)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        var sqlCmd = @"UPDATE User SET
                                                        Status = @status
                                                    WHERE Id = @id
                                                          AND IsDeleted = 0";

                        cmd.CommandText = sqlCmd;
                        cmd.Parameters.AddWithValue("id", id);
                        // The enum is bound directly as the parameter value.
                        cmd.Parameters.AddWithValue("status", status);

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (System.Data.Common.DbException ex)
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
        /// Overwrites every editable column from the object, including Password,
        /// AttemptAccessQuantity and IsSystemPassword; IsDeleted and LanguageID are left as they
        /// are. Deleted rows are not touched, and nothing signals that no row was updated.
        /// </summary>
        public void Update(User user)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        var sqlCmd = @"UPDATE User SET
                                                        Username = @username
                                                        ,Password = @password
                                                        ,FirstName = @firstName
                                                        ,LastName = @lastName
                                                        ,Email = @email
                                                        ,PhoneNumber = @phoneNumber
                                                        ,Enterprise = @enterprise
                                                        ,ProfileId = @profileId
                                                        ,Status = @status
                                                        ,AttemptAccessQuantity = @attemptAccessQuantity
                                                        ,IsBlockedByPassword = @isBlockedByPassword
                                                        ,IsSystemPassword = @isSystemPassword
                                                    WHERE Id = @id
                                                        AND IsDeleted = 0";

                        cmd.CommandText = sqlCmd;
                        // Id selects the row and is never changed by this statement.
                        cmd.Parameters.AddWithValue("id", user.Id);
                        cmd.Parameters.AddWithValue("username", user.Username);
                        cmd.Parameters.AddWithValue("password", user.Password);
                        cmd.Parameters.AddWithValue("firstName", user.FirstName);
                        cmd.Parameters.AddWithValue("lastName", user.LastName);
                        cmd.Parameters.AddWithValue("email", user.Email);
                        cmd.Parameters.AddWithValue("phoneNumber", user.PhoneNumber);
                        cmd.Parameters.AddWithValue("enterprise", user.Enterprise);
                        cmd.Parameters.AddWithValue("profileId", user.Profile);
                        cmd.Parameters.AddWithValue("status", user.Status);
                        // AttemptAccessQuantity is written from the object, so the caller decides
                        // whether the count goes up, stays or is reset.
                        cmd.Parameters.AddWithValue("attemptAccessQuantity", user.AttemptAccessQuantity);
                        cmd.Parameters.AddWithValue("isBlockedByPassword", user.IsBlockedByPassword);
                        cmd.Parameters.AddWithValue("isSystemPassword", user.IsSystemPassword);

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (System.Data.Common.DbException ex)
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
        /// Returns the non-deleted user with this email and all of its licences, newest first, just
        /// as GetById does; Password and IsSystemPassword are not read. Email is compared with =,
        /// which SQLite treats as case-sensitive unless the column declares another collation.
        /// </summary>
        public User GetByEmail(string email)
        {
            User user = null;
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        var sqlCmd = @"SELECT
                                                u.Id
                                                ,u.Username
                                                ,u.FirstName
                                                ,u.LastName
                                                ,u.Email
                                                ,u.PhoneNumber
                                                ,u.Enterprise
                                                ,u.ProfileId
                                                ,u.Status
                                                ,u.IsBlockedByPassword
                                                ,l.Id AS LicenseId 
							                    ,l.StartDate AS LicenseStartDate
							                    ,l.FinishDate AS LicenseFinishDate 
							                    ,l.LastLogin AS LicenseLastLogin
							                    ,l.LoginSerialNumber AS LicenseLoginSerialNumber
							                    ,l.BlockedSerialNumber AS LicenseBlockedSerialNumber
                                                ,l.BlockedDate AS LicenseBlockedDate
                                                ,l.IPLastLogin AS LicenseIPLastLogin
                                                ,l.BlockedIP AS LicenseBlockedIP
							                    ,l.LicenseStatusId AS LicenseStatusId
							                    ,l.CreatedDate AS LicenseCreatedDate
                                            FROM 
                                                User u
                                                LEFT JOIN License l
                                                    ON l.UserId = u.Id
                                            WHERE 
                                                u.Email = @email AND
                                                u.IsDeleted = 0
                                            ORDER BY 
                                                l.CreatedDate 
                                            DESC;";

                        cmd.CommandText = sqlCmd;
                        cmd.Parameters.AddWithValue("email", email);

                        using (System.Data.SQLite.SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // The user fields come from the first row; later rows only add
                                // licences.
                                if (user == null)
                                {
                                    user = new User();
                                    user.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                                    user.Profile = (ProfileEnum)(dr["ProfileId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ProfileId"]));
                                    user.Username = dr["Username"] == DBNull.Value ? null : dr["Username"].ToString();
                                    user.FirstName = dr["FirstName"] == DBNull.Value ? null : dr["FirstName"].ToString();
                                    user.LastName = dr["LastName"] == DBNull.Value ? null : dr["LastName"].ToString();
                                    user.Email = dr["Email"] == DBNull.Value ? null : dr["Email"].ToString();
                                    user.PhoneNumber = dr["PhoneNumber"] == DBNull.Value ? null : dr["PhoneNumber"].ToString();
                                    user.Enterprise = dr["Enterprise"] == DBNull.Value ? null : dr["Enterprise"].ToString();
                                    user.Status = (StatusUserEnum)(dr["Status"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Status"].ToString()));
                                    user.IsBlockedByPassword = dr["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(dr["IsBlockedByPassword"].ToString());
                                    user.License = new List<License>();
                                }
                                int licenseId = dr["LicenseId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseId"]);
                                if (licenseId > 0)
                                {
                                    var license = new License();
                                    license.Id = licenseId;
                                    if (dr["LicenseStartDate"] != DBNull.Value)
                                    {
                                        license.StartDate = Convert.ToDateTime(dr["LicenseStartDate"].ToString());
                                    }
                                    if (dr["LicenseFinishDate"] != DBNull.Value)
                                    {
                                        license.FinishDate = Convert.ToDateTime(dr["LicenseFinishDate"].ToString());
                                    }
                                    if (dr["LicenseLastLogin"] != DBNull.Value)
                                    {
                                        license.LastLogin = Convert.ToDateTime(dr["LicenseLastLogin"].ToString());
                                    }
                                    if (dr["LicenseCreatedDate"] != DBNull.Value)
                                    {
                                        license.CreatedDate = Convert.ToDateTime(dr["LicenseCreatedDate"].ToString());
                                    }
                                    if (dr["LicenseBlockedDate"] != DBNull.Value)
                                    {
                                        license.BlockedDate = Convert.ToDateTime(dr["LicenseBlockedDate"].ToString());
                                    }
                                    license.LoginSerialNumber = dr["LicenseLoginSerialNumber"] == DBNull.Value ? null : dr["LicenseLoginSerialNumber"].ToString();
                                    license.BlockedSerialNumber = dr["LicenseBlockedSerialNumber"] == DBNull.Value ? null : dr["LicenseBlockedSerialNumber"].ToString();
                                    license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)(dr["LicenseStatusId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["LicenseStatusId"].ToString()));
                                    license.IPLastLogin = dr["LicenseIPLastLogin"] == DBNull.Value ? null : dr["LicenseIPLastLogin"].ToString();
                                    license.BlockedIP = dr["LicenseBlockedIP"] == DBNull.Value ? null : dr["LicenseBlockedIP"].ToString();

                                    // The newest licence, by CreatedDate, becomes CurrentLicense.
                                    if (user.CurrentLicense == null)
                                    {
                                        user.CurrentLicense = license;
                                    }

                                    user.License.Add(license);
                                }
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
                // Null when no non-deleted user has this email.
                return user;
            }
        }

        /// <summary>
        /// Soft delete: the row stays and IsDeleted becomes 1, so the lookups that filter on
        /// IsDeleted = 0 stop returning it. GetLastLoginActive and GetLastCultureName do not filter
        /// on the flag. Calling this again, or for a missing Id, changes nothing.
        /// </summary>
        public void Delete(int id)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // Licence and history rows of the user are left untouched.
                        var sqlCmd = @"UPDATE User SET IsDeleted = 1 WHERE Id = @id";

                        cmd.CommandText = sqlCmd;
                        cmd.Parameters.AddWithValue("id", id);

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
        }


        #region Manage 

        /// <summary>
        /// Changes the password only when oldPassword equals the stored one, and in that case also
        /// clears IsSystemPassword. A wrong old password updates zero rows without any error, and
        /// the caller gets no sign of either outcome.
        /// </summary>
        public void UpdatePassword(int id, string oldPassword, string newPassword)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // The lowercase isSystemPassword still names the IsSystemPassword column,
                        // because SQLite column names are case-insensitive.
                        var sqlCmd = @"UPDATE User SET
                                                Password = @newPassword,
                                                isSystemPassword = 0
                                            WHERE Id = @id
                                                AND Password = @oldPassword;";

                        cmd.CommandText = sqlCmd;
                        cmd.Parameters.AddWithValue("id", id);
                        cmd.Parameters.AddWithValue("oldPassword", oldPassword);
                        cmd.Parameters.AddWithValue("newPassword", newPassword);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (System.Data.Common.DbException ex)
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
        /// Sets the password without checking the old one and leaves IsSystemPassword unchanged;
        /// deleted users are skipped.
        /// </summary>
        public void UpdatePassword(int id, string newPassword)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        var sqlCmd = @"UPDATE User SET
                                                Password = @newPassword 
                                            WHERE Id = @id
                                                AND IsDeleted = 0";

                        cmd.CommandText = sqlCmd;
                        cmd.Parameters.AddWithValue("id", id);
                        cmd.Parameters.AddWithValue("newPassword", newPassword);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (System.Data.Common.DbException ex)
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
        /// Returns the user behind the licence with the most recent LastLogin among users not
        /// blocked by password, limited to licences in licenseStatus unless that is NotDefined. The
        /// INNER JOIN means users without a licence are never returned. Null comes back when no row
        /// qualifies.
        /// </summary>
        public User GetLastLoginActive(LicenseStatusTypeEnum licenseStatus)
        {
            User user = null;
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // The WHERE clause is built in pieces: the status test ends in AND, so the
                        // IsBlockedByPassword test completes it. With NotDefined the clause reads
                        // WHERE u.IsBlockedByPassword = 0 followed by the ORDER BY, and otherwise
                        // the licence status test comes first.
                        var sqlCmd = new StringBuilder();
                        sqlCmd.Append(@"SELECT
                                                u.Id 
                                                ,u.ProfileId
                                                ,u.Username
                                                ,u.FirstName
                                                ,u.LastName
                                                ,u.Password
                                                ,u.Email    
                                                ,u.PhoneNumber
                                                ,u.Enterprise
                                                ,u.Status
                                                ,u.IsBlockedByPassword
                                                ,l.LastLogin
                                            FROM User u
                                            INNER JOIN License l
                                                ON u.Id = l.UserId
                                            WHERE ");
                        if (licenseStatus != LicenseStatusTypeEnum.NotDefined)
                        {
                            sqlCmd.Append(" l.LicenseStatusId = @licenseStatus AND ");
                        }
                        sqlCmd.Append("   u.IsBlockedByPassword = 0 ");
                        // Under DESC, SQLite puts NULL LastLogin values last, so a licence never
                        // logged into is picked only when no other row qualifies.
                        sqlCmd.Append("  ORDER BY l.LastLogin DESC LIMIT 1");

                        cmd.CommandText = sqlCmd.ToString();
                        // The parameter is added under the same condition as its placeholder, so
                        // both conditions must change together.
                        if (licenseStatus != LicenseStatusTypeEnum.NotDefined)
                        {
                            cmd.Parameters.AddWithValue("licenseStatus", licenseStatus);
                        }

                        using (System.Data.SQLite.SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // LIMIT 1 gives at most one row; the null check keeps the mapping
                                // to a single pass.
                                if (user == null)
                                {
                                    user = new User();
                                    user.Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Id"]);
                                    user.Profile = (ProfileEnum)(dr["ProfileId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ProfileId"]));
                                    user.Username = dr["Username"] == DBNull.Value ? null : dr["Username"].ToString();
                                    user.Password = dr["Password"] == DBNull.Value ? null : dr["Password"].ToString();
                                    user.FirstName = dr["FirstName"] == DBNull.Value ? null : dr["FirstName"].ToString();
                                    user.LastName = dr["LastName"] == DBNull.Value ? null : dr["LastName"].ToString();
                                    user.Email = dr["Email"] == DBNull.Value ? null : dr["Email"].ToString();
                                    user.PhoneNumber = dr["PhoneNumber"] == DBNull.Value ? null : dr["PhoneNumber"].ToString();
                                    user.Enterprise = dr["Enterprise"] == DBNull.Value ? null : dr["Enterprise"].ToString();
                                    user.Status = (StatusUserEnum)(dr["Status"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Status"].ToString()));
                                    user.IsBlockedByPassword = dr["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(dr["IsBlockedByPassword"].ToString());
                                    user.License = new List<License>();

                                    // The attached License holds only LastLogin; its Id and other
                                    // fields stay at their defaults, and it is added to License
                                    // without setting CurrentLicense.
                                    License license = new Domain.Models.License();
                                    if (dr["LastLogin"] != DBNull.Value)
                                    {
                                        // Converted straight from the column value rather than
                                        // from its text as in the other methods, so the provider
                                        // must return a value that Convert.ToDateTime accepts.
                                        license.LastLogin = Convert.ToDateTime(dr["LastLogin"]);
                                    }

                                    user.License.Add(license);
                                }
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            return user;
        }

        #endregion

        /// <summary>
        /// Stores cultureId in LanguageID for a non-deleted user. GetLastCultureName joins Language
        /// on this same column, written there as LanguageId, since SQLite ignores letter case in
        /// column names.
        /// </summary>
        public void UpdateLanguage(int userId, int cultureId)
        {
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        var sqlCmd = @"UPDATE User SET
                                                        LanguageID = @cultureId                                                       
                                                        WHERE Id = @id
                                                        AND IsDeleted = 0";

                        cmd.CommandText = sqlCmd;
                        cmd.Parameters.AddWithValue("id", userId);
                        cmd.Parameters.AddWithValue("cultureId", cultureId);

                        cmd.ExecuteNonQuery();
                    }
                }
                catch (System.Data.Common.DbException ex)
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
        /// Returns the CultureName of the language set on the user with the newest
        /// authentication-history entry, or an empty string when no row qualifies. The inner joins
        /// exclude users with no history entry, and users whose LanguageId has no matching Language
        /// row. Deleted users are not filtered out.
        /// </summary>
        public string GetLastCultureName()
        {
            // Empty string is the result when the query finds no row.
            string cultureName = string.Empty;
            using (var conn = new System.Data.SQLite.SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        var sqlCmd = @"Select CultureName 
                                                            from User u     
                                                            inner join HistoryUserAuthenticated hua 
                                                                on u.id = hua.UserId 
                                                            inner join Language l 
                                                                on l.id = u.LanguageId 
                                                            order by hua.AuthenticatedDate desc 
                                                            limit 1";

                        cmd.CommandText = sqlCmd;
                        cmd.ExecuteNonQuery();

                        using (System.Data.SQLite.SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                // A NULL CultureName reads as DBNull, whose ToString is the empty
                                // string, so it also yields an empty result.
                                cultureName = dr["CultureName"].ToString();
                            }
                        }
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            // The caller cannot tell a missing row from an empty CultureName, since both give an
            // empty string.
            return cultureName;
        }

        #endregion
    }
}
