/*
 * Keeps a per-user log of authentication times in HistoryUserAuthenticated, trimmed to the three
 * months before the newest entry. Create opens a connection, runs CreateCmd and then
 * DeleteBeforeDateCmd on it, and wraps a DbException in a RepositoryException. The Cmd methods use
 * the caller's connection and let exceptions through.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using System;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class HistoryUserAuthenticatedRepository : SQLiteBaseRepository, IHistoryUserAuthenticatedRepository
    {
        public void Create(User user, DateTime date)
        {
            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();


                    // Inserting before deleting cannot remove the new row: the cutoff is three
                    // months before date, so the row just written is never older than it. The two
                    // statements are not in a transaction, so a failed delete leaves the insert in
                    // place.
                    CreateCmd(user, date, conn);
                    // AddMonths keeps the day but clamps it to the target month's length, so the
                    // 31st minus three months, landing in a 30-day month, gives the 30th.
                    DeleteBeforeDateCmd(user, date.AddMonths(-3), conn);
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

        public void DeleteBeforeDateCmd(User user, DateTime date, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // The strict less-than keeps an entry stamped exactly at the cutoff, and only this
                // user's rows are affected.
                cmd.CommandText = @"DELETE FROM 
                                            HistoryUserAuthenticated 
                                    WHERE
                                            AuthenticatedDate < @authenticatedDate
                                            AND UserId = @userId;";

                cmd.Parameters.AddWithValue("userId", user.Id);
                cmd.Parameters.AddWithValue("authenticatedDate", date);

                cmd.ExecuteNonQuery();
            }
        }

        public void CreateCmd(User user, DateTime date, SQLiteConnection conn)
        {
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO HistoryUserAuthenticated 
                                                (UserId
                                                ,AuthenticatedDate)
                                            VALUES
                                                (@userId
                                                ,@authenticatedDate);";

                cmd.Parameters.AddWithValue("userId", user.Id);
                cmd.Parameters.AddWithValue("authenticatedDate", date);

                cmd.ExecuteNonQuery();
            }
        }
    }
}
