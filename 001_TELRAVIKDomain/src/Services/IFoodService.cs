/*
 * Declares food reads by one id or by an id array, and an update that takes a FormulationnEnum
 * alongside the Food.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;

    public interface IFoodService
    {
        void Update(Food food, FormulationnEnum formulationnEnum);

        Food GetById(int id);

        ICollection<Food> GetById(int[] id);
    }
}
