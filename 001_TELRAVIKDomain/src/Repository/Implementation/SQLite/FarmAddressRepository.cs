/*
 * Maintains the FarmAddress link table between farms and addresses. CreateCmd records a link from
 * address.Id and address.Farm.Id, and DeleteCmd removes one farm–address pair. The Address rows
 * themselves are written by AddressRepository. Every command runs on the caller's open connection,
 * and only the command object is disposed.
 */
using System.Data.SQLite;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository.Implementation;

namespace TELRAVIK.Domain.Repository.Implementation.SQLite
{
    public class FarmAddressRepository : SQLiteBaseRepository, IFarmAddressRepository
    {
        public void CreateCmd(Address address, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"INSERT INTO FarmAddress
                                        (FarmId
                                        ,AddressId)
                                    VALUES
                                        (@farmId
                                        ,@addressId)";
                // address.Id is read as it stands, so the address must already be inserted for the
                // link to reference the new row.
                cmd.Parameters.AddWithValue("addressId", address.Id);
                // A null Farm throws NullReferenceException here, before the INSERT runs.
                cmd.Parameters.AddWithValue("farmId", address.Farm.Id);
                cmd.ExecuteNonQuery();
            }
        }

        public void DeleteCmd(int addressId, int farmId, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // Matching on both columns removes only this pair and leaves the farm's other
                // address links.
                cmd.CommandText = @"DELETE FROM FarmAddress
                                    WHERE FarmId = @farmId
                                    AND AddressId = @addressId";
                cmd.Parameters.AddWithValue("addressId", addressId);
                cmd.Parameters.AddWithValue("farmId", farmId);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
