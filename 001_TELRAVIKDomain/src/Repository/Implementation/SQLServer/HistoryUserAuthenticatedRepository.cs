using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Data.SqlClient;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLServer
{
    /// <summary>
    /// SQL Server variant of the authenticated-user history repository.
    /// </summary>
    public class HistoryUserAuthenticatedRepository : SQLServerBaseRepository, IHistoryUserAuthenticatedRepository
    {
        /// <summary>
        /// Records the sign-in, then trims this user's history to three months before the given
        /// date, in one transaction.
        /// </summary>
        public void Create(User user, DateTime date)
        {
            using (SqlConnection conn = new SqlConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();
                    using (SqlTransaction trans = conn.BeginTransaction())
                    {
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = @"INSERT INTO dbo.[HistoryUserAuthenticated]
                                                    (UserId
                                                    ,AuthenticatedDate)
                                                VALUES
                                                    (@userId
                                                    ,@authenticatedDate);
                                                DELETE dbo.[HistoryUserAuthenticated]
                                                WHERE
                                                    AuthenticatedDate < @cutoffDate
                                                    AND UserId = @userId;";

                            cmd.Parameters.AddWithValue("userId", user.Id);
                            cmd.Parameters.AddWithValue("authenticatedDate", date);
                            cmd.Parameters.AddWithValue("cutoffDate", date.AddMonths(-3));
                            cmd.Transaction = trans;

                            cmd.ExecuteNonQuery();
                        }
                        trans.Commit();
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
        /// The interface shares a SQLite connection, which a SQL Server database cannot use.
        /// </summary>
        public void CreateCmd(User user, DateTime date, SQLiteConnection conn)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The interface shares a SQLite connection, which a SQL Server database cannot use.
        /// </summary>
        public void DeleteBeforeDateCmd(User user, DateTime date, SQLiteConnection conn)
        {
            throw new NotSupportedException();
        }
    }
}
