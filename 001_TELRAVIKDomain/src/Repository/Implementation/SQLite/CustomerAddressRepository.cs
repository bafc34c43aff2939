/*
 * Maintains the CustomerAddress link table that ties customers to addresses. CreateCmd adds one
 * link from the Ids already held by an Address and its Customer, DeleteCmd removes one
 * customer–address pair, and DeleteCmdByUserId drops every link of a customer. None of these touch
 * the Address rows themselves. The connection is supplied and kept by the caller.
 */
using System.Data.SQLite;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository.Implementation;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class CustomerAddressRepository : SQLiteBaseRepository, ICustomerAddressRepository
    {
        public void CreateCmd(Address address, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO CustomerAddress
                                        (CustomerId
                                        ,AddressId)
                                    VALUES
                                        (@customerId
                                        ,@addressId)";
                // Parameters are bound by name, so adding addressId before customerId does not
                // have to match their order in the SQL. address.Id must already hold the rowid
                // from AddressRepository.CreateCmd, or the link points at whatever Id the object
                // had, such as 0.
                cmd.Parameters.AddWithValue("addressId", address.Id);
                // A null Customer makes this line throw NullReferenceException before anything is
                // executed.
                cmd.Parameters.AddWithValue("customerId", address.Customer.Id);
                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteCmd(int addressId, int customerId, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM CustomerAddress
                                    WHERE CustomerId = @customerId
                                    AND AddressId = @addressId";
                cmd.Parameters.AddWithValue("addressId", addressId);
                cmd.Parameters.AddWithValue("customerId", customerId);
                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteCmdByUserId(int customerId, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // Removes all of the customer's address links in one statement, for example three
                // rows for a customer with three addresses. The addresses stay in the Address
                // table.
                cmd.CommandText = @"DELETE FROM CustomerAddress
                                    WHERE CustomerId = @customerId";
                cmd.Parameters.AddWithValue("customerId", customerId);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
