/*
 * Writes customers and their dependent rows to SQLite. SetLastUpdate stamps one Customer row
 * through a connection the caller supplies, so it runs inside whatever transaction that connection
 * holds; the farm repository's writes use it this way. Create opens its own connection and one
 * transaction for a whole batch. For each customer it inserts the customer row, then its new
 * contacts, its address and its farms with their addresses, all over that same connection. The
 * batch commits together, or the first failure rolls all of it back.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public partial class CustomerRepository : SQLiteBaseRepository, ICustomerRepository
    {
        /// <summary>
        /// Uses the connection it is given and neither opens, commits nor closes it, so an open
        /// transaction on that connection covers this update. A customerId that matches no row
        /// updates nothing and raises no error.
        /// </summary>
        public void SetLastUpdate(DateTime date, int customerId, SQLiteConnection conn)
        {
            // ConnectionString
            var connectionString = GetConnectionString(_connectionName);

            using (var command = conn.CreateCommand())
            {
                string cmd = @"UPDATE Customer 
                    SET LastUpdate = @lastUpdate
                    WHERE Id = @id";

                command.CommandText = cmd;
                command.Parameters.AddWithValue("lastUpdate", date);
                command.Parameters.AddWithValue("id", customerId);

                command.ExecuteNonQuery();
            }
        }

        public void SetLastUpdate(int customerId, SQLiteConnection conn)
        {
            // The stamp is the local clock time from DateTime.Now.
            SetLastUpdate(DateTime.Now, customerId, conn);
        }

        /// <summary>
        ///     Cria um ou mais customers
        /// </summary>
        /// <param name="customer"></param>
        public void Create(ICollection<Customer> customer)
        {
            // ConnectionString
            var connectionString = GetConnectionString(_connectionName);

            using (var conn = new SQLiteConnection(connectionString))
            {
                try
                {
                    // Open new connection
                    conn.Open();

                    using (var transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // Customers are written in collection order, and an empty collection
                            // commits a transaction with no writes. Each customer row is inserted
                            // before its dependents, which are given this customer as their
                            // Customer before their own inserts.
                            foreach (var item in customer)
                            {
                                //
                                // Create customer
                                //
                                CreateCmd(item, conn);

                                if (item.Contact != null)
                                {
                                    //
                                    // Create Contacts
                                    //
                                    foreach (var cont in item.Contact)
                                    {
                                        // The dictionary key becomes the contact's Order; for
                                        // example, the entry with key 2 saves its contact with
                                        // Order 2. Customer and Order are set on every contact,
                                        // but only contacts marked RepositoryMethodEnum.Create are
                                        // inserted.
                                        var contact = cont.Value;
                                        contact.Customer = item;
                                        contact.Order = cont.Key;

                                        //
                                        // Create contact
                                        //
                                        if (contact.RepositoryMethod == RepositoryMethodEnum.Create)
                                        {
                                            // The contact row is written first, then the row
                                            // linking it to the customer.
                                            _contactRepository.CreateCmd(contact, conn);
                                            _customerContactRepository.CreateCmd(contact, conn);
                                        }
                                    }
                                }

                                if (item.Address != null)
                                {
                                    //
                                    // Create Addresses
                                    //
                                    item.Address.Customer = item;

                                    //
                                    // Create Address
                                    //
                                    _addressRepository.CreateCmd(item.Address, conn);
                                    // The address row is written first, then its link to the
                                    // customer.
                                    _customerAddressRepository.CreateCmd(item.Address, conn);
                                }


                                if (item.Farm != null)
                                {
                                    //
                                    // Create Farms
                                    //
                                    foreach (var farm in item.Farm)
                                    {
                                        farm.Customer = item;
                                        // FarmRepository.CreateCmd also inserts this farm's
                                        // supplement, ration and diet formulations, so they belong
                                        // to the same transaction.
                                        _farmRepository.CreateCmd(farm, conn);

                                        if (farm.Address != null)
                                        {
                                            //
                                            // Create Address
                                            //
                                            farm.Address.Farm = farm;

                                            _addressRepository.CreateCmd(farm.Address, conn);
                                            // The farm row already exists at this point, because
                                            // CreateCmd sets farm.Id, so the farm's address can be
                                            // linked to it.
                                            _farmAddressRepository.CreateCmd(farm.Address, conn);
                                        }
                                    }
                                }
                            }

                            // Commit data
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rollback data
                            transaction.Rollback();

                            // Repack exception
                            throw new RepositoryException(ex.Message, ex);
                        }
                    }
                }
                catch (DbException ex)
                {
                    // Only failures while opening the connection or starting the transaction reach
                    // this catch. Failures inside the transaction have already been rolled back
                    // and wrapped in RepositoryException.
                    throw new RepositoryException(ex.Message, ex);
                }
                finally
                {
                    // Runs on success and on failure alike.
                    CloseResources(conn);
                }
            }
        }
    }
}
