/*
 * Declares farm management: create, update, delete by id, search by text, and search within one
 * customer's farms.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    public interface IFarmService
    {
        void Create(Farm farm);

        void Update(Farm farm);

        void Delete(int id);

        ICollection<Farm> List(string search);

        ICollection<Farm> GetByCustomerId(int customerId, string search);
    }
}
