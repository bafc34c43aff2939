/*
 * Stores and loads user accounts in SQL Server through ADO.NET. Each implemented method opens its
 * own SqlConnection, runs one parameterised statement and maps reader columns onto User, License
 * and Backup models. Most reads join a user to their newest License row and newest
 * UserPasswordHistory row, so one result row carries the account, its current licence and its
 * password flags; GetById instead keeps every licence. Create and both UpdatePassword overloads
 * share an open transaction with the injected password-history repository, so the user row and its
 * history row commit or roll back together. Deletion only sets IsDeleted, and every read and
 * update here filters on IsDeleted = 0.
 */
using Microsoft.SqlServer.Server;
using Newtonsoft.Json.Linq;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository.Implementation.SQLite;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// The connection name, GetConnectionString and CloseResources used by every method come from
    /// SQLServerBaseRepository. The methods keep no state between calls apart from the injected
    /// history repository.
    /// </summary>
    public class UserRepository : SQLServerBaseRepository, IUserRepository
    {
        /// <summary>
        /// Receives the already open connection and transaction from Create and both UpdatePassword
        /// overloads. Its history writes therefore commit or roll back together with the password
        /// change.
        /// </summary>
        private readonly IUserPasswordHistoryRepository _userPasswordHistoryRepository;

        /// <summary>
        /// The history repository is the only dependency. The parameterless base constructor runs
        /// first.
        /// </summary>
        public UserRepository(
            IUserPasswordHistoryRepository userPasswordHistoryRepository
        )
            : base()
        {
            _userPasswordHistoryRepository = userPasswordHistoryRepository;
        }

        /// <summary>
        /// Looks up a non-deleted user whose username matches exactly, including case, and whose
        /// ProfileId is in the given list. It returns the stored Password, the attempt counter, the
        /// block flag, the newest password-history flag and date, and the newest licence by
        /// CreatedDate, including its lifetime fields. Returns null when no row matches.
        /// </summary>
        public User Authenticate(string username, string password, int[] profile)
        {
            // Stays null unless the reader yields at least one row.
            User result = null;

            // The using block disposes the connection even when the catch rethrows. The finally
            // block runs CloseResources before that disposal.
            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    // Open sits inside the try, so a failure to connect is also reported as
                    // RepositoryException.
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // This is the fallback list for the IN clause. With a null or empty
                        // profile array the filter becomes ProfileId in (0), so only users stored
                        // with profile 0 can match.
                        string profilePrarams = "0";

                        if (profile != null && profile.Count() > 0)
                        {
                            // One placeholder per profile value lets the IN list change length
                            // while every value still travels as a SQL parameter. For profile {2,
                            // 5} the loop adds @id0 bound to 2 and @id1 bound to 5.
                            var mappedParameters = new string[profile.Count()];

                            for (var i = 0; i < profile.Count(); i++)
                            {
                                mappedParameters[i] = String.Format("@id{0}", i);
                                command.Parameters.AddWithValue(mappedParameters[i], profile[i]);
                            }

                            // For the example above the joined text is "@id0,@id1", which gives
                            // ProfileId in (@id0,@id1) after formatting.
                            profilePrarams = string.Join(",", mappedParameters);
                        }

                        // Only the placeholder list is formatted into the SQL text, and the
                        // username is bound separately. The License join keeps the row with the
                        // latest CreatedDate, and the UserPasswordHistory join keeps the row with
                        // the latest LastUpdate, so each user yields one row unless those
                        // timestamps tie. COLLATE makes the username comparison case- and
                        // accent-sensitive whatever the column's default collation is.
                        var commandString = string.Format(
                                                    @"SELECT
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
								                            ,uph.IsSystemPassword AS IsSystemPassword
                                                            ,uph.LastUpdate AS PasswordLastUpdate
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
                                                            dbo.[User] u
								                            LEFT JOIN dbo.[License] l
									                            ON l.UserId = u.Id 
									                            AND l.Id = (SELECT TOP 1 Id FROM License WHERE UserId = u.Id ORDER BY CreatedDate DESC)
								                            LEFT JOIN dbo.[UserPasswordHistory] uph 
									                            ON uph.UserId = u.Id 
									                            AND uph.LastUpdate = (SELECT TOP 1 LastUpdate FROM dbo.[UserPasswordHistory] WHERE UserId = u.Id ORDER BY LastUpdate DESC)
                                                        WHERE 
                                                            u.Username = @username COLLATE SQL_Latin1_General_CP1_CS_AS AND 
                                                            u.ProfileId in ({0}) AND
                                                            u.IsDeleted = 0", profilePrarams);

                        command.CommandText = commandString;

                        // SqlClient matches parameters by name, so adding this after the @idN
                        // parameters does not matter.
                        command.Parameters.AddWithValue("username", username);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Each row rebuilds result from scratch, so if several rows match, the
                            // last one read is returned.
                            while (reader.Read())
                            {
                                result = new User();
                                // NULL columns fall back to 0, null or false throughout. Enum
                                // columns fall back to the enum value whose number is 0.
                                result.Id = (reader["Id"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["Id"]);
                                result.AttemptAccessQuantity = (reader["AttemptAccessQuantity"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["AttemptAccessQuantity"]);
                                result.Profile = (reader["ProfileId"] == DBNull.Value) ? (ProfileEnum)0 : (ProfileEnum)Convert.ToInt32(reader["ProfileId"]);
                                result.Username = (reader["Username"] == DBNull.Value) ? null : reader["Username"].ToString();
                                // The stored Password is returned as read from the column, with no
                                // transformation here.
                                result.Password = (reader["Password"] == DBNull.Value) ? null : reader["Password"].ToString();
                                result.FirstName = (reader["FirstName"] == DBNull.Value) ? null : reader["FirstName"].ToString();
                                result.LastName = (reader["LastName"] == DBNull.Value) ? null : reader["LastName"].ToString();
                                result.Email = (reader["Email"] == DBNull.Value) ? null : reader["Email"].ToString();
                                result.PhoneNumber = (reader["PhoneNumber"] == DBNull.Value) ? null : reader["PhoneNumber"].ToString();
                                result.Enterprise = (reader["Enterprise"] == DBNull.Value) ? null : reader["Enterprise"].ToString();
                                // Status is read as text and parsed back to an int before the cast
                                // to StatusUserEnum.
                                result.Status = (reader["Status"] == DBNull.Value) ? (StatusUserEnum)0 : (StatusUserEnum)Convert.ToInt32(reader["Status"].ToString());

                                // Bit columns come back as bool, and Convert.ToBoolean parses
                                // their "True"/"False" text. NULL reads as false, including the
                                // case of a user with no password-history row.
                                result.IsSystemPassword = (reader["IsSystemPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsSystemPassword"].ToString()));
                                result.IsBlockedByPassword = (reader["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsBlockedByPassword"].ToString()));

                                if (reader["PasswordLastUpdate"] != DBNull.Value)
                                {
                                    // Left unassigned when the user has no password-history row.
                                    // Only this overload reads PasswordLastUpdate.
                                    result.PasswordLastUpdate = Convert.ToDateTime(reader["PasswordLastUpdate"].ToString());
                                }

                                // A user without a licence gets NULL LicenseId from the LEFT JOIN,
                                // which maps to 0 here. The block below is then skipped and
                                // CurrentLicense stays unset.
                                var idLicense = (reader["LicenseId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["LicenseId"]);

                                if (idLicense > 0)
                                {
                                    var license = new License();
                                    license.Id = idLicense;

                                    // Each date is copied only when present, so absent dates keep
                                    // whatever the License constructor leaves.
                                    if (reader["LicenseStartDate"] != DBNull.Value)
                                    {
                                        license.StartDate = Convert.ToDateTime(reader["LicenseStartDate"].ToString());
                                    }

                                    if (reader["LicenseFinishDate"] != DBNull.Value)
                                    {
                                        license.FinishDate = Convert.ToDateTime(reader["LicenseFinishDate"].ToString());
                                    }

                                    if (reader["LicenseLastLogin"] != DBNull.Value)
                                    {
                                        license.LastLogin = Convert.ToDateTime(reader["LicenseLastLogin"].ToString());
                                    }

                                    if (reader["LicenseCreatedDate"] != DBNull.Value)
                                    {
                                        license.CreatedDate = Convert.ToDateTime(reader["LicenseCreatedDate"].ToString());
                                    }

                                    if (reader["LicenseBlockedDate"] != DBNull.Value)
                                    {
                                        license.BlockedDate = Convert.ToDateTime(reader["LicenseBlockedDate"].ToString());
                                    }

                                    // Text columns map NULL to null and otherwise take the value's
                                    // string form.
                                    license.LoginSerialNumber = (reader["LicenseLoginSerialNumber"] == DBNull.Value) ? null : reader["LicenseLoginSerialNumber"].ToString();
                                    license.BlockedSerialNumber = (reader["LicenseBlockedSerialNumber"] == DBNull.Value) ? null : reader["LicenseBlockedSerialNumber"].ToString();
                                    license.IPLastLogin = (reader["LicenseIPLastLogin"] == DBNull.Value) ? null : reader["LicenseIPLastLogin"].ToString();
                                    license.BlockedIP = (reader["LicenseBlockedIP"] == DBNull.Value) ? null : reader["LicenseBlockedIP"].ToString();
                                    // LicenseStatusId is cast to the enum by its numeric value.
                                    // List maps it differently, by position in the enum's name
                                    // list.
                                    license.LicenseStatusTypeEnum = (reader["LicenseStatusId"] == DBNull.Value) ? (LicenseStatusTypeEnum)0 : (LicenseStatusTypeEnum)Convert.ToInt32(reader["LicenseStatusId"].ToString());
                                    // LifeTime and LifeTimeClock are read only by this overload.
                                    // The other readers leave them unset.
                                    license.LifeTime = (reader["LicenseLifeTime"] == DBNull.Value) ? null : reader["LicenseLifeTime"].ToString();
                                    license.LifeTimeClock = (reader["LicenseLifeTimeClock"] == DBNull.Value) ? null : reader["LicenseLifeTimeClock"].ToString();

                                    // CurrentLicense is assigned only when a licence row was
                                    // joined.
                                    result.CurrentLicense = license;
                                }
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // SqlException derives from DbException, so any database error, including a
                    // failed Open, is rethrown as RepositoryException. The original exception is
                    // kept as the inner exception.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs on success and on failure alike.
                    CloseResources(connection);
                }
            }

            return result;
        }

        /// <summary>
        /// Matches username and stored password exactly as passed, with no profile filter, and
        /// returns the account with its newest licence. It reads neither the attempt counter nor
        /// the password-history data, so AttemptAccessQuantity, IsSystemPassword and
        /// PasswordLastUpdate stay at their defaults. Returns null when no row matches.
        /// </summary>
        public User Authenticate(string username, string password)
        {
            User result = null;

            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // There is no COLLATE clause here, so the username and password
                        // comparisons use the columns' own collation. Only the licence row with
                        // the latest CreatedDate is joined.
                        var commandString = @"SELECT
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
                                                dbo.[User] u
                                                LEFT JOIN dbo.[License] l
									                ON l.UserId = u.Id 
									                AND l.Id = (SELECT TOP 1 Id FROM License WHERE UserId = u.Id ORDER BY CreatedDate DESC)
                                            WHERE 
                                                u.Password = @password AND 
                                                u.Username = @username AND
                                                u.IsDeleted = 0;";

                        command.CommandText = commandString;

                        // The password is compared as given, so it must be in the same form as the
                        // stored column value for a match.
                        command.Parameters.AddWithValue("username", username);
                        command.Parameters.AddWithValue("password", password);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // As in the profile overload, the last matching row wins.
                            while (reader.Read())
                            {
                                result = new User();
                                result.Id = (reader["Id"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["Id"]);
                                result.Profile = (reader["ProfileId"] == DBNull.Value) ? (ProfileEnum)0 : (ProfileEnum)Convert.ToInt32(reader["ProfileId"]);
                                result.Username = (reader["Username"] == DBNull.Value) ? null : reader["Username"].ToString();
                                // The stored Password is copied back onto the result along with
                                // the profile and contact fields.
                                result.Password = (reader["Password"] == DBNull.Value) ? null : reader["Password"].ToString();
                                result.FirstName = (reader["FirstName"] == DBNull.Value) ? null : reader["FirstName"].ToString();
                                result.LastName = (reader["LastName"] == DBNull.Value) ? null : reader["LastName"].ToString();
                                result.Email = (reader["Email"] == DBNull.Value) ? null : reader["Email"].ToString();
                                result.PhoneNumber = (reader["PhoneNumber"] == DBNull.Value) ? null : reader["PhoneNumber"].ToString();
                                result.Enterprise = (reader["Enterprise"] == DBNull.Value) ? null : reader["Enterprise"].ToString();
                                result.Status = (reader["Status"] == DBNull.Value) ? (StatusUserEnum)0 : (StatusUserEnum)Convert.ToInt32(reader["Status"].ToString());
                                // A NULL block flag is read as not blocked.
                                result.IsBlockedByPassword = (reader["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsBlockedByPassword"].ToString()));

                                // A NULL LicenseId means the user has no licence, and mapping it
                                // to 0 skips the block below.
                                var idLicense = (reader["LicenseId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["LicenseId"]);

                                if (idLicense > 0)
                                {
                                    var license = new License();
                                    license.Id = idLicense;

                                    if (reader["LicenseStartDate"] != DBNull.Value)
                                    {
                                        license.StartDate = Convert.ToDateTime(reader["LicenseStartDate"].ToString());
                                    }

                                    if (reader["LicenseFinishDate"] != DBNull.Value)
                                    {
                                        license.FinishDate = Convert.ToDateTime(reader["LicenseFinishDate"].ToString());
                                    }

                                    if (reader["LicenseLastLogin"] != DBNull.Value)
                                    {
                                        license.LastLogin = Convert.ToDateTime(reader["LicenseLastLogin"].ToString());
                                    }

                                    if (reader["LicenseCreatedDate"] != DBNull.Value)
                                    {
                                        license.CreatedDate = Convert.ToDateTime(reader["LicenseCreatedDate"].ToString());
                                    }

                                    if (reader["LicenseBlockedDate"] != DBNull.Value)
                                    {
                                        license.BlockedDate = Convert.ToDateTime(reader["LicenseBlockedDate"].ToString());
                                    }

                                    license.LoginSerialNumber = (reader["LicenseLoginSerialNumber"] == DBNull.Value) ? null : reader["LicenseLoginSerialNumber"].ToString();
                                    license.BlockedSerialNumber = (reader["LicenseBlockedSerialNumber"] == DBNull.Value) ? null : reader["LicenseBlockedSerialNumber"].ToString();
                                    // Unlike the profile overload, this block does not read
                                    // LifeTime or LifeTimeClock.
                                    license.LicenseStatusTypeEnum = (reader["LicenseStatusId"] == DBNull.Value) ? (LicenseStatusTypeEnum)0 : (LicenseStatusTypeEnum)Convert.ToInt32(reader["LicenseStatusId"].ToString());
                                    license.IPLastLogin = (reader["LicenseIPLastLogin"] == DBNull.Value) ? null : reader["LicenseIPLastLogin"].ToString();
                                    license.BlockedIP = (reader["LicenseBlockedIP"] == DBNull.Value) ? null : reader["LicenseBlockedIP"].ToString();
                                    result.CurrentLicense = license;
                                }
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
                    CloseResources(connection);
                }
            }

            return result;
        }
        /// <summary>
        /// Inserts a new user and its first password-history entry in one transaction, and writes
        /// the generated identity back to user.Id. A SqlException from either write rolls the
        /// transaction back. A unique-key violation then surfaces as
        /// DuplicateKeyRepositoryException, and any other SQL error becomes RepositoryException.
        /// </summary>
        public void Create(User user)
        {
            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    // The transaction spans the insert and the history call, so a failed history
                    // write leaves no new user row behind.
                    using (var transaction = connection.BeginTransaction())
                    {
                        using (var command = connection.CreateCommand())
                        {
                            try
                            {
                                // SCOPE_IDENTITY returns the identity produced by this INSERT in
                                // this scope, not one produced by a trigger. Its value comes back
                                // as numeric, hence the Convert.ToInt32 below.
                                var commandString = @"INSERT INTO dbo.[User] 
                                                (Username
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
                                                ,IsBlockedByPassword)
                                            VALUES
                                                (@username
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
                                                ,@isBlockedByPassword);
                                            SELECT SCOPE_IDENTITY();";

                                command.CommandText = commandString;

                                // Every value is bound as a parameter. Null strings on the model
                                // are passed to AddWithValue as they are.
                                command.Parameters.AddWithValue("username", user.Username);
                                command.Parameters.AddWithValue("password", user.Password);
                                command.Parameters.AddWithValue("firstName", user.FirstName);
                                command.Parameters.AddWithValue("lastName", user.LastName);
                                command.Parameters.AddWithValue("email", user.Email);
                                command.Parameters.AddWithValue("phoneNumber", user.PhoneNumber);
                                command.Parameters.AddWithValue("enterprise", user.Enterprise);
                                // Enums are stored as their int values, which matches the casts
                                // used when ProfileId and Status are read.
                                command.Parameters.AddWithValue("profileId", (int)user.Profile);
                                command.Parameters.AddWithValue("status", (int)user.Status);
                                command.Parameters.AddWithValue("attemptAccessQuantity", user.AttemptAccessQuantity);

                                // IsDeleted is taken from the model rather than forced to 0, so
                                // the caller decides the initial soft-delete state.
                                command.Parameters.AddWithValue("isDeleted", user.IsDeleted);

                                command.Parameters.AddWithValue("isBlockedByPassword", user.IsBlockedByPassword);

                                // A command on a connection with a pending local transaction must
                                // be enlisted in it. Without this line, SqlClient throws
                                // InvalidOperationException on execute.
                                command.Transaction = transaction;

                                // This must run before the history call, which needs the new id.
                                user.Id = Convert.ToInt32(command.ExecuteScalar());

                                // Passes the same connection and transaction so the history row
                                // joins this unit of work. The third argument is true here and in
                                // UpdatePassword(userId, password), but false in the old/new
                                // overload.
                                _userPasswordHistoryRepository.PasswordHistory(user.Id, user.Password, true, connection, transaction);

                                // Commits only after both the insert and the history write have
                                // succeeded.
                                transaction.Commit();
                            }
                            catch (SqlException err)
                            {
                                // Only SqlException triggers this explicit rollback, and the
                                // rethrow lets the outer catch classify the error. Other exception
                                // types leave the uncommitted transaction to roll back when its
                                // using block disposes it.
                                transaction.Rollback();
                                throw err;
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // 2627 is SQL Server's error for a violated PRIMARY KEY or UNIQUE constraint,
                    // raised here when the insert repeats an existing key value.
                    if (ex.Number == 2627)
                    {
                        throw new DuplicateKeyRepositoryException(ex.Message, ex);
                    }

                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs after any rollback and rethrow, and also after a successful commit.
                    CloseResources(connection);
                }
            }
        }

        /// <summary>
        /// Soft-deletes the user by setting IsDeleted = 1. The row stays in the table, but every
        /// read in this class ignores it and Update no longer matches it. An unknown id updates
        /// nothing and raises no error.
        /// </summary>
        public void Delete(int id)
        {
            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // Calling this on an already deleted user just sets the flag again.
                        var commandString = "UPDATE dbo.[User] SET IsDeleted = 1 WHERE Id = @id";

                        command.CommandText = commandString;

                        command.Parameters.AddWithValue("id", id);

                        command.ExecuteNonQuery();
                    }
                }
                catch (DbException ex)
                {
                    // Errors are wrapped in RepositoryException without the duplicate-key
                    // distinction the write methods make.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(connection);
                }
            }
        }

        /// <summary>
        /// Loads one non-deleted user with all of their licences, newest first, plus
        /// customer-backup details and the latest IsSystemPassword flag. The License join is not
        /// limited to one row, so the query returns one row per licence and backup combination, and
        /// the loop folds them into a single User. Returns null when the id is unknown or deleted.
        /// </summary>
        public User GetById(int id)
        {
            User result = null;

            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // No Password column is read. ORDER BY l.CreatedDate DESC puts the newest
                        // licence first, and the loop relies on that to choose CurrentLicense. A
                        // user without licences still yields one row with NULL licence columns.
                        var commandString = @"SELECT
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
                                                ,l.UserCreatedId AS LicenseUserCreatedId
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
                                                ,cb.Id as IdBackup
								                ,cb.LastUpdate as LastBackup
                                                ,uph.IsSystemPassword AS IsSystemPassword
                                            FROM 
                                                dbo.[User] u
                                                LEFT JOIN dbo.[License] l
                                                    ON l.UserId = u.Id
                                                LEFT JOIN dbo.[UserPasswordHistory] uph 
													ON uph.UserId = u.Id 
													AND uph.LastUpdate = (SELECT TOP 1 LastUpdate FROM dbo.[UserPasswordHistory] WHERE UserId = u.Id ORDER BY LastUpdate DESC)
                                                LEFT JOIN dbo.[CustomerBackup] cb
    							                    on cb.UserId = u.Id
                                            WHERE 
                                                u.Id = @id AND
                                                u.IsDeleted = 0
                                            ORDER BY
                                                l.CreatedDate
                                            DESC";

                        command.CommandText = commandString;

                        command.Parameters.AddWithValue("id", id);

                        // The loop folds every row for the user into one User object.
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // User fields are taken from the first row only. Later rows
                                // contribute only licences and backup data.
                                if (result == null)
                                {
                                    result = new User();
                                    result.Id = (reader["Id"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["Id"]);
                                    result.Profile = (reader["ProfileId"] == DBNull.Value) ? (ProfileEnum)0 : (ProfileEnum)Convert.ToInt32(reader["ProfileId"]);
                                    result.Username = (reader["Username"] == DBNull.Value) ? null : reader["Username"].ToString();
                                    result.FirstName = (reader["FirstName"] == DBNull.Value) ? null : reader["FirstName"].ToString();
                                    result.LastName = (reader["LastName"] == DBNull.Value) ? null : reader["LastName"].ToString();
                                    result.Email = (reader["Email"] == DBNull.Value) ? null : reader["Email"].ToString();
                                    result.PhoneNumber = (reader["PhoneNumber"] == DBNull.Value) ? null : reader["PhoneNumber"].ToString();
                                    result.Enterprise = (reader["Enterprise"] == DBNull.Value) ? null : reader["Enterprise"].ToString();
                                    result.Status = (reader["Status"] == DBNull.Value) ? (StatusUserEnum)0 : (StatusUserEnum)Convert.ToInt32(reader["Status"].ToString());
                                    result.IsBlockedByPassword = (reader["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsBlockedByPassword"].ToString()));
                                    // IsSystemPassword comes from the newest password-history row;
                                    // a user with no history reads as false.
                                    result.IsSystemPassword = (reader["IsSystemPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsSystemPassword"].ToString()));

                                    // The list is created even when the user has no licence, so
                                    // callers get an empty list rather than null.
                                    result.License = new List<License>();
                                }

                                // NULL licence columns on a licence-less user map to 0 and skip
                                // the licence block.
                                var idLicense = (reader["LicenseId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["LicenseId"]);

                                if (idLicense > 0)
                                {
                                    var license = new License();
                                    license.Id = idLicense;

                                    if (reader["LicenseStartDate"] != DBNull.Value)
                                    {
                                        license.StartDate = Convert.ToDateTime(reader["LicenseStartDate"].ToString());
                                    }

                                    if (reader["LicenseFinishDate"] != DBNull.Value)
                                    {
                                        license.FinishDate = Convert.ToDateTime(reader["LicenseFinishDate"].ToString());
                                    }

                                    if (reader["LicenseLastLogin"] != DBNull.Value)
                                    {
                                        license.LastLogin = Convert.ToDateTime(reader["LicenseLastLogin"].ToString());
                                    }

                                    if (reader["LicenseCreatedDate"] != DBNull.Value)
                                    {
                                        license.CreatedDate = Convert.ToDateTime(reader["LicenseCreatedDate"].ToString());
                                    }

                                    if (reader["LicenseBlockedDate"] != DBNull.Value)
                                    {
                                        license.BlockedDate = Convert.ToDateTime(reader["LicenseBlockedDate"].ToString());
                                    }

                                    license.LoginSerialNumber = (reader["LicenseLoginSerialNumber"] == DBNull.Value) ? null : reader["LicenseLoginSerialNumber"].ToString();
                                    license.BlockedSerialNumber = (reader["LicenseBlockedSerialNumber"] == DBNull.Value) ? null : reader["LicenseBlockedSerialNumber"].ToString();
                                    license.LicenseStatusTypeEnum = (reader["LicenseStatusId"] == DBNull.Value) ? (LicenseStatusTypeEnum)0 : (LicenseStatusTypeEnum)Convert.ToInt32(reader["LicenseStatusId"].ToString());
                                    license.IPLastLogin = (reader["LicenseIPLastLogin"] == DBNull.Value) ? null : reader["LicenseIPLastLogin"].ToString();
                                    license.BlockedIP = (reader["LicenseBlockedIP"] == DBNull.Value) ? null : reader["LicenseBlockedIP"].ToString();

                                    // Because of the ORDER BY, the first licence seen is the
                                    // newest, and it becomes CurrentLicense. For example, with
                                    // licences created on two different days, the later one
                                    // arrives first and becomes CurrentLicense, and License holds
                                    // both, later one first.
                                    if (result.CurrentLicense == null)
                                        result.CurrentLicense = license;

                                    result.License.Add(license);
                                }

                                // Backup is replaced on every row that has one, so the value from
                                // the last row read is kept. Its type is always Customer because
                                // only CustomerBackup is joined.
                                if (reader["IdBackup"] != DBNull.Value)
                                {
                                    result.Backup = new Backup
                                    {
                                        Id = Convert.ToInt32(reader["IdBackup"]),
                                        LastUpdate = Convert.ToDateTime(reader["LastBackup"]),
                                        BackupTypeEnum = BackupTypeEnum.Customer
                                    };
                                }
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
                    CloseResources(connection);
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up a non-deleted user by username using the column's default collation. It returns
        /// profile, contact data, status, the block flag and the latest IsSystemPassword, but no
        /// password, attempt counter or licence. Returns null when nothing matches; with several
        /// matches, the last row read wins.
        /// </summary>
        public User GetByUsername(string username)
        {
            User result = null;

            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // The history join keeps only the row with the latest LastUpdate. A user
                        // with no history still returns one row, with IsSystemPassword NULL.
                        var commandString = @"SELECT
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
                                                ,uph.IsSystemPassword AS IsSystemPassword
                                            FROM 
                                                dbo.[User] u
                                                LEFT JOIN dbo.[UserPasswordHistory] uph 
													ON uph.UserId = u.Id 
													AND uph.LastUpdate = (SELECT TOP 1 LastUpdate FROM dbo.[UserPasswordHistory] WHERE UserId = u.Id ORDER BY LastUpdate DESC)
                                            WHERE 
                                                u.Username = @username AND
                                                u.IsDeleted = 0";

                        command.CommandText = commandString;

                        command.Parameters.AddWithValue("username", username);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result = new User();
                                result.Id = (reader["Id"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["Id"]);
                                result.Profile = (reader["ProfileId"] == DBNull.Value) ? (ProfileEnum)0 : (ProfileEnum)Convert.ToInt32(reader["ProfileId"]);
                                result.Username = (reader["Username"] == DBNull.Value) ? null : reader["Username"].ToString();
                                result.FirstName = (reader["FirstName"] == DBNull.Value) ? null : reader["FirstName"].ToString();
                                result.LastName = (reader["LastName"] == DBNull.Value) ? null : reader["LastName"].ToString();
                                result.Email = (reader["Email"] == DBNull.Value) ? null : reader["Email"].ToString();
                                result.PhoneNumber = (reader["PhoneNumber"] == DBNull.Value) ? null : reader["PhoneNumber"].ToString();
                                result.Enterprise = (reader["Enterprise"] == DBNull.Value) ? null : reader["Enterprise"].ToString();
                                result.Status = (reader["Status"] == DBNull.Value) ? (StatusUserEnum)0 : (StatusUserEnum)Convert.ToInt32(reader["Status"].ToString());
                                result.IsBlockedByPassword = (reader["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsBlockedByPassword"].ToString()));
                                // Reads as false when the user has no password-history row.
                                result.IsSystemPassword = (reader["IsSystemPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsSystemPassword"].ToString()));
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
                    CloseResources(connection);
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up a non-deleted user by email and returns the same shape as the profile-filtered
        /// Authenticate. That includes the stored Password, the attempt counter and the newest
        /// licence, but not PasswordLastUpdate or the licence lifetime fields. Returns null when no
        /// row matches; if several users share the email, the last row read is returned.
        /// </summary>
        public User GetByEmail(string email)
        {
            User result = null;

            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // The licence and history joins each keep only the newest row per user, so
                        // one user normally yields one row.
                        var commandString = @"SELECT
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
								                ,uph.IsSystemPassword AS IsSystemPassword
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
                                                dbo.[User] u
								                LEFT JOIN dbo.[License] l
									                ON l.UserId = u.Id 
									                AND l.Id = (SELECT TOP 1 Id FROM License WHERE UserId = u.Id ORDER BY CreatedDate DESC)
								                LEFT JOIN dbo.[UserPasswordHistory] uph 
									                ON uph.UserId = u.Id 
									                AND uph.LastUpdate = (SELECT TOP 1 LastUpdate FROM dbo.[UserPasswordHistory] WHERE UserId = u.Id ORDER BY LastUpdate DESC)
                                            WHERE 
                                                u.Email = @email AND 
                                                u.IsDeleted = 0";

                        command.CommandText = commandString;

                        // The email is compared with '=', not LIKE, so % or _ in the argument are
                        // matched literally.
                        command.Parameters.AddWithValue("email", email);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result = new User();
                                result.Id = (reader["Id"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["Id"]);
                                // The attempt counter is read here and in the profile
                                // Authenticate, but not by GetById, GetByUsername or List.
                                result.AttemptAccessQuantity = (reader["AttemptAccessQuantity"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["AttemptAccessQuantity"]);
                                result.Profile = (reader["ProfileId"] == DBNull.Value) ? (ProfileEnum)0 : (ProfileEnum)Convert.ToInt32(reader["ProfileId"]);
                                result.Username = (reader["Username"] == DBNull.Value) ? null : reader["Username"].ToString();
                                result.Password = (reader["Password"] == DBNull.Value) ? null : reader["Password"].ToString();
                                result.FirstName = (reader["FirstName"] == DBNull.Value) ? null : reader["FirstName"].ToString();
                                result.LastName = (reader["LastName"] == DBNull.Value) ? null : reader["LastName"].ToString();
                                result.Email = (reader["Email"] == DBNull.Value) ? null : reader["Email"].ToString();
                                result.PhoneNumber = (reader["PhoneNumber"] == DBNull.Value) ? null : reader["PhoneNumber"].ToString();
                                result.Enterprise = (reader["Enterprise"] == DBNull.Value) ? null : reader["Enterprise"].ToString();
                                result.Status = (reader["Status"] == DBNull.Value) ? (StatusUserEnum)0 : (StatusUserEnum)Convert.ToInt32(reader["Status"].ToString());
                                result.IsSystemPassword = (reader["IsSystemPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsSystemPassword"].ToString()));
                                result.IsBlockedByPassword = (reader["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsBlockedByPassword"].ToString()));

                                // A user without a licence leaves CurrentLicense unset.
                                var idLicense = (reader["LicenseId"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["LicenseId"]);

                                if (idLicense > 0)
                                {
                                    var license = new License();
                                    license.Id = idLicense;

                                    if (reader["LicenseStartDate"] != DBNull.Value)
                                    {
                                        license.StartDate = Convert.ToDateTime(reader["LicenseStartDate"].ToString());
                                    }

                                    if (reader["LicenseFinishDate"] != DBNull.Value)
                                    {
                                        license.FinishDate = Convert.ToDateTime(reader["LicenseFinishDate"].ToString());
                                    }

                                    if (reader["LicenseLastLogin"] != DBNull.Value)
                                    {
                                        license.LastLogin = Convert.ToDateTime(reader["LicenseLastLogin"].ToString());
                                    }

                                    if (reader["LicenseCreatedDate"] != DBNull.Value)
                                    {
                                        license.CreatedDate = Convert.ToDateTime(reader["LicenseCreatedDate"].ToString());
                                    }

                                    if (reader["LicenseBlockedDate"] != DBNull.Value)
                                    {
                                        license.BlockedDate = Convert.ToDateTime(reader["LicenseBlockedDate"].ToString());
                                    }

                                    license.LoginSerialNumber = (reader["LicenseLoginSerialNumber"] == DBNull.Value) ? null : reader["LicenseLoginSerialNumber"].ToString();
                                    license.BlockedSerialNumber = (reader["LicenseBlockedSerialNumber"] == DBNull.Value) ? null : reader["LicenseBlockedSerialNumber"].ToString();
                                    license.IPLastLogin = (reader["LicenseIPLastLogin"] == DBNull.Value) ? null : reader["LicenseIPLastLogin"].ToString();
                                    license.BlockedIP = (reader["LicenseBlockedIP"] == DBNull.Value) ? null : reader["LicenseBlockedIP"].ToString();
                                    license.LicenseStatusTypeEnum = (reader["LicenseStatusId"] == DBNull.Value) ? (LicenseStatusTypeEnum)0 : (LicenseStatusTypeEnum)Convert.ToInt32(reader["LicenseStatusId"].ToString());
                                    result.CurrentLicense = license;
                                }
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
                    CloseResources(connection);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns one page of non-deleted users whose username, names, email, phone, enterprise,
        /// status name or profile name contains search. Rows are numbered from 1 by FirstName then
        /// LastName. A page starts at row number start and holds at most offset rows, and each
        /// returned user carries TotalRows, the number of matching rows.
        /// </summary>
        public ICollection<User> List(int start, int offset, string search)
        {
            // The method returns an empty list, never null, when nothing matches.
            ICollection<User> result = new List<User>();

            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        // The INNER JOINs to Profile and UserStatus drop users whose ProfileId or
                        // Status has no matching row, and they supply the names searched by LIKE.
                        // The licence joined is the one with the highest Id, not the latest
                        // CreatedDate used by the other readers. offset is an int, so the text
                        // formatted into TOP is always a number.
                        var commandString = string.Format(
                                            @";WITH UserCTE AS (   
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
                                                    ,l.Id AS LicenseId
                                                    ,l.LastLogin AS LicenseLastLogin
                                                    ,l.LicenseStatusId
                                                    ,u.IsBlockedByPassword
                                                    ,cb.Id as IdBackup
								                    ,cb.LastUpdate as LastBackup
		                                            ,ROW_NUMBER() OVER(ORDER BY u.FirstName, LastName) as Number
		                                            ,COUNT(u.Username) as QTD
	                                            FROM 
                                                    dbo.[User] u 
                                                    INNER JOIN dbo.[Profile] p
                                                        ON p.Id = u.ProfileId
                                                    INNER JOIN dbo.[UserStatus] us
                                                        ON us.Id = u.Status
                                                    LEFT JOIN dbo.[License] l
                                                        ON l.UserId = u.Id And
								                        l.Id = (select Max(Id) from License where UserId = u.Id group by UserId)
                                                    LEFT JOIN dbo.[CustomerBackup] cb
    							                        on cb.UserId = u.Id
	                                            WHERE 
		                                            (u.Username LIKE @search
		                                            OR u.FirstName LIKE @search
		                                            OR u.LastName LIKE @search 
		                                            OR u.Email LIKE @search
		                                            OR u.PhoneNumber LIKE @search
                                                    OR u.Enterprise LIKE @search
		                                            OR us.Name LIKE @search
                                                    OR p.Name LIKE @search) AND
                                                    u.IsDeleted = 0 
	                                            GROUP BY 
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
                                                    ,l.Id
                                                    ,l.LastLogin
	                                                ,l.LicenseStatusId
                                                    ,cb.Id
								                    ,cb.LastUpdate
                                            ) 
                                            SELECT TOP {0} *, (SELECT TOP 1 Number FROM UserCTE ORDER BY Number DESC) AS TotalRows
                                            FROM UserCTE WHERE Number >= @int", offset);

                        // TotalRows is the highest Number in the CTE, which equals the count of
                        // matching rows because ROW_NUMBER has no gaps. For example, with 25
                        // matches, start = 11 and offset = 10 return rows 11 to 20, each with
                        // TotalRows 25. start = 21 returns rows 21 to 25.
                        command.CommandText = commandString;

                        // The search text is wrapped as %search% for a contains match, and % or _
                        // inside it keep their LIKE meaning. A null or empty search gives '%%',
                        // which matches every user where at least one searched column is non-NULL.
                        command.Parameters.AddWithValue("search", string.Format("%{0}%", search));
                        // start is compared with the 1-based Number, so the first page needs start
                        // = 1; start = 0 or below returns the same rows as 1.
                        command.Parameters.AddWithValue("int", start);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                User user = new User();
                                user.Id = (reader["Id"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["Id"]);
                                user.Profile = (reader["ProfileId"] == DBNull.Value) ? (ProfileEnum)0 : (ProfileEnum)Convert.ToInt32(reader["ProfileId"]);
                                user.Username = (reader["Username"] == DBNull.Value) ? null : reader["Username"].ToString();
                                user.FirstName = (reader["FirstName"] == DBNull.Value) ? null : reader["FirstName"].ToString();
                                user.LastName = (reader["LastName"] == DBNull.Value) ? null : reader["LastName"].ToString();
                                user.Email = (reader["Email"] == DBNull.Value) ? null : reader["Email"].ToString();
                                user.PhoneNumber = (reader["PhoneNumber"] == DBNull.Value) ? null : reader["PhoneNumber"].ToString();
                                user.Enterprise = (reader["Enterprise"] == DBNull.Value) ? null : reader["Enterprise"].ToString();
                                // Number and TotalRows are copied onto every user, so the caller
                                // gets the page position and the total without another query.
                                user.Number = (reader["Number"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["Number"].ToString());
                                user.TotalRows = (reader["TotalRows"] == DBNull.Value) ? 0 : Convert.ToInt32(reader["TotalRows"].ToString());
                                user.Status = (reader["Status"] == DBNull.Value) ? (StatusUserEnum)0 : (StatusUserEnum)Convert.ToInt32(reader["Status"].ToString());
                                user.IsBlockedByPassword = (reader["IsBlockedByPassword"] != DBNull.Value && Convert.ToBoolean(reader["IsBlockedByPassword"].ToString()));

                                // Only the licence Id, status and LastLogin are read here. Other
                                // licence fields stay unset.
                                if (reader["LicenseId"] != DBNull.Value)
                                {
                                    License license = new License();
                                    license.Id = Convert.ToInt32(reader["LicenseId"]);

                                    if (reader["LicenseStatusId"] != DBNull.Value)
                                    {
                                        // The status id is used as an index into the enum's names
                                        // in declaration order, and that name is then parsed back
                                        // to a value. For an enum declared as A, B, C, an id of 1
                                        // yields B whatever number B has. An id at or beyond the
                                        // name count makes ElementAt throw
                                        // ArgumentOutOfRangeException, which the DbException catch
                                        // does not wrap.
                                        int LicenseStatusEnumId = Convert.ToInt32(reader["LicenseStatusId"]);

                                        string LicenseEnumName = Enum.GetNames(
                                          typeof(LicenseStatusTypeEnum)).ToList().ElementAt(LicenseStatusEnumId);

                                        license.LicenseStatusTypeEnum = (LicenseStatusTypeEnum)Enum.Parse(
                                          typeof(LicenseStatusTypeEnum), LicenseEnumName);
                                    }

                                    if (reader["LicenseLastLogin"] != DBNull.Value)
                                    {
                                        license.LastLogin = Convert.ToDateTime(reader["LicenseLastLogin"].ToString());
                                    }

                                    user.CurrentLicense = license;
                                }

                                // Users without a CustomerBackup row keep Backup unset. Otherwise
                                // the Backup type is always Customer.
                                if (reader["IdBackup"] != DBNull.Value)
                                {
                                    user.Backup = new Backup
                                    {
                                        Id = Convert.ToInt32(reader["IdBackup"]),
                                        LastUpdate = Convert.ToDateTime(reader["LastBackup"]),
                                        BackupTypeEnum = BackupTypeEnum.Customer
                                    };
                                }

                                result.Add(user);
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Only database errors are wrapped; mapping exceptions such as the ElementAt
                    // one above propagate unchanged.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(connection);
                }
            }

            return result;
        }

        /// <summary>
        /// The unpaged listing is not provided by this implementation and throws on every call.
        /// Callers need the paged overload.
        /// </summary>
        public ICollection<User> List()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Overwrites the editable columns of a non-deleted user by id. Password and IsDeleted are
        /// not touched, so the password changes only through UpdatePassword and deletion only
        /// through Delete. An unknown or deleted id updates no row and raises no error, and a
        /// unique-key clash becomes DuplicateKeyRepositoryException.
        /// </summary>
        public void Update(User user)
        {
            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        var commandString = @"UPDATE dbo.[User] SET
                                                        Username = @username
                                                        ,FirstName = @firstName
                                                        ,LastName = @lastName
                                                        ,Email = @email
                                                        ,PhoneNumber = @phoneNumber
                                                        ,Enterprise = @enterprise
                                                        ,ProfileId = @profileId
                                                        ,Status = @status
                                                        ,AttemptAccessQuantity = @attemptAccessQuantity
                                                        ,IsBlockedByPassword = @isBlockedByPassword
                                                    WHERE Id = @id
                                                    AND IsDeleted = 0";

                        command.CommandText = commandString;

                        command.Parameters.AddWithValue("id", user.Id);
                        command.Parameters.AddWithValue("username", user.Username);
                        command.Parameters.AddWithValue("firstName", user.FirstName);
                        command.Parameters.AddWithValue("lastName", user.LastName);
                        command.Parameters.AddWithValue("email", user.Email);
                        command.Parameters.AddWithValue("phoneNumber", user.PhoneNumber);
                        command.Parameters.AddWithValue("enterprise", user.Enterprise);
                        command.Parameters.AddWithValue("profileId", (int)user.Profile);
                        command.Parameters.AddWithValue("status", (int)user.Status);
                        command.Parameters.AddWithValue("attemptAccessQuantity", user.AttemptAccessQuantity);
                        // AttemptAccessQuantity and IsBlockedByPassword are taken from the model,
                        // so this call also writes the lockout state the caller holds.
                        command.Parameters.AddWithValue("isBlockedByPassword", user.IsBlockedByPassword);

                        command.ExecuteNonQuery();
                    }
                }
                catch (SqlException ex)
                {
                    // Same 2627 mapping as Create, for an update that would duplicate a unique key
                    // value.
                    if (ex.Number == 2627)
                    {
                        throw new DuplicateKeyRepositoryException(ex.Message, ex);
                    }

                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(connection);
                }
            }
        }

        /// <summary>
        /// Changes the password only when oldPassword equals the stored value, then records the new
        /// password in history inside the same transaction. When no row matches, because the old
        /// password is wrong or the user is unknown or deleted, it rolls back and throws
        /// RepositoryException with the localized IncorrectPassword text. That exception is not a
        /// SqlException, so it passes through both catches unchanged.
        /// </summary>
        public void UpdatePassword(int userId, string oldPassword, string newPassword)
        {
            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            using (var command = connection.CreateCommand())
                            {
                                // The old password sits in the WHERE clause, so the check and the
                                // write happen in one statement, and the affected-row count shows
                                // whether it matched.
                                var commandString = @"UPDATE dbo.[User] SET
                                                        Password = @newPassword 
                                                    WHERE Id = @userId
                                                        AND Password = @oldPassword
                                                        AND IsDeleted = 0";

                                command.CommandText = commandString;

                                command.Parameters.AddWithValue("userId", userId);
                                command.Parameters.AddWithValue("oldPassword", oldPassword);
                                command.Parameters.AddWithValue("newPassword", newPassword);

                                // Enlistment is required because the connection has a pending
                                // transaction.
                                command.Transaction = transaction;

                                // A count of 0 means the old password did not match. The rollback
                                // happens here because the RepositoryException thrown next is not
                                // a SqlException and skips the catch below.
                                if (command.ExecuteNonQuery() == 0)
                                {
                                    transaction.Rollback();
                                    throw new RepositoryException(Resources.Languages.StringsWords.IncorrectPassword, null);
                                }

                                // The third argument is false here, while Create and the other
                                // overload pass true.
                                _userPasswordHistoryRepository.PasswordHistory(userId, newPassword, false, connection, transaction);

                                // Commits only after the user row and its history row are both
                                // written.
                                transaction.Commit();
                            }
                        }
                        catch (SqlException err)
                        {
                            // Rolls back, then rethrows so the outer catch can map error 2627 or
                            // wrap the error in RepositoryException.
                            transaction.Rollback();
                            throw err;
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
                    CloseResources(connection);
                }
            }
        }

        /// <summary>
        /// Sets a new password without checking the old one, and clears the lockout state by
        /// zeroing AttemptAccessQuantity and IsBlockedByPassword. It then writes a history entry
        /// with true as the third argument, all in one transaction. An unknown or deleted id
        /// changes no user row.
        /// </summary>
        public void UpdatePassword(int userId, string password)
        {
            using (SqlConnection connection = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            using (var command = connection.CreateCommand())
                            {
                                // Clearing the counter and the block flag in the same statement
                                // means the new password is not rejected by a lockout left over
                                // from earlier failed attempts.
                                var commandString = @"UPDATE dbo.[User] SET
                                                        Password = @password 
                                                        ,AttemptAccessQuantity = 0
                                                        ,IsBlockedByPassword = 0
                                                    WHERE Id = @userId
                                                            AND IsDeleted = 0";

                                command.CommandText = commandString;

                                command.Parameters.AddWithValue("userId", userId);
                                command.Parameters.AddWithValue("password", password);

                                // Enlistment is required for the same reason as in the other
                                // overload.
                                command.Transaction = transaction;

                                command.ExecuteNonQuery();

                                // Shares this connection and transaction, so the history row and
                                // the password change commit together.
                                _userPasswordHistoryRepository.PasswordHistory(userId, password, true, connection, transaction);

                                transaction.Commit();
                            }
                        }
                        catch (SqlException err)
                        {
                            transaction.Rollback();
                            // Same rollback-then-rethrow path as the old/new overload.
                            throw err;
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
                    CloseResources(connection);
                }
            }
        }

        /// <summary>
        /// Status changes are not provided by this implementation, and this throws
        /// NotSupportedException on every call.
        /// </summary>
        public void UpdateStatus(int userId, StatusUserEnum status)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not provided by this implementation; every call throws NotSupportedException.
        /// </summary>
        public User GetLastLoginActive(LicenseStatusTypeEnum license)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Language updates are not stored by this implementation; calls throw
        /// NotSupportedException.
        /// </summary>
        public void UpdateLanguage(int userId, int cultureId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not provided by this implementation, so it throws NotSupportedException instead of
        /// returning a name.
        /// </summary>
        public string GetLastCultureName()
        {
            throw new NotSupportedException();
        }
    }
}
