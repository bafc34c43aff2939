/*
 * Drives the domain services end to end on a freshly reset database: customers and farms, customer
 * and formulation import and export, the food library's CSV and user foods, diet restrictions and
 * optimization, and license checks at sign-in. Each test starts from NewCustomerInNewDatabase,
 * which resets the data, stores the user and creates one customer through the service. NewDiet and
 * NewFood then build a two-food diet whose foods point at the repository's own nutrient records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Resources.Languages;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Domain.Services.Implementation;
using TELRAVIK.Infrastructure.Hash;
using TELRAVIK.Infrastructure.IO;
using TELRAVIK.Infrastructure.Serialize;
using Xunit;

namespace TELRAVIK.Tests
{
  [Collection("Database")]
  public class ServiceTests
  {
    /// <summary>
    /// Column names used both as keys of a food's Nutrient dictionary and as lookups in the
    /// repository's nutrient list.
    /// </summary>
    private const string Energy = "Energia metabolizável (Mcal/kg)";
    private const string Protein = "Proteína Bruta (%)";

    /// <summary>
    /// The password is stored as the SHA256 hash of the same plain text that Authenticate receives
    /// in the license test.
    /// </summary>
    private readonly User user = new User { Id = 7, Username = "ana", Password = HashUtil.SHA256("Senha#123"), FirstName = "Ana", LastName = "Lima", Email = "ana@fazenda.br", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };

    private static T Get<T>()
    {
      return TestServices.Get<T>();
    }

    private Customer NewCustomerInNewDatabase(string name = "Boa Vista", string code = "C1")
    {
      TestDatabase.Reset();
      Get<IUserRepository>().Create(user);
      // The customer is created through the service, which gives it the default farm that NewDiet
      // and the farm test read back.
      Customer customer = NewCustomer(name, code);
      Get<ICustomerService>().Create(user, customer);
      return customer;
    }

    private Customer NewCustomer(string name, string code)
    {
      // The user is referenced only by id, and the second contact is left empty.
      return new Customer
      {
        Name = name, Code = code, Active = true, User = new User { Id = user.Id }, Address = new Address { City = "Goiânia" },
        Contact = new Dictionary<int, Contact> { { 1, new Contact { Name = "João" } }, { 2, new Contact() } }
      };
    }

    private DietFormulationn NewDiet(Customer customer, Farm farm = null)
    {
      IDictionary<string, Nutrient> nutrients = Get<INutrientRepository>().GetAll();
      // Without a farm, the diet goes to the customer's default farm; both foods start at a 50
      // percent dry matter share.
      return new DietFormulationn
      {
        Name = "Engorda", Farm = farm ?? Get<IFarmRepository>().GetDefaultByCustomerId(customer.Id), PhaseEnum = PhaseEnum.Termination, BreedTypeEnum = BreedTypeEnum.Bos_Indicus,
        GenderEnum = GenderEnum.Full, StartWeight = 350, EndWeight = 500, AverageDailyGain = 1.4, DryMatterConsumption = 9.5, AnimalQuantity = 100,
        Food = new List<Food> { NewFood("Milho", nutrients, 88, 600, 3.2, 9), NewFood("Farelo de soja", nutrients, 89, 1500, 3.0, 48) }
      };
    }

    private static Food NewFood(string name, IDictionary<string, Nutrient> nutrients, double dryMatter, double price, double energy, double protein)
    {
      var category = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates, FoodCategoryDefaultTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates };
      var food = new Food
      {
        Name = name, Number = "", ViewerName = name, IsSelected = true, FoodCategory = category, Nutrient = new Dictionary<string, FoodNutrient>(),
        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>
        {
          { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(dryMatter) }, { FoodAttributeTypeEnum.DryMatterValue, new FoodAttribute(price) },
          { FoodAttributeTypeEnum.DryMatterFormulationn, new FoodAttribute(50) }, { FoodAttributeTypeEnum.ReduceCost, new FoodAttribute() }
        }
      };
      // Each food nutrient points back to its food and to the Nutrient object taken from the
      // repository's list.
      food.Nutrient[Energy] = new FoodNutrient { Food = food, Nutrient = nutrients[Energy], Quantity = energy };
      food.Nutrient[Protein] = new FoodNutrient { Food = food, Nutrient = nutrients[Protein], Quantity = protein };
      return food;
    }

    [Fact]
    public void CustomerIsCreatedEditedSearchedAndDeleted()
    {
      Customer customer = NewCustomerInNewDatabase();
      var customers = Get<ICustomerService>();

      // A name of only a space is refused, and the error names the field "customer.Name".
      var error = Assert.Throws<ValidationException>(() => customers.Create(user, NewCustomer(" ", "C2")));
      Assert.Equal(StringsWords.RequiredNameField, error.Message);
      Assert.Equal("customer.Name", error.AttributeName);

      customer.Name = "Santa Fé";
      customer.Contact[1].PhoneNumber = "62 3333-0000";
      customers.Update(customer);

      // The lowercase search "santa" must find the renamed customer.
      Assert.Equal(customer.Id, customers.List(user, "santa").Single().Id);
      Assert.Equal("62 3333-0000", Get<ICustomerRepository>().GetById(customer.Id).Contact[1].PhoneNumber);

      // A customer with formulations is locked, and is deleted with them.
      Get<IDietFormulationnService>().Create(NewDiet(customer));
      Assert.True(customers.IsCustomerLocked(customer.Id));
      customers.Delete(customer);
      Assert.Empty(customers.List(user, ""));
    }

    [Fact]
    public void FarmIsCreatedEditedAndDeleted()
    {
      Customer customer = NewCustomerInNewDatabase();
      var farms = Get<IFarmService>();

      // The default farm is made without an address; the form then sends a new one on edit.
      var defaultFarm = Get<IFarmRepository>().GetDefaultByCustomerId(customer.Id);
      // The edit sends a new Address object with only the city set, and the stored default farm
      // must take it.
      farms.Update(new Farm { Id = defaultFarm.Id, Name = defaultFarm.Name, Customer = customer, Address = new Address { City = "Jataí" } });
      Assert.Equal("Jataí", Get<IFarmRepository>().GetById(defaultFarm.Id).Address.City);

      var farm = new Farm { Name = "Retiro", Customer = customer, Address = new Address { City = "Rio Verde" } };
      farms.Create(farm);
      Assert.Equal("Retiro", farms.GetByCustomerId(customer.Id, "ret").Single().Name);
      // A diet on this farm does not stop the farm from being deleted.
      Get<IDietFormulationnService>().Create(NewDiet(customer, farm));

      farms.Delete(farm.Id);
      // Listing with an empty filter returns nothing once Retiro is gone, yet the default farm
      // still exists, so this list leaves the default farm out.
      Assert.Empty(farms.GetByCustomerId(customer.Id, ""));
      Assert.NotNull(Get<IFarmRepository>().GetDefaultByCustomerId(customer.Id));
    }

    [Fact]
    public void TwoExportedCustomersAreImportedBack()
    {
      Customer first = NewCustomerInNewDatabase();
      Customer second = NewCustomer("Santa Fé", "C2");
      var customers = Get<ICustomerService>();
      customers.Create(user, second);

      // The file as the customer list page writes it: one JSON value per customer, compressed.
      string temp = CompressionUtil.GetTempFileName(null);
      string file = Path.Combine(Path.GetTempPath(), "customers-test.nie");
      // Two serialized customers are appended one after the other to a temporary file before
      // compression.
      foreach (int id in new[] { first.Id, second.Id })
        File.AppendAllText(temp, SerializeUtil.Serialize(customers.Export(new[] { id })));
      CompressionUtil.CompressionFile(temp, file);
      CompressionUtil.ChangeByteOfFile(file, 0, 2);
      // Both customers are deleted, so the first import has to recreate them.
      customers.DeleteByUser(user);

      Assert.True(customers.Import(file, user, false, false, null, null, null, null, null, null, null, null, null).Result);
      Assert.Equal(new[] { "Boa Vista", "Santa Fé" }, customers.List(user, "").Select(c => c.Name).OrderBy(n => n));
      // The contact under key 1 is recreated with its name by the import.
      Assert.Equal("João", customers.List(user, "santa").Select(c => Get<ICustomerRepository>().GetById(c.Id)).Single().Contact[1].Name);
      // Importing the same file again, with both customers now present, gives false.
      Assert.False(customers.Import(file, user, false, false, null, null, null, null, null, null, null, null, null).Result);
    }

    [Fact]
    public void ExportedFormulationIsImportedIntoAnotherFarm()
    {
      Customer customer = NewCustomerInNewDatabase();
      DietFormulationn diet = NewDiet(customer);
      Get<IDietFormulationnService>().Create(diet);
      var retiro = new Farm { Name = "Retiro", Customer = customer };
      Get<IFarmService>().Create(retiro);
      var formulations = Get<IFormulationnService>();

      string file = Path.Combine(Path.GetTempPath(), "formulations-test.json");
      // Only the diet's id is exported, written as JSON.
      File.WriteAllText(file, SerializeUtil.Serialize(formulations.Export(new[] { diet.Id })));
      // Parsed formulations are grouped by kind and keyed by name; each is validated against the
      // target farm before it is created.
      foreach (Formulationn formulationn in formulations.ParserFile(file).GetFormulationn()[FormulationnEnum.Diet].Values)
      {
        formulations.ValidateImport(formulationn, retiro);
        formulations.Create(formulationn, user);
      }

      // The copy is found on the new farm under the diet's name, with both foods.
      Formulationn imported = Get<IFormulationnRepository>().GetAllLevelByFarmId(retiro.Id)[FormulationnEnum.Diet]["Engorda"];
      Assert.Equal(new[] { "Farelo de soja", "Milho" }, imported.Food.Select(f => f.Name).OrderBy(n => n));
      // The source farm still holds exactly one diet, so the import copied rather than moved it.
      Assert.Single(Get<IFormulationnRepository>().GetAllLevelByFarmId(diet.Farm.Id)[FormulationnEnum.Diet]);
    }

    [Fact]
    public void FoodLibraryCsvIsImportedAndExportedAgain()
    {
      NewCustomerInNewDatabase();
      var library = Get<IFoodDefaultService>();
      string file = Path.Combine(Path.GetTempPath(), "foods-test.csv");
      // Written in code page 1252 with ';' between fields, ',' for decimals and '.' for thousands,
      // so "1.048,2" stands for 1048.2.
      File.WriteAllLines(file, new[]
      {
        "\"Código\";\"Nome\";\"Categoria\";\"Matéria Seca (%)\";\"" + Protein + "\"",
        "\"01\";\"Milho\";\"Concentrados Energéticos\";\"88,5\";\"9\"",
        "\"02\";\"Farelo de soja\";\"Concentrados Proteicos\";\"89\";\"1.048,2\""
      }, Encoding.GetEncoding(1252));

      // The parser is given the field separator and the two number separators the file uses; rows
      // come back keyed by number, and each is validated against the stored categories and the
      // other rows.
      IDictionary<int, Food> foods = library.ParserFile(file, ";", ".", ",");
      IDictionary<string, FoodCategory> categories = Get<IFoodCategoryService>().GetAll();
      foreach (var row in foods)
        library.ValidateImport(row.Value, categories, foods, row.Key);
      library.ImportAllCSV(foods, null);

      ICollection<string> exported = library.ExportAllCSV(";");
      // Three lines come back, and the soybean meal row is the second one.
      Assert.Equal(3, exported.Count);
      Assert.StartsWith("\"02\";\"Farelo de soja\";\"Concentrados Proteicos\";\"89\"", exported.ElementAt(1));
      // The protein value is written back in the current culture's number format, inside quotes.
      Assert.Contains(string.Format("\"{0}\"", 1048.2.ToString(System.Globalization.CultureInfo.CurrentCulture)), exported.ElementAt(1));
      // The import leaves a food library version record.
      Assert.NotNull(Get<IFoodUpdateRepository>().GetLastVersion());
    }

    [Fact]
    public void UserFoodIsSavedAndDeleted()
    {
      NewCustomerInNewDatabase();
      var library = Get<IFoodDefaultService>();
      // The food has no name of its own; Save supplies the name, and the dry matter sits in the
      // default attributes.
      var food = new Food
      {
        FoodCategory = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Default },
        FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute> { { FoodDefaultAttributeTypeEnum.DryMatter, new FoodAttribute(90) } },
        Nutrient = new Dictionary<string, FoodNutrient> { { Protein, new FoodNutrient { Nutrient = Get<INutrientRepository>().GetAll()[Protein], Quantity = 30 } } }
      };

      library.Save(food, "Núcleo concorrente", user);
      Food saved = library.List("concorrente").Single();
      // Read back by id, the protein quantity of 30 is kept.
      Assert.Equal(30, library.GetById(new[] { saved.Id }).Single().Nutrient[Protein].Quantity);

      library.Delete(saved);
      Assert.Empty(library.List("concorrente"));
    }

    [Fact]
    public void FormulationIsSavedAsFood()
    {
      Customer customer = NewCustomerInNewDatabase();
      DietFormulationn diet = NewDiet(customer);
      Get<IDietFormulationnService>().Create(diet);
      var library = Get<IFoodDefaultService>();

      // Saving the same diet twice under the same name must leave one library food, found by the
      // diet's id and in the rations and supplements category.
      library.SaveByFormulationn(diet, "Dieta engorda", user);
      library.SaveByFormulationn(diet, "Dieta engorda", user);

      Food food = Get<IFoodDefaultRepository>().GetByFormulationnId(diet.Id);
      Assert.Equal("Dieta engorda", food.Name);
      Assert.Equal(FoodCategoryTypeEnum.Rations_Supplements, food.FoodCategory.FoodCategoryTypeEnum);
      Assert.Single(library.List("engorda"));
    }

    [Fact]
    public void DietSavedWithRestrictionsBeforeItsFoodsKeepsThem()
    {
      Customer customer = NewCustomerInNewDatabase();
      DietFormulationn diet = NewDiet(customer);
      // The diet has no foods when its restriction is saved, and the restriction id is the first
      // one the defaults list for this profile and diet.
      diet.Food = new List<Food>();
      int restrictionId = Get<IRestrictionDietDefaultRepository>().List(user.Profile, diet).Keys.First();
      diet.Restriction = new Dictionary<int, Restriction> { { restrictionId, new Restriction { Min = 2.5, RestrictionValueType = RestrictionValueTypeEnum.Min } } };
      Get<IDietFormulationnService>().Create(diet);

      Assert.Equal(2.5, Get<IDietFormulationnRepository>().GetById(diet.DietFormulationnId).Restriction[restrictionId].Min);
    }

    [Fact]
    public void DietIsFormulatedAndGivesItsPotentialAverageGain()
    {
      Customer customer = NewCustomerInNewDatabase();
      DietFormulationn diet = NewDiet(customer);
      var diets = Get<IDietFormulationnService>();
      diets.Create(diet);

      // As the diet table does: the optimizer sets the shares, then the diet is saved.
      Nutrient protein = Get<INutrientRepository>().GetAll()[Protein];
      // A protein minimum of 14 percent is the only restriction handed to the optimizer.
      var restriction = new Nutrient(protein) { IsRestriction = true, Min = 14, Restriction = new Restriction { Nutrient = new Dictionary<string, Nutrient> { { Protein, protein } } } };
      var foods = new ObservableCollection<FoodDTO>(FoodDTOParser.Parse(diet.Food, user.Profile, FormulationnEnum.Diet));
      // The stored shares checked below show that the optimizer's result reaches the diet's foods
      // before UpdateTotals and Formulate.
      Get<IOptimizationService>().Optimize(OptimizationParser.ToOptimizationDTO(foods, new Dictionary<string, Nutrient> { { Protein, restriction } }, FormulationnEnum.Diet, user), FormulationnEnum.Diet);
      diet.UpdateTotals();
      diets.Formulate(diet, true, true);

      DietFormulationn stored = Get<IDietFormulationnRepository>().GetById(diet.DietFormulationnId);
      Assert.Equal(100, stored.SumDryMatterFormulationn(), 3);
      // Least cost at 14% protein: 9x + 48(1 - x) = 14 gives 500/39 % soybean meal.
      Assert.Equal(500.0 / 39, stored.Food.Single(f => f.Name == "Farelo de soja").FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value, 3);
      Assert.InRange(diets.GetPotentialAverageGain(stored), 0.5, 3);
    }

    [Fact]
    public void BlockedOrExpiredLicenceRefusesAuthentication()
    {
      NewCustomerInNewDatabase();
      var licenses = Get<ILicenseService>();
      var users = Get<IUserService>();
      // The license runs from ten days ago to thirty days ahead, so it covers the moment of
      // sign-in.
      var license = new License { User = user, StartDate = DateTime.UtcNow.AddDays(-10), FinishDate = DateTime.UtcNow.AddDays(30), LicenseStatusTypeEnum = LicenseStatusTypeEnum.Active };
      licenses.Create(license);
      Assert.Equal(user.Id, users.Authenticate("ana", "Senha#123", ApplicationEnum.Formulationn, "machine-1").Id);

      // Once blocked, sign-in throws LicenseException carrying the Blocked status.
      licenses.BlockLicense(license.Id, user.Id);
      var blocked = Assert.Throws<LicenseException>(() => users.Authenticate("ana", "Senha#123", ApplicationEnum.Formulationn, "machine-1"));
      Assert.Equal(LicenseStatusTypeEnum.Blocked, blocked.LicenseStatusTypeEnum);

      // A second license that ended a day ago is added, and sign-in now reports Expired.
      licenses.Create(new License { User = user, StartDate = DateTime.UtcNow.AddDays(-40), FinishDate = DateTime.UtcNow.AddDays(-1), LicenseStatusTypeEnum = LicenseStatusTypeEnum.Active });
      var expired = Assert.Throws<LicenseException>(() => users.Authenticate("ana", "Senha#123", ApplicationEnum.Formulationn, "machine-1"));
      Assert.Equal(LicenseStatusTypeEnum.Expired, expired.LicenseStatusTypeEnum);
    }
  }
}
