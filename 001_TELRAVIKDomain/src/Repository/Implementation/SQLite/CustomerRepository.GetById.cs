/*
 * Loads one customer by id from SQLite into a Customer object graph with its contacts, one address
 * and its farms. Each method runs a single flattened LEFT JOIN query and walks every result row,
 * building the customer from the first row and de-duplicating the child data that the joins repeat
 * across rows. The two methods differ only in the Farm join: GetById keeps farms whose IsDefault
 * is 0, while GetAllLevelById keeps every farm of the customer. Each call opens its own connection
 * from GetConnectionString(_connectionName), wraps DbException in RepositoryException and calls
 * CloseResources in finally, so no state is shared between calls.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public partial class CustomerRepository : SQLiteBaseRepository, ICustomerRepository
    {
        /// <summary>
        /// Returns the customer with the given id, or null when no Customer row matches, because
        /// the customer object is only created inside the read loop. Default farms are excluded by
        /// the join condition rather than by WHERE, so a customer whose farms are all default still
        /// returns, with an empty Farm list.
        /// </summary>
        public Customer GetById(int id)
        {
                Customer customer = null;
                // Keyed by farm id so that a farm repeated on several rows, once per contact and
                // address combination, is added only once; its values become customer.Farm after
                // the loop.
                IDictionary<long, Farm> farmList = new Dictionary<long, Farm>();

                using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
                {
                    try
                    {
                        conn.Open();

                        using (SQLiteCommand command = conn.CreateCommand())
                        {
                        // The joins multiply rows: a customer with 2 contacts, 3 non-default farms
                        // and 1 address returns 2 × 3 × 1 = 6 rows, each repeating the customer
                        // columns. The FormulationnCount subquery counts over all of the
                        // customer's farms, default ones included, so it does not depend on the
                        // IsDefault filter in the join.
                        command.CommandText = @"SELECT 
                                                c.Id
                                                ,c.Name
                                                ,c.Code
                                                ,c.Representative
                                                ,c.Active
                                                ,c.Observation
                                                ,c.LastUpdate
                                                ,ct.Id AS ContactId
                                                ,ct.Name AS ContactName
                                                ,ct.PhoneNumber AS ContactPhoneNumber
                                                ,ct.Email AS ContactEmail
                                                ,ct.Orderr AS ContactOrderr
                                                ,a.Id AS AddressId
                                                ,a.Street AS AddressStreet
                                                ,a.Neighborhood AS AddressNeighborhood
                                                ,a.Complement AS AddressComplement
                                                ,a.City AS AddressCity
                                                ,a.State AS AddressState
                                                ,a.Country AS AddressCountry
                                                ,a.Orderr AS AddressOrderr
                                                ,f.Id AS FarmId
                                                ,f.Name AS FarmName
                                                ,fa.AddressId AS FarmAddressId
                                                ,(SELECT COUNT(*) FROM Formulationn WHERE FarmId IN (SELECT Id FROM Farm WHERE CustomerId = c.Id)) as FormulationnCount
                                            FROM Customer c
                                            LEFT JOIN CustomerContact cct
                                                ON cct.CustomerId = c.Id
                                            LEFT JOIN Contact ct
                                                ON cct.ContactId = ct.Id 
                                            LEFT JOIN Farm f
                                                ON f.CustomerId = c.Id
                                                AND f.IsDefault = 0
                                            LEFT JOIN CustomerAddress ca
                                                ON ca.CustomerId = c.Id
                                            LEFT JOIN Address a
                                                ON ca.AddressId = a.Id
                                            LEFT JOIN FarmAddress fa
                                                ON fa.FarmId = f.Id
                                            LEFT JOIN Formulationn fo
                                                ON fo.Id = f.Id
                                            WHERE c.Id = @id";                        

                            command.Parameters.AddWithValue("id", id);

                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    int contactOrder;
                                    int customerAddressId;
                                    int farmId;
                                    // Customer columns are identical on every row, so they are
                                    // read from the first row only; the null test doubles as the
                                    // flag that at least one row was read.
                                    if (customer == null)
                                    {
                                        customer = new Customer();
                                        customer.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);                                        
                                        customer.Representative = reader["Representative"] == DBNull.Value ? null : reader["Representative"].ToString();
                                        customer.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                        customer.Code = reader["Code"] == DBNull.Value ? null : reader["Code"].ToString();
                                        customer.Active = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"]);
                                        customer.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();
                                        // A NULL LastUpdate leaves the property at whatever value
                                        // the Customer constructor gives it.
                                        if (reader["LastUpdate"] != DBNull.Value) { customer.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]); }

                                        customer.Contact = new Dictionary<int, Contact>();

                                        // The count is converted through its string form; any
                                        // Formulationn row on any farm of this customer, for
                                        // example a count of 3, sets Locked to true, while 0 or
                                        // NULL leaves it false.
                                        int formTotal = reader["FormulationnCount"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnCount"].ToString());
                                        customer.Locked = formTotal > 0;
                                    }

                                    // Contacts are keyed by their Orderr value, with NULL mapped
                                    // to 0. The ContainsKey check drops the copies of each contact
                                    // repeated by the farm and address joins, and when two
                                    // contacts share the same order only the first one read is
                                    // kept.
                                    contactOrder = reader["ContactOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactOrderr"]);
                                    if (!customer.Contact.ContainsKey(contactOrder))
                                    {
                                        Contact contact = new Contact();
                                        contact.Id = reader["ContactId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactId"]);
                                        contact.Name = reader["ContactName"] == DBNull.Value ? null : reader["ContactName"].ToString();
                                        contact.PhoneNumber = reader["ContactPhoneNumber"] == DBNull.Value ? null : reader["ContactPhoneNumber"].ToString();
                                        contact.Email = reader["ContactEmail"] == DBNull.Value ? null : reader["ContactEmail"].ToString();
                                        contact.Order = contactOrder;

                                        customer.Contact.Add(contact.Order, contact);
                                        // The back-reference is set after the contact is added to
                                        // the dictionary; both directions point at the same
                                        // Customer instance built on the first row.
                                        contact.Customer = customer;
                                    }

                                    customerAddressId = reader["AddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressId"]);
                                    // Only the first non-zero address id read is kept. Rows
                                    // carrying a different address, when the customer has several
                                    // CustomerAddress links, are ignored, and a NULL or 0
                                    // AddressId leaves Address unset.
                                    if (customer.Address == null && customerAddressId != 0)
                                    {
                                        Address address = new Address();
                                        address.Id = customerAddressId;
                                        address.Street = reader["AddressStreet"] == DBNull.Value ? null : reader["AddressStreet"].ToString();
                                        address.Neighborhood = reader["AddressNeighborhood"] == DBNull.Value ? null : reader["AddressNeighborhood"].ToString();
                                        address.Complement = reader["AddressComplement"] == DBNull.Value ? null : reader["AddressComplement"].ToString();
                                        address.City = reader["AddressCity"] == DBNull.Value ? null : reader["AddressCity"].ToString();
                                        address.State = reader["AddressState"] == DBNull.Value ? null : reader["AddressState"].ToString();
                                        address.Country = reader["AddressCountry"] == DBNull.Value ? null : reader["AddressCountry"].ToString();
                                        address.Order = reader["AddressOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressOrderr"]);
                                        
                                        address.Customer = customer;
                                        customer.Address = address;
                                    }

                                    farmId = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                    // A NULL FarmId maps to 0 and fails the > 0 test, so a
                                    // customer without matching farms gets an empty list instead
                                    // of a placeholder farm.
                                    if (farmId > 0 && !farmList.ContainsKey(farmId))
                                    {
                                        Farm farm = new Farm();
                                        farm.Id = farmId;
                                        farm.Name = reader["FarmName"] == DBNull.Value ? null : reader["FarmName"].ToString();
                                        // Only the farm's address id is loaded; the other Address
                                        // fields keep their defaults because the query selects no
                                        // farm address details.
                                        farm.Address = new Address();
                                        farm.Address.Id = reader["FarmAddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmAddressId"]);

                                        farmList.Add(farmId, farm);
                                    }

                                }

                                if (customer != null)
                                {
                                    // Assigned once after every row has been read; the order is
                                    // that of the dictionary's Values enumeration, which the
                                    // query's ORDER does not control.
                                    customer.Farm = farmList.Values.ToList();
                                }
                            }                         
                        
                        }
                    }
                    catch (DbException ex)
                    {
                        // Only DbException is wrapped; conversion failures from Convert, such as a
                        // FormatException on a malformed value, propagate unchanged.
                        throw new RepositoryException(ex.Message, ex);
                    }
                    finally
                    {
                        // Runs on success and on failure, before the using block disposes the
                        // connection.
                        CloseResources(conn);                        
                    }
                }
                // Null here means no Customer row matched the id.
                return customer;
        }

        /// <summary>
        /// Same mapping as GetById, but the Farm join has no IsDefault condition, so default farms
        /// also appear in customer.Farm. The two mapping loops are duplicated line for line and
        /// must be changed together when columns are added or renamed.
        /// </summary>
        public Customer GetAllLevelById(int id)
        {
            Customer customer = null;
            IDictionary<long, Farm> farmList = new Dictionary<long, Farm>();

            using (var conn = new SQLiteConnection(GetConnectionString(_connectionName)))
            {
                try
                {
                    conn.Open();

                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        // Identical to the GetById query except for the Farm join, which can add
                        // rows: with 2 contacts, 1 address, one default farm and 2 other farms,
                        // the result has 2 × 3 = 6 rows instead of 4.
                        command.CommandText = @"SELECT 
                                                c.Id
                                                ,c.Name
                                                ,c.Code
                                                ,c.Representative
                                                ,c.Active
                                                ,c.Observation
                                                ,c.LastUpdate
                                                ,ct.Id AS ContactId
                                                ,ct.Name AS ContactName
                                                ,ct.PhoneNumber AS ContactPhoneNumber
                                                ,ct.Email AS ContactEmail
                                                ,ct.Orderr AS ContactOrderr
                                                ,a.Id AS AddressId
                                                ,a.Street AS AddressStreet
                                                ,a.Neighborhood AS AddressNeighborhood
                                                ,a.Complement AS AddressComplement
                                                ,a.City AS AddressCity
                                                ,a.State AS AddressState
                                                ,a.Country AS AddressCountry
                                                ,a.Orderr AS AddressOrderr
                                                ,f.Id AS FarmId
                                                ,f.Name AS FarmName
                                                ,fa.AddressId AS FarmAddressId
                                                ,(SELECT COUNT(*) FROM Formulationn WHERE FarmId IN (SELECT Id FROM Farm WHERE CustomerId = c.Id)) as FormulationnCount
                                            FROM Customer c
                                            LEFT JOIN CustomerContact cct
                                                ON cct.CustomerId = c.Id
                                            LEFT JOIN Contact ct
                                                ON cct.ContactId = ct.Id 
                                            LEFT JOIN Farm f
                                                ON f.CustomerId = c.Id
                                            LEFT JOIN CustomerAddress ca
                                                ON ca.CustomerId = c.Id
                                            LEFT JOIN Address a
                                                ON ca.AddressId = a.Id
                                            LEFT JOIN FarmAddress fa
                                                ON fa.FarmId = f.Id
                                            LEFT JOIN Formulationn fo
                                                ON fo.Id = f.Id
                                            WHERE c.Id = @id";

                        command.Parameters.AddWithValue("id", id);

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int contactOrder;
                                int customerAddressId;
                                int farmId;
                                // As in GetById, customer fields come from the first row only, and
                                // customer stays null when the query returns no rows.
                                if (customer == null)
                                {
                                    customer = new Customer();
                                    customer.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                                    customer.Name = reader["Name"] == DBNull.Value ? null : reader["Name"].ToString();
                                    customer.Code = reader["Code"] == DBNull.Value ? null : reader["Code"].ToString();
                                    customer.Representative = reader["Representative"] == DBNull.Value ? null : reader["Representative"].ToString();
                                    customer.Active = reader["Active"] != DBNull.Value && Convert.ToBoolean(reader["Active"]);
                                    customer.Observation = reader["Observation"] == DBNull.Value ? null : reader["Observation"].ToString();
                                    if (reader["LastUpdate"] != DBNull.Value) { customer.LastUpdate = Convert.ToDateTime(reader["LastUpdate"]); }

                                    customer.Contact = new Dictionary<int, Contact>();

                                    // Any Formulationn row on any of the customer's farms sets
                                    // Locked; a count of 0 or NULL leaves it false.
                                    int formTotal = reader["FormulationnCount"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FormulationnCount"].ToString());
                                    customer.Locked = formTotal > 0;                                    
                                }

                                // Contact de-duplication by Orderr matters more here, since the
                                // extra default-farm rows repeat each contact once more per farm.
                                contactOrder = reader["ContactOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactOrderr"]);
                                if (!customer.Contact.ContainsKey(contactOrder))
                                {
                                    Contact contact = new Contact();
                                    contact.Id = reader["ContactId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ContactId"]);
                                    contact.Name = reader["ContactName"] == DBNull.Value ? null : reader["ContactName"].ToString();
                                    contact.PhoneNumber = reader["ContactPhoneNumber"] == DBNull.Value ? null : reader["ContactPhoneNumber"].ToString();
                                    contact.Email = reader["ContactEmail"] == DBNull.Value ? null : reader["ContactEmail"].ToString();
                                    contact.Order = contactOrder;

                                    customer.Contact.Add(contact.Order, contact);
                                    contact.Customer = customer;
                                }

                                customerAddressId = reader["AddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressId"]);
                                // The first non-zero address id wins; later rows with another
                                // address are skipped.
                                if (customer.Address == null && customerAddressId != 0)
                                {
                                    Address address = new Address();
                                    address.Id = customerAddressId;
                                    address.Street = reader["AddressStreet"] == DBNull.Value ? null : reader["AddressStreet"].ToString();
                                    address.Neighborhood = reader["AddressNeighborhood"] == DBNull.Value ? null : reader["AddressNeighborhood"].ToString();
                                    address.Complement = reader["AddressComplement"] == DBNull.Value ? null : reader["AddressComplement"].ToString();
                                    address.City = reader["AddressCity"] == DBNull.Value ? null : reader["AddressCity"].ToString();
                                    address.State = reader["AddressState"] == DBNull.Value ? null : reader["AddressState"].ToString();
                                    address.Country = reader["AddressCountry"] == DBNull.Value ? null : reader["AddressCountry"].ToString();
                                    address.Order = reader["AddressOrderr"] == DBNull.Value ? 0 : Convert.ToInt32(reader["AddressOrderr"]);

                                    address.Customer = customer;
                                    customer.Address = address;
                                }

                                farmId = reader["FarmId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmId"]);
                                // Default farms pass this check too, because only the > 0 test and
                                // the ContainsKey test filter farms in this method.
                                if (farmId > 0 && !farmList.ContainsKey(farmId))
                                {
                                    Farm farm = new Farm();
                                    farm.Id = farmId;
                                    farm.Name = reader["FarmName"] == DBNull.Value ? null : reader["FarmName"].ToString();
                                    farm.Address = new Address();
                                    // Only the farm address id is filled; street, city and the
                                    // other fields stay unset.
                                    farm.Address.Id = reader["FarmAddressId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["FarmAddressId"]);

                                    farmList.Add(farmId, farm);
                                }
                            }

                            if (customer != null)
                            {
                                // Skipped when no rows were read, so a missing customer returns
                                // null rather than an empty object.
                                customer.Farm = farmList.Values.ToList();
                            }
                        }

                    }
                }
                catch (DbException ex)
                {
                    // Wraps only database errors; the original exception is kept as the inner
                    // exception for callers that need the provider details.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    CloseResources(conn);
                }
            }
            // Null when no Customer row has the given id; otherwise the fully linked customer with
            // contacts, address and all farms.
            return customer;
        }       
    }
}
