/*
 * Links contacts to customers on a caller's SQLite connection; delete needs both the contact id
 * and the customer id.
 */
using TELRAVIK.Domain.Models;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface ICustomerContactRepository
    {
        void CreateCmd(Contact contact, SQLiteConnection conn);
        void DeleteCmd(int contactId, int customerId, SQLiteConnection conn);
    }
}
