/*
 * Declares default food handling: search and lookup, CSV export and import, and saving foods from
 * a Formulationn or a single Food under a name for a User. It also covers lookup by uniqueness and
 * deletion.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    using System.Text;

    public interface IFoodDefaultService
    {
        ICollection<Food> List(string search);

        ICollection<string> ExportAllCSV(string separator);

        void ValidatePathImport(string filename, string extension);

        Food GetById(int id);

        /// <summary>
        /// Takes list, group and decimal separators and returns Food keyed by int, the same
        /// dictionary type that ValidateImport and ImportAllCSV take as dicFoodDefault.
        /// </summary>
        IDictionary<int, Food> ParserFile(string content, string listSeparator, string groupSeparator, string decimalSeparator);

        void PrintCSV(Food food, IDictionary<string, Nutrient> dicNutrient, string separator, StringBuilder sb);

        void ValidateImport(Food food, IDictionary<string, FoodCategory> dicCategory, IDictionary<int, Food> dicFoodDefault, int line);

        FoodDefaultImportReportDTO ImportAllCSV(IDictionary<int, Food> dicFoodDefault, FoodUpdate foodUpdate);

        ICollection<Food> GetById(int[] id);

        void UpdateFoodDefault(FoodUpdate foodUpdate);

        void SaveByFormulationn(Formulationn formulationn, string foodName, User user);

        void Save(Food food, string foodName, User user);

		Food GetByUnique(Food food);

		void Delete(Food food);
    }
}
