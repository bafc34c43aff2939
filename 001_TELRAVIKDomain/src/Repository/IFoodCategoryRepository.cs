/*
 * Lists food categories by search text and user, optionally narrowed by formulation kind and
 * formulation id.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Repository
{
    public interface IFoodCategoryRepository
    {
        ICollection<FoodCategory> List(string search, User user);

        ICollection<FoodCategory> List(string search, FormulationnEnum formulationnEnum, User user, int formulationnId);
    }
}
