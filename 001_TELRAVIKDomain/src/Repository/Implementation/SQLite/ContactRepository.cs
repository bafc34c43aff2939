/*
 * Writes rows of the Contact table on a connection the caller owns. CreateCmd inserts a contact
 * and stores the generated rowid in contact.Id, UpdateCmd rewrites the name, phone, email and
 * order of the row matching contact.Id, and DeleteCmd removes a row by Id. Only the commands are
 * disposed here; the connection stays open. The Id set by CreateCmd is the value
 * CustomerContactRepository later links to a customer.
 */
using System;
using System.Data.SQLite;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository.Implementation;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class ContactRepository : SQLiteBaseRepository, IContactRepository
    {
        public void CreateCmd(Contact contact, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // Both statements run on one connection, so last_insert_rowid() yields the rowid
                // created by this INSERT and not one from another connection.
                cmd.CommandText = @"INSERT INTO Contact
                                        (Name
                                        ,PhoneNumber
                                        ,Email
                                        ,Orderr)
                                    VALUES
                                        (@name
                                        ,@phoneNumber
                                        ,@email
                                        ,@orderr);
                                    SELECT last_insert_rowid() AS Id;";

                cmd.Parameters.AddWithValue("name", contact.Name);
                cmd.Parameters.AddWithValue("phoneNumber", contact.PhoneNumber);
                cmd.Parameters.AddWithValue("email", contact.Email);
                cmd.Parameters.AddWithValue("orderr", contact.Order);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The new rowid, say 7, ends up as contact.Id = 7. A NULL value gives 0,
                        // and a missing row leaves the previous Id in place.
                        contact.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }
        }

        public void UpdateCmd(Contact contact, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // All four columns are replaced, so any property left unset on the object
                // overwrites the stored value. A non-matching Id updates no row and raises no
                // error.
                cmd.CommandText = @"UPDATE Contact 
                                    SET Name = @name
                                    ,PhoneNumber = @phoneNumber
                                    ,Email = @email
                                    ,Orderr = @orderr
                                    WHERE Id = @id";

                cmd.Parameters.AddWithValue("name", contact.Name);
                cmd.Parameters.AddWithValue("phoneNumber", contact.PhoneNumber);
                cmd.Parameters.AddWithValue("email", contact.Email);
                cmd.Parameters.AddWithValue("orderr", contact.Order);
                cmd.Parameters.AddWithValue("id", contact.Id);
                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteCmd(int id, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM Contact 
                                    WHERE Id = @id";

                // The row count is ignored, so deleting an Id that does not exist passes silently.
                cmd.Parameters.AddWithValue("id", id);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
