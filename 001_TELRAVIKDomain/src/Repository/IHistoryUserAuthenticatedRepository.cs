/*
 * Declares recording a User with a DateTime, with or without a given SQLiteConnection, and a
 * delete for a user before a date.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Models;
    using System;
    using System.Data.SQLite;

    public interface IHistoryUserAuthenticatedRepository
    {
        void Create(User user, DateTime date);

        void CreateCmd(User user, DateTime date, SQLiteConnection conn);

        void DeleteBeforeDateCmd(User user, DateTime date, SQLiteConnection conn);
    }
}
