/*
 * Declares reads that return Nutrient objects keyed by string: all of them, all on a given
 * connection, or those for one FormulationnEnum.
 */
namespace TELRAVIK.Domain.Repository
{
    using TELRAVIK.Domain.Enums;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Data.SQLite;

    public interface INutrientRepository
    {
        IDictionary<string, Nutrient> GetAll();

        IDictionary<string, Nutrient> GetAllCmd(SQLiteConnection conn);

        IDictionary<string, Nutrient> GetAll(FormulationnEnum formulationnEnum);
    }
}
