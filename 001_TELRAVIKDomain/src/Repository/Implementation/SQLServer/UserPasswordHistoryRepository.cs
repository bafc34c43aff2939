using System;
using System.Data.SqlClient;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// The passwords a user had, newest by LastUpdate; the user's current password is the newest
    /// row. The unique key UK_UserPasswordHistory (user and password) refuses a password still in
    /// the history, which UserService reports as PassNotMustRepeated. Every method runs on the
    /// caller's connection and transaction, so a SqlException reaches the caller, who rolls back.
    /// </summary>
    public class UserPasswordHistoryRepository : SQLServerBaseRepository, IUserPasswordHistoryRepository
    {
        /// <summary>
        /// How many of the latest passwords are kept, and so cannot be used again.
        /// </summary>
        private const int PasswordHistoryLength = 5;

        /// <summary>
        /// Records the password as the user's current one, then trims the older entries.
        /// </summary>
        public void PasswordHistory(int userId, string password, bool isSystemPassword, SqlConnection conn, SqlTransaction trans)
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO dbo.[UserPasswordHistory]
                                        (UserId
                                        ,Password
                                        ,IsSystemPassword
                                        ,LastUpdate)
                                    VALUES
                                        (@userId
                                        ,@password
                                        ,@isSystemPassword
                                        ,@lastUpdate)";

                cmd.Parameters.AddWithValue("userId", userId);
                cmd.Parameters.AddWithValue("password", password);
                cmd.Parameters.AddWithValue("isSystemPassword", isSystemPassword);
                // UserService compares it with DateTime.UtcNow for the password's age.
                cmd.Parameters.AddWithValue("lastUpdate", DateTime.UtcNow);
                cmd.Transaction = trans;

                cmd.ExecuteNonQuery();
            }

            DeleteOlderPasswordHistory(userId, conn, trans);
        }

        public void DeletePasswordHistory(int userId, SqlConnection conn, SqlTransaction trans)
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"DELETE dbo.[UserPasswordHistory] WHERE UserId = @userId";

                cmd.Parameters.AddWithValue("userId", userId);
                cmd.Transaction = trans;

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Keeps only the user's latest PasswordHistoryLength entries.
        /// </summary>
        public void DeleteOlderPasswordHistory(int userId, SqlConnection conn, SqlTransaction trans)
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"DELETE dbo.[UserPasswordHistory]
                                    WHERE
                                        UserId = @userId
                                        AND LastUpdate < (SELECT MIN(LastUpdate) FROM
                                                            (SELECT TOP (@length) LastUpdate
                                                             FROM dbo.[UserPasswordHistory]
                                                             WHERE UserId = @userId
                                                             ORDER BY LastUpdate DESC) latest)";

                cmd.Parameters.AddWithValue("userId", userId);
                cmd.Parameters.AddWithValue("length", PasswordHistoryLength);
                cmd.Transaction = trans;

                cmd.ExecuteNonQuery();
            }
        }
    }
}
