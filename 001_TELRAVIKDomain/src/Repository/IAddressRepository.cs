/*
 * Address create, update and delete commands on a caller-supplied SQLite connection; delete takes
 * only the id.
 */
using TELRAVIK.Domain.Models;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface IAddressRepository
    {
        void CreateCmd(Address address, SQLiteConnection conn);
        void UpdateCmd(Address address, SQLiteConnection conn);
        void DeleteCmd(int id, SQLiteConnection conn);
    }
}
