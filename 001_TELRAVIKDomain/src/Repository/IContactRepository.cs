/*
 * Contact create, update and delete commands, all run on a SQLite connection supplied by the
 * caller.
 */
using TELRAVIK.Domain.Models;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface IContactRepository
    {
        void CreateCmd(Contact contact, SQLiteConnection conn);
        void UpdateCmd(Contact contact, SQLiteConnection conn);
        void DeleteCmd(int id, SQLiteConnection conn);
    }
}
