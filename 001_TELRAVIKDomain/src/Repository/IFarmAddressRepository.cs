/*
 * Links addresses to farms on a caller's SQLite connection, deleting by address id and farm id.
 */
using TELRAVIK.Domain.Models;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface IFarmAddressRepository
    {
        void CreateCmd(Address address, SQLiteConnection conn);
        void DeleteCmd(int addressId, int farmId, SQLiteConnection conn);
    }
}
