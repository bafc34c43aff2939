/*
 * Maintains the CustomerContact link table between customers and contacts. CreateCmd records a
 * link using contact.Id and contact.Customer.Id, and DeleteCmd removes exactly one
 * customer–contact pair. Contact rows are not inserted or deleted here. Each command runs on the
 * caller's connection and is disposed after use.
 */
using System.Data.SQLite;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository.Implementation;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class CustomerContactRepository : SQLiteBaseRepository, ICustomerContactRepository
    {
        public void CreateCmd(Contact contact, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO CustomerContact
                                        (CustomerId
                                        ,ContactId)
                                    VALUES
                                        (@customerId
                                        ,@contactId)";
                // contact.Id must already be set by ContactRepository.CreateCmd, since this class
                // only reads it.
                cmd.Parameters.AddWithValue("contactId", contact.Id);
                // contact.Customer must be non-null, or this line throws NullReferenceException.
                cmd.Parameters.AddWithValue("customerId", contact.Customer.Id);
                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteCmd(int contactId, int customerId, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // Both Ids are required, so other contacts of the same customer keep their links.
                cmd.CommandText = @"DELETE FROM CustomerContact
                                    WHERE CustomerId = @customerId
                                    AND ContactId = @contactId";
                cmd.Parameters.AddWithValue("contactId", contactId);
                cmd.Parameters.AddWithValue("customerId", customerId);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
