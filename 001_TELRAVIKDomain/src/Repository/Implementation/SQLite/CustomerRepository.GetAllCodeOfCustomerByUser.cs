/*
 * Collects the Code of every Customer row whose UserId matches the given user, using a
 * parameterized SQLite query and returning the codes as a list. Database errors are rethrown as
 * RepositoryException, and CloseResources runs on the connection whether or not the query
 * succeeds.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public partial class CustomerRepository : SQLiteBaseRepository, ICustomerRepository
    {
        /// <summary>
        /// Returns an empty collection when no customer rows match.
        /// </summary>
        public ICollection<string> GetAllCodeOfCustomerByUser(User user)
        {
            ICollection<string> customerCodes = new List<string>();

            using (SQLiteConnection connection = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    // Get the code of customer about this user
                    connection.Open();

                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        string sql = $@"SELECT 
	                                            c.Code
	                                        FROM 
                                                Customer c
                                            WHERE
                                                c.UserId = @userId;";

                        // add parameters
                        command.CommandText = sql;
                        command.Parameters.AddWithValue("userId", user.Id);

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A NULL Code is added as a null entry rather than skipped, so the
                                // count always equals the number of matching rows.
                                string customerCode = reader["Code"] == DBNull.Value ? null : reader["Code"].ToString();
                                customerCodes.Add(customerCode);
                            }
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Only DbException, which SQLiteException derives from, is wrapped; other
                    // exceptions propagate unchanged.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(connection);
                }
            }

            // The query has no ORDER BY, so the order of the codes is not guaranteed.
            return customerCodes;
        }
    }
}
