/*
 * Customer persistence: single and batch create and delete, lookups by id, code, search text and
 * user, counts, and last-update stamping on a caller's SQLite connection.
 */
using TELRAVIK.Domain.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace TELRAVIK.Domain.Repository
{
    public interface ICustomerRepository
    {
        void Create(Customer customer);
        void Update(Customer customer);
        void Delete(Customer customer);

        Customer GetByCode(int userId, string code);

        Customer GetFormulationnLevelByCustomerId(int id, string search);
        Customer GetById(int id);
        /// <summary>
        /// Returns a string-keyed dictionary, while GetByIds below takes the same input and keys by
        /// int.
        /// </summary>
        IDictionary<string, Customer> GetById(int[] id);
        IDictionary<int, Customer> GetByIds(int[] id);
        ICollection<Customer> List(User user, string search);
        Customer GetAllLevelById(int id);
        int Count(User user, string search);
        /// <summary>
        /// Keyed by int, while GetAllLevelByCode below keys the same user's customers by string.
        /// </summary>
        IDictionary<int, Customer> GetAllLevelById(User user);
        IDictionary<string, Customer> GetAllLevelByCode(User user);
        /// <summary>
        /// One overload takes the date to store; the other takes none.
        /// </summary>
        void SetLastUpdate(DateTime date, int customerId, SQLiteConnection conn);
        void SetLastUpdate(int customerId, SQLiteConnection conn);
        void Delete(IDictionary<int, Customer> dictionary);
        ICollection<string> GetAllCodeOfCustomerByUser(User user);
        void Create(ICollection<Customer> customer);
    }
}
