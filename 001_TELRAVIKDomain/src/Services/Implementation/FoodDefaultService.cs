using Resources.Languages;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Infrastructure.CSV;
using TELRAVIK.Infrastructure.Culture;
using TELRAVIK.Infrastructure.Enum;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// The food library: the user's own foods, and the library as CSV lines. A CSV line holds the
    /// number, name and category description of a food, then its default attributes and its
    /// nutrients; the header names each attribute by its description and each nutrient by its
    /// column name, so a file is read back by header whatever the column order.
    /// </summary>
    public class FoodDefaultService : ServiceBase, IFoodDefaultService
    {
        /// <summary>
        /// Number, name and category come first in every line.
        /// </summary>
        private const int FixedColumns = 3;

        private static readonly FoodDefaultAttributeTypeEnum[] AttributeColumns =
        {
            FoodDefaultAttributeTypeEnum.DryMatter,
            FoodDefaultAttributeTypeEnum.DietMin,
            FoodDefaultAttributeTypeEnum.DietMax,
            FoodDefaultAttributeTypeEnum.RationMin,
            FoodDefaultAttributeTypeEnum.RationMax
        };

        private readonly IFoodDefaultRepository _foodDefaultRepository;
        private readonly INutrientRepository _nutrientRepository;
        private readonly IFoodUpdateRepository _foodUpdateRepository;
        private readonly IFoodCategoryService _foodCategoryService;

        public FoodDefaultService(IFoodDefaultRepository foodDefaultRepository, INutrientRepository nutrientRepository, IFoodUpdateRepository foodUpdateRepository, IFoodCategoryService foodCategoryService)
        {
            _foodDefaultRepository = foodDefaultRepository;
            _nutrientRepository = nutrientRepository;
            _foodUpdateRepository = foodUpdateRepository;
            _foodCategoryService = foodCategoryService;
        }

        #region -> Library <-

        public ICollection<Food> List(string search)
        {
            try
            {
                return _foodDefaultRepository.List(search ?? string.Empty);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public Food GetById(int id)
        {
            try
            {
                return _foodDefaultRepository.GetById(id);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public ICollection<Food> GetById(int[] id)
        {
            try
            {
                return _foodDefaultRepository.GetById(id);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public Food GetByUnique(Food food)
        {
            try
            {
                return _foodDefaultRepository.GetByUnique(food);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Saves a food the user typed (a special or competitor product, or new values for a
        /// library food). A food of the same name and category is replaced by the new one.
        /// </summary>
        public void Save(Food food, string foodName, User user)
        {
            ValidateName(foodName);

            if (food == null || food.FoodCategory == null || food.Nutrient == null)
            {
                throw new ValidationException(StringsWords.EmptyFood);
            }

            food.Name = foodName.Trim();
            food.Number = food.Number ?? string.Empty;
            food.User = user;
            food.FoodCategory.FoodCategoryDefaultTypeEnum = food.FoodCategory.FoodCategoryTypeEnum;

            FoodAttribute dryMatter = null;
            if (food.FoodDefaultAttribute != null)
            {
                food.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.DryMatter, out dryMatter);

                // Each attribute row is written with its key as type; the repository gives it this
                // food's new id.
                foreach (var attribute in food.FoodDefaultAttribute)
                {
                    attribute.Value.FoodDefaultAttributeType = attribute.Key;
                }
            }
            ValidateValues(dryMatter == null ? null : dryMatter.Quantity, food);

            try
            {
                Food previous = _foodDefaultRepository.GetByNameUnique(food);
                if (previous != null)
                {
                    _foodDefaultRepository.Delete(previous);
                }

                _foodDefaultRepository.Create(food);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Stores a formulation as a food of the library (category "Rations and supplements"),
        /// with the formulation's nutrient totals and dry matter, linked to the formulation and
        /// the user. Saving the same formulation again replaces its food.
        /// </summary>
        public void SaveByFormulationn(Formulationn formulationn, string foodName, User user)
        {
            ValidateName(foodName);

            if (formulationn == null || formulationn.Id <= 0)
            {
                throw new ValidationException(StringsWords.MustSaveFormulationBefore);
            }

            if (formulationn.Food == null || formulationn.Food.Count == 0)
            {
                throw new ValidationException(StringsWords.AtLeastAFood);
            }

            Food food = formulationn.ToFood(user, foodName.Trim());
            food.Number = string.Empty;
            // A saved formulation gives its nutrients on natural matter (Nutrient.ConvertDryMatter),
            // as a ration's or supplement's totals are; a diet's totals are on dry matter.
            if (formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
            {
                double dryMatter = food.FoodDefaultAttribute[FoodDefaultAttributeTypeEnum.DryMatter].Quantity ?? 0;
                foreach (FoodNutrient foodNutrient in food.Nutrient.Values)
                {
                    foodNutrient.Quantity = foodNutrient.Quantity * dryMatter / 100;
                }
            }
            food.FoodCategory.FoodCategoryDefaultTypeEnum = food.FoodCategory.FoodCategoryTypeEnum;

            try
            {
                Food previous = _foodDefaultRepository.GetByFormulationnId(formulationn.Id);
                Food sameName = _foodDefaultRepository.GetByNameUnique(food);

                // Another formulation's food may not take the name; this formulation's own food
                // is replaced.
                if (sameName != null && (previous == null || sameName.Id != previous.Id))
                {
                    throw new ValidationException(StringsWords.ExistFoodName, "food.Name");
                }

                if (previous != null)
                {
                    _foodDefaultRepository.Delete(previous);
                }

                _foodDefaultRepository.Create(food);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Only the user's own foods may be deleted: special products and formulations saved as
        /// foods. Library foods are replaced only by a library update. A food saved from a
        /// formulation is passed as GetByFormulationnId returns it, so its links go with it.
        /// </summary>
        public void Delete(Food food)
        {
            if (food == null || food.FoodCategory == null
                || (food.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Default && food.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Rations_Supplements))
            {
                throw new ValidationException(StringsWords.CantEditFood);
            }

            try
            {
                _foodDefaultRepository.Delete(food);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        #endregion

        #region -> CSV <-

        /// <summary>
        /// The header line and one line per library food, by name; nothing at all when the library
        /// has no food, so an empty library is neither exported nor uploaded. The user's own foods
        /// (special products and formulations saved as foods) are not part of the library.
        /// </summary>
        public ICollection<string> ExportAllCSV(string separator)
        {
            var lines = new List<string>();
            try
            {
                IDictionary<string, Nutrient> dicNutrient = GetLibraryNutrients();

                var sb = new StringBuilder();
                sb.Append(CSVUtil.WriteColumn(StringsWords.Code, separator));
                sb.Append(CSVUtil.WriteColumn(StringsWords.Name, separator));
                sb.Append(CSVUtil.WriteColumn(StringsWords.Category, separator));
                foreach (var attributeType in AttributeColumns)
                {
                    sb.Append(CSVUtil.WriteColumn(EnumUtil.GetDescription(attributeType), separator));
                }
                foreach (var nutrient in dicNutrient.Values)
                {
                    sb.Append(CSVUtil.WriteColumn(nutrient.ColumnName, separator));
                }
                lines.Add(sb.ToString(0, sb.Length - separator.Length));

                var foods = _foodDefaultRepository.List().Values
                    .Where(f => f.FoodCategory.FoodCategoryTypeEnum != FoodCategoryTypeEnum.Default)
                    .OrderBy(f => f.Name);
                if (!foods.Any())
                {
                    return new List<string>();
                }
                foreach (var food in foods)
                {
                    sb.Clear();
                    PrintCSV(food, dicNutrient, separator, sb);
                    lines.Add(sb.ToString());
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            return lines;
        }

        /// <summary>
        /// Appends one food's line, with the columns of the header: numbers in the current
        /// culture, without group separators; a missing attribute or nutrient is left empty.
        /// </summary>
        public void PrintCSV(Food food, IDictionary<string, Nutrient> dicNutrient, string separator, StringBuilder sb)
        {
            var columns = new StringBuilder();
            columns.Append(CSVUtil.WriteColumn(food.Number, separator));
            columns.Append(CSVUtil.WriteColumn(food.Name, separator));
            columns.Append(CSVUtil.WriteColumn(EnumUtil.GetDescription(food.FoodCategory.FoodCategoryTypeEnum), separator));

            foreach (var attributeType in AttributeColumns)
            {
                FoodAttribute attribute = null;
                string value = null;
                if (food.FoodDefaultAttribute != null && food.FoodDefaultAttribute.TryGetValue(attributeType, out attribute) && attribute.Quantity.HasValue)
                {
                    value = FormatNumber(attribute.Quantity.Value);
                }
                columns.Append(CSVUtil.WriteColumn(value, separator));
            }

            foreach (var nutrient in dicNutrient.Values)
            {
                FoodNutrient foodNutrient = null;
                string value = null;
                if (food.Nutrient != null && food.Nutrient.TryGetValue(nutrient.ColumnName, out foodNutrient))
                {
                    value = FormatNumber(foodNutrient.Quantity);
                }
                columns.Append(CSVUtil.WriteColumn(value, separator));
            }

            sb.Append(columns.ToString(0, columns.Length - separator.Length));
        }

        public void ValidatePathImport(string filename, string extension)
        {
            if (string.IsNullOrWhiteSpace(filename) || !File.Exists(filename))
            {
                throw new ValidationException(StringsWords.Notfile);
            }

            if (!string.Equals(Path.GetExtension(filename), extension, StringComparison.OrdinalIgnoreCase))
            {
                throw new ValidationException(StringsWords.ErrorReadFile);
            }
        }

        /// <summary>
        /// Reads the CSV file the page chose (written in the Windows-1252 code page, as the export
        /// writes it) with the given separators. Foods are keyed by their line in the file; lines
        /// that cannot be read are all reported at once through ParseCSVException.
        /// </summary>
        public IDictionary<int, Food> ParserFile(string content, string listSeparator, string groupSeparator, string decimalSeparator)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(content, Encoding.GetEncoding(1252));
            }
            catch (IOException e)
            {
                throw new ValidationException(StringsWords.ErrorReadFile, e);
            }
            return Parse(lines, listSeparator, groupSeparator, decimalSeparator);
        }

        /// <summary>
        /// Checks one food read from a file; the row key tells it apart from the other rows of the
        /// same file. The category must be one of the library's.
        /// </summary>
        public void ValidateImport(Food food, IDictionary<string, FoodCategory> dicCategory, IDictionary<int, Food> dicFoodDefault, int line)
        {
            ValidateName(food.Name);
            food.Name = food.Name.Trim();

            if (food.FoodCategory == null || !dicCategory.Values.Any(c => c.FoodCategoryTypeEnum == food.FoodCategory.FoodCategoryTypeEnum))
            {
                throw new ValidationException(string.Format("{0}: {1}", StringsWords.Category, StringsWords.ErrorReadFile));
            }

            if (dicFoodDefault.Any(f => f.Key != line && f.Value.Unique() == food.Unique()))
            {
                throw new ValidationException(StringsWords.ExistFoodName);
            }

            FoodAttribute dryMatter = null;
            food.FoodDefaultAttribute.TryGetValue(FoodDefaultAttributeTypeEnum.DryMatter, out dryMatter);
            ValidateValues(dryMatter == null ? null : dryMatter.Quantity, food);
        }

        /// <summary>
        /// Replaces the library with the foods already validated by the page. A file import has
        /// no server version of its own: it is recorded under the current version numbers, with
        /// the time of the import.
        /// </summary>
        public FoodDefaultImportReportDTO ImportAllCSV(IDictionary<int, Food> dicFoodDefault, FoodUpdate foodUpdate)
        {
            try
            {
                if (foodUpdate == null)
                {
                    FoodUpdate lastVersion = _foodUpdateRepository.GetLastVersion();
                    foodUpdate = new FoodUpdate()
                    {
                        MatrizVersion = lastVersion == null ? 0 : lastVersion.MatrizVersion,
                        NutrientVersion = lastVersion == null ? 0 : lastVersion.NutrientVersion,
                        DownloadDate = DateTime.UtcNow,
                        LastUpdate = DateTime.UtcNow
                    };
                }

                _foodDefaultRepository.CreateAll(dicFoodDefault, foodUpdate);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            return new FoodDefaultImportReportDTO();
        }

        /// <summary>
        /// Replaces the library with a version downloaded from the server: its lines are the CSV
        /// lines another machine exported, read with that machine's separators. Nothing is
        /// written unless every line is valid.
        /// </summary>
        public void UpdateFoodDefault(FoodUpdate foodUpdate)
        {
            if (foodUpdate == null || foodUpdate.Lines == null || foodUpdate.Lines.Count == 0)
            {
                throw new ValidationException(StringsWords.DontHasFoodToDownload);
            }

            var report = new FoodDefaultImportReportDTO();
            IDictionary<int, Food> dicFoodDefault;
            try
            {
                dicFoodDefault = Parse(foodUpdate.Lines.ToArray(),
                    foodUpdate.ListSeparator ?? CSVUtil.GetListSeparatorCSV(),
                    foodUpdate.GroupSeparator ?? CSVUtil.GetGroupSeparatorCSV(),
                    foodUpdate.DecimalSeparator ?? CSVUtil.GetDecimalSeparatorCSV());
            }
            catch (ParseCSVException<Food> e)
            {
                report.Error = e.Error;
                throw new ValidationException(report.ShowMessage());
            }

            IDictionary<string, FoodCategory> dicCategory = _foodCategoryService.GetAll();
            foreach (var row in dicFoodDefault)
            {
                try
                {
                    ValidateImport(row.Value, dicCategory, dicFoodDefault, row.Key);
                }
                catch (ValidationException e)
                {
                    report.Error.Add(row.Key, new ErrorReportDTO<Food>() { Model = row.Value, ExceptionMessage = e.Message });
                }
            }

            if (report.Error.Count > 0)
            {
                throw new ValidationException(report.ShowMessage());
            }

            foodUpdate.DownloadDate = DateTime.UtcNow;
            ImportAllCSV(dicFoodDefault, foodUpdate);
        }

        /// <summary>
        /// The first line is the header. Empty lines are skipped; each food is keyed by its line
        /// number in the file (the header is line 1).
        /// </summary>
        private IDictionary<int, Food> Parse(string[] lines, string listSeparator, string groupSeparator, string decimalSeparator)
        {
            if (lines == null || lines.Length < 2)
            {
                throw new ValidationException(StringsWords.DontHaveLibraryFood);
            }

            var numberFormat = new NumberFormatInfo() { NumberDecimalSeparator = decimalSeparator, NumberGroupSeparator = groupSeparator };
            IDictionary<string, Nutrient> dicNutrient = GetLibraryNutrients();

            // Each column after the fixed ones is either a default attribute (by description) or
            // a nutrient (by column name).
            IList<string> header = SplitLine(lines[0], listSeparator);
            var attributeByColumn = new Dictionary<int, FoodDefaultAttributeTypeEnum>();
            var nutrientByColumn = new Dictionary<int, Nutrient>();
            for (int column = FixedColumns; column < header.Count; column++)
            {
                string name = header[column].Trim();
                var attributeType = AttributeColumns.Where(a => EnumUtil.GetDescription(a) == name).ToList();
                if (attributeType.Count > 0)
                {
                    attributeByColumn[column] = attributeType[0];
                }
                else if (dicNutrient.ContainsKey(name))
                {
                    nutrientByColumn[column] = dicNutrient[name];
                }
                else if (name.Length > 0)
                {
                    throw new ValidationException(string.Format("{0} {1}", StringsWords.ErrorReadFile, name));
                }
            }

            var categories = Enum.GetValues(typeof(FoodCategoryTypeEnum)).Cast<FoodCategoryTypeEnum>().ToList();
            var parseException = new ParseCSVException<Food>();
            var dicFoodDefault = new Dictionary<int, Food>();

            for (int index = 1; index < lines.Length; index++)
            {
                if (string.IsNullOrWhiteSpace(lines[index]))
                {
                    continue;
                }

                IList<string> values = SplitLine(lines[index], listSeparator);
                var food = new Food()
                {
                    Number = values.Count > 0 ? values[0].Trim() : string.Empty,
                    Name = values.Count > 1 ? values[1].Trim() : string.Empty,
                    FoodCategory = new FoodCategory(),
                    FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute>(),
                    Nutrient = new Dictionary<string, FoodNutrient>()
                };

                try
                {
                    string categoryName = values.Count > 2 ? values[2].Trim() : string.Empty;
                    var category = categories.Where(c => EnumUtil.GetDescription(c) == categoryName).ToList();
                    if (category.Count == 0)
                    {
                        throw new ValidationException(string.Format("{0}: {1}", StringsWords.Category, categoryName));
                    }
                    food.FoodCategory.FoodCategoryTypeEnum = category[0];
                    food.FoodCategory.FoodCategoryDefaultTypeEnum = category[0];

                    foreach (var column in attributeByColumn)
                    {
                        double? quantity = ParseNumber(values, column.Key, header, numberFormat);
                        if (quantity.HasValue)
                        {
                            food.FoodDefaultAttribute[column.Value] = new FoodAttribute() { FoodDefaultAttributeType = column.Value, Quantity = quantity, Food = food };
                        }
                    }

                    foreach (var column in nutrientByColumn)
                    {
                        double? quantity = ParseNumber(values, column.Key, header, numberFormat);
                        food.Nutrient[column.Value.ColumnName] = new FoodNutrient() { Food = food, Nutrient = column.Value, Quantity = quantity ?? 0 };
                    }

                    dicFoodDefault.Add(index + 1, food);
                }
                catch (ValidationException e)
                {
                    parseException.Error.Add(index + 1, new ErrorReportDTO<Food>() { Model = food, ExceptionMessage = e.Message });
                }
            }

            if (parseException.Error.Count > 0)
            {
                throw parseException;
            }
            return dicFoodDefault;
        }

        /// <summary>
        /// The nutrients a library food carries, by column name. Dry matter is the food's attribute
        /// column of the same name, and NDT and moisture are worked out by the formulations from
        /// each food's energy and dry matter, so a food carrying them would give them twice.
        /// </summary>
        private IDictionary<string, Nutrient> GetLibraryNutrients()
        {
            return _nutrientRepository.GetAll().Values
                .Where(n => n.NutrientTypeEnum != NutrientTypeEnum.DryMatter && n.NutrientTypeEnum != NutrientTypeEnum.NDT && n.NutrientTypeEnum != NutrientTypeEnum.Humidity)
                .ToDictionary(n => n.ColumnName);
        }

        /// <summary>
        /// An empty cell gives null; text that is not a number in the file's format names its
        /// column.
        /// </summary>
        private static double? ParseNumber(IList<string> values, int column, IList<string> header, NumberFormatInfo numberFormat)
        {
            string text = column < values.Count ? values[column].Trim() : string.Empty;
            if (text.Length == 0)
            {
                return null;
            }

            double value;
            if (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, numberFormat, out value))
            {
                throw new ValidationException(string.Format("{0} {1}", StringsWords.ErrorReadFile, header[column]));
            }
            return value;
        }

        /// <summary>
        /// Splits a line written by CSVUtil.WriteColumn: values between double quotes, where a
        /// doubled quote stands for one; values without quotes are taken as they are.
        /// </summary>
        private static IList<string> SplitLine(string line, string separator)
        {
            var values = new List<string>();
            var value = new StringBuilder();
            bool quoted = false;
            int i = 0;
            while (i < line.Length)
            {
                if (quoted)
                {
                    if (line[i] == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        value.Append('"');
                        i += 2;
                        continue;
                    }
                    if (line[i] == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        value.Append(line[i]);
                    }
                    i++;
                }
                else if (line[i] == '"')
                {
                    quoted = true;
                    i++;
                }
                else if (string.CompareOrdinal(line, i, separator, 0, separator.Length) == 0)
                {
                    values.Add(value.ToString());
                    value.Clear();
                    i += separator.Length;
                }
                else
                {
                    value.Append(line[i]);
                    i++;
                }
            }
            values.Add(value.ToString());
            return values;
        }

        private static string FormatNumber(double value)
        {
            return string.Format(CultureInfoUtil.GetProvider(), CultureInfoUtil.FormatToStringWithoutScientificNotation(), value);
        }

        #endregion

        #region -> Validadores <-

        private void ValidateName(string foodName)
        {
            if (string.IsNullOrWhiteSpace(foodName))
            {
                throw new ValidationException(StringsWords.RequiredNameField, "food.Name");
            }

            if (foodName.Trim().Length > 100)
            {
                throw new ValidationException(StringsWords.MustMaxCharaterName, "food.Name");
            }
        }

        /// <summary>
        /// Dry matter is a percentage above zero; nutrient values may not be negative.
        /// </summary>
        private void ValidateValues(double? dryMatter, Food food)
        {
            if (!dryMatter.HasValue || dryMatter <= 0)
            {
                throw new ValidationException(StringsWords.MaiorZero);
            }

            if (dryMatter > 100)
            {
                throw new ValidationException(string.Format(StringsWords.ValueMaximumMessage, 100));
            }

            foreach (var foodNutrient in food.Nutrient.Values)
            {
                if (foodNutrient.Quantity < 0)
                {
                    throw new ValidationException(string.Format(StringsWords.ValueMinimumMessage, 0));
                }
            }
        }

        #endregion
    }
}
