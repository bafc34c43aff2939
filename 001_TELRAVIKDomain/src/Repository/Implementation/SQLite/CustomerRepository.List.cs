/*
 * Loads one user's customers from SQLite and counts them by search text. List reads a left-joined
 * row set and folds rows that share a customer Id into one Customer, with a dictionary of contacts
 * keyed by order. It then filters by search in memory, ignoring case, across name, code,
 * representative and contact names. Count does its matching in SQL with LIKE over name, code and
 * representative. Both wrap database errors in RepositoryException and call CloseResources on the
 * connection whether or not the query succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
	public partial class CustomerRepository : SQLiteBaseRepository, ICustomerRepository
	{
		public ICollection<Customer> List(TELRAVIK.Domain.Models.User user, string search)
		{
			ICollection<Customer> result = new List<Customer>();
			// Keyed by customer Id so that repeated join rows for the same customer reuse one
			// object instead of producing duplicates.
			IDictionary<int, Customer> customers = new Dictionary<int, Customer>();
			using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
			{
				try
				{
					conn.Open();
				using (SQLiteCommand command = conn.CreateCommand())
				{
					// The contact join keeps only contacts with Orderr 1. A customer with link
					// rows but no such contact still appears, with null contact columns.
					String sql = @"SELECT 
                                                c.Id
                                                ,c.Name
                                                ,c.Code
                                                ,c.Representative
                                                ,c.Active
                                                ,c.Observation
                                                ,c.LastUpdate
                                                ,ct.Name AS ContactName
                                                ,ct.Id AS ContactId
                                                ,ct.Orderr AS ContactOrder
                                            FROM Customer c
                                            LEFT JOIN CustomerContact cc
                                                ON cc.CustomerId = c.Id
                                            LEFT JOIN Contact ct
                                                ON ct.Id = cc.ContactId AND ct.Orderr = 1
                                            WHERE 
                                                c.UserId = @userId
                                            ORDER BY c.Name";
					command.CommandText = sql;
					command.Parameters.AddWithValue("search", string.Format("%{0}%", search));
					command.Parameters.AddWithValue("userId", user.Id);

					using (SQLiteDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// A null Id maps to 0, so all such rows would share the key 0.
							int id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
							Customer customer;
							// Only the first row for an Id fills the customer fields; later rows
							// for that Id only add contacts.
							if (!customers.TryGetValue(id, out customer))
							{
								customer = new Customer();
								customer.Id = id;
                                customer.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                customer.Code = reader["Code"] == DBNull.Value ? null : reader["Code"].ToString();
								customer.Representative = reader["Representative"] == DBNull.Value ? null : reader["Representative"].ToString();
								customer.Active = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"]);
								customer.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();
                                if (reader["LastUpdate"] != DBNull.Value)
                                {
                                    customer.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]);
                                }
								// Created empty so that a customer with no matching contact still
								// has a non-null Contact collection, which the search filter
								// enumerates.
								customer.Contact = new Dictionary<int, Contact>();
								customers.Add(customer.Id,customer);
							}
							
							// A null ContactId from the left join becomes 0, which the next check
							// treats as no contact.
							int contactId = reader["ContactId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactId"]);
							if (contactId != 0)
							{
								Contact contact = new Contact();
                                contact.Name = reader["ContactName"] == DBNull.Value ? null : reader["ContactName"].ToString();
                                contact.Order = reader["ContactOrder"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactOrder"]);
								contact.Id = contactId;
								// Contacts are keyed by their order value; a contact with
								// ContactOrder 1 is stored under key 1.
								customer.Contact.Add(contact.Order, contact);
							}
						}
					}
				}

				}
                catch (System.Data.Common.DbException ex)
				{
					// Callers see the repository's own exception type, and the provider exception
					// is kept as the inner exception.
					throw new Exceptions.RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }

				// A null search returns every loaded customer. Otherwise "ab" keeps customers
				// whose name, code, representative or any contact name contains "ab" in any case,
				// sorted by Name.
				if (search != null)
				{
					// Lowered once here so that each comparison only has to lower the field side.
					search = search.ToLower();
					result = new List<Customer>((from Customer x in customers.Values
												 where (x.Name != null && x.Name.ToLower().Contains(search))
												 || (x.Code != null && x.Code.ToLower().Contains(search))
												 || (x.Representative != null && x.Representative.ToLower().Contains(search))
												 || (from Contact y in x.Contact.Values
													 where y.Name != null && y.Name.ToLower().Contains(search) select y).Count() > 0
												 orderby x.Name
												 select x));
				}
				else
				{
					result = new List<Customer>(customers.Values);
				}

				return result;
			}
		}

		public int Count(TELRAVIK.Domain.Models.User user, String search)
		{
			int count = 0;
			using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(_connectionName)))
			{
                try
                {
				    conn.Open();
				    using (SQLiteCommand command = conn.CreateCommand())
				    {
					    String sql = @"SELECT 
                                                COUNT(*) AS Total
                                            FROM Customer c
                                            WHERE c.UserId = @userId
                                            AND (c.Name LIKE @search
                                            OR c.Code LIKE @search
                                            OR c.Representative LIKE @search)";
					    command.CommandText = sql;
					    // string.Format renders a null search as empty, giving "%%", which LIKE
					    // matches against any non-null value.
					    command.Parameters.AddWithValue("search", string.Format("%{0}%", search));
					    command.Parameters.AddWithValue("userId", user.Id);

					    using (SQLiteDataReader reader = command.ExecuteReader())
					    {
						    if (reader.Read())
						    {
							    // COUNT(*) returns one row; the null check and the zero default
							    // only apply if a null comes back.
							    count = reader["Total"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Total"]);
						    }
					    }
				    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    throw new Exceptions.RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }

				return count;
			}
		}
	}
}
