/*
 * Links addresses to customers on a caller's SQLite connection; delete needs both the address id
 * and the customer id.
 */
using TELRAVIK.Domain.Models;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface ICustomerAddressRepository
    {
        void CreateCmd(Address address, SQLiteConnection conn);
        void DeleteCmd(int addressId, int curstomerId, SQLiteConnection conn);
    }
}
