/*
 * Declares food category reads: searches filtered by User, optionally narrowed by FormulationnEnum
 * and formulationn id, and full dictionaries keyed by string.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;

    public interface IFoodCategoryService
    {
        ICollection<FoodCategory> List(string search, User user);

        ICollection<FoodCategory> List(string search, FormulationnEnum formulationnEnum, User user, int formulationnId);

        IDictionary<string, FoodCategory> GetAll();

        IDictionary<string, FoodCategory> GetAllLower();

        IDictionary<string, FoodCategory> GetFoodDefaultLower();
    }
}
