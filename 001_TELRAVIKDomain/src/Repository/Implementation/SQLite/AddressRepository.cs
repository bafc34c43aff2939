/*
 * Writes rows of the Address table through a connection the caller supplies. CreateCmd inserts a
 * row and copies the new rowid back into the object, UpdateCmd overwrites every column of the row
 * whose Id matches, and DeleteCmd removes a row by Id. Each method creates, runs and disposes its
 * own command but never opens or closes the connection. A new address needs CreateCmd first,
 * because the link repositories read address.Id.
 */
using System;
using System.Data.SQLite;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository.Implementation;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class AddressRepository : SQLiteBaseRepository, IAddressRepository
    {
        public void CreateCmd(Address address, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // The INSERT and the SELECT run as one command on the same connection, so
                // last_insert_rowid() returns the rowid this INSERT has just created.
                cmd.CommandText = @"INSERT INTO Address
                                        (Street
	                                    ,Neighborhood
	                                    ,Complement
	                                    ,City
	                                    ,State
	                                    ,Country
	                                    ,Orderr)
                                    VALUES
                                        (@street
                                        ,@neighborhood
                                        ,@complement
                                        ,@city
                                        ,@state
                                        ,@country
                                        ,@orderr);                                        
                                    SELECT last_insert_rowid() AS Id;";
                cmd.Parameters.AddWithValue("street", address.Street);
                cmd.Parameters.AddWithValue("neighborhood", address.Neighborhood);
                cmd.Parameters.AddWithValue("complement", address.Complement);
                cmd.Parameters.AddWithValue("city", address.City);
                cmd.Parameters.AddWithValue("state", address.State);
                cmd.Parameters.AddWithValue("country", address.Country);
                cmd.Parameters.AddWithValue("orderr", address.Order);
                // ExecuteReader is used rather than ExecuteNonQuery because the trailing SELECT
                // returns the new Id as a row.
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // If the insert gets rowid 42, Id becomes 42. A NULL value sets 0, and no
                        // row leaves Id unchanged. Convert.ToInt32 throws OverflowException for a
                        // rowid above Int32.MaxValue.
                        address.Id = reader["Id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Id"]);
                    }
                }
            }
        }

        public void UpdateCmd(Address address, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // Every column is overwritten, so the Address passed in must be fully populated.
                // If no row has this Id, nothing changes, and no error is raised because the
                // affected-row count is discarded.
                cmd.CommandText = @"UPDATE Address
                                    SET Street = @street
	                                    ,Neighborhood = @neighborhood
	                                    ,Complement = @complement
	                                    ,City = @city
	                                    ,State = @state
	                                    ,Country = @country
	                                    ,Orderr = @orderr
                                    WHERE Id = @id";
                cmd.Parameters.AddWithValue("street", address.Street);
                cmd.Parameters.AddWithValue("neighborhood", address.Neighborhood);
                cmd.Parameters.AddWithValue("complement", address.Complement);
                cmd.Parameters.AddWithValue("city", address.City);
                cmd.Parameters.AddWithValue("state", address.State);
                cmd.Parameters.AddWithValue("country", address.Country);
                cmd.Parameters.AddWithValue("orderr", address.Order);
                cmd.Parameters.AddWithValue("id", address.Id);
                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteCmd(int id, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // Removes only the Address row itself. Its CustomerAddress or FarmAddress link
                // rows are deleted through their own repositories. An unknown Id deletes nothing
                // and raises no error.
                cmd.CommandText = @"DELETE FROM Address
                                    WHERE Id = @id";
                cmd.Parameters.AddWithValue("id", id);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
