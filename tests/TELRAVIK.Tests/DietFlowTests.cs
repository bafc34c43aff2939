/*
 * Drives the diet page's steps against a reset database. NewDiet seeds a user and a customer, plus
 * a three-food library that is exported to CSV and applied back as an update. It then saves an
 * empty diet on the customer's default farm. Pick, Optimize and Open repeat what the food picker,
 * the diet table and the formulation page do, so NewDiet must run before them. The tests check
 * that an optimized diet saves and reopens, that a diet saved without prices reopens, and that a
 * diet saved as a library food gives the same protein in another diet.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Infrastructure.CSV;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>The diet page's jobs (pick foods, optimize, save, edit a food, save as food), with the data the page hands to the domain.</summary>
  [Collection("Database")]
  public class DietFlowTests
  {
    /// <summary>
    /// Column name shared by the library foods and the result checks.
    /// </summary>
    private const string Protein = "Proteína Bruta (%)";

    /// <summary>
    /// Coordinator profile: Optimize takes the diet restriction defaults for this profile and
    /// parses the food rows with it.
    /// </summary>
    private readonly User user = new User { Id = 7, Username = "ana", Password = "x", FirstName = "Ana", LastName = "Lima", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };

    private static T Get<T>()
    {
      return TestServices.Get<T>();
    }

    // A new database whose library came from another machine's export, and a diet on a farm (DietFormulationnFormControl.Save).
    private DietFormulationn NewDiet()
    {
      TestDatabase.Reset();
      Get<IUserRepository>().Create(user);
      var customer = new Customer { Name = "Boa Vista", Code = "C1", Active = true, User = new User { Id = user.Id }, Address = new Address { City = "Goiânia" }, Contact = new Dictionary<int, Contact> { { 1, new Contact { Name = "João" } } } };
      Get<ICustomerService>().Create(user, customer);
      var library = Get<IFoodDefaultService>();
      // The library starts from three foods imported directly, keyed 2, 3 and 4, with null as the
      // second argument.
      library.ImportAllCSV(new Dictionary<int, Food>
      {
        { 2, LibraryFood("001", "Milho grão", FoodCategoryTypeEnum.Energy_Concentrates, 88, 9, 3.2, 70) },
        { 3, LibraryFood("002", "Silagem de milho", FoodCategoryTypeEnum.Fodder_Other, 33, 7, 2.4, 50) },
        { 4, LibraryFood("003", "Farelo de soja", FoodCategoryTypeEnum.Protein_Concentrates, 89, 50, 3.0, 300) }
      }, null);
      // The foods are exported with the list separator and the lines applied as a FoodUpdate at
      // matrix 2, nutrient 1. This sends the library through the same update path as a downloaded
      // one.
      library.UpdateFoodDefault(new FoodUpdate { Lines = library.ExportAllCSV(CSVUtil.GetListSeparatorCSV()), MatrizVersion = 2, NutrientVersion = 1 });

      // The farm is the default one made with the customer. The diet is stored before any food is
      // set; Pick adds them later.
      var diet = new DietFormulationn
      {
        Name = "Terminação", Farm = Get<IFarmRepository>().GetDefaultByCustomerId(customer.Id), PhaseEnum = PhaseEnum.Termination, BreedTypeEnum = BreedTypeEnum.Bos_Indicus, GenderEnum = GenderEnum.Full,
        StartWeight = 380, EndWeight = 500, AverageDailyGain = 1.4, DryMatterConsumption = 10.31, AnimalQuantity = 100, Observation = ""
      };
      Get<IDietFormulationnService>().Create(diet);
      return diet;
    }

    private static Food LibraryFood(string number, string name, FoodCategoryTypeEnum category, double dryMatter, double protein, double energy, double metabolizableProtein)
    {
      // Each key is resolved through INutrientRepository.GetAll(), whose indexer throws on a name
      // the list lacks.
      var values = new Dictionary<string, double> { { Protein, protein }, { "Energia metabolizável (Mcal/kg)", energy }, { "Proteina metabolizável (g/kg)", metabolizableProtein } };
      var food = new Food
      {
        Number = number, Name = name, FoodCategory = new FoodCategory { FoodCategoryTypeEnum = category, FoodCategoryDefaultTypeEnum = category }, Nutrient = new Dictionary<string, FoodNutrient>(),
        FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute> { { FoodDefaultAttributeTypeEnum.DryMatter, new FoodAttribute(dryMatter) { FoodDefaultAttributeType = FoodDefaultAttributeTypeEnum.DryMatter } } }
      };
      foreach (var nutrient in values)
        food.Nutrient[nutrient.Key] = new FoodNutrient { Food = food, Nutrient = Get<INutrientRepository>().GetAll()[nutrient.Key], Quantity = nutrient.Value };
      return food;
    }

    // The food picker's choice as FormulationnFormPage and the diet table take it in: library foods with no price yet.
    private void Pick(DietFormulationn diet, params string[] names)
    {
      // Ids come from the food categories the diet page lists for this user and diet. A name not
      // listed there is dropped silently, so a misspelt name gives fewer foods.
      int[] ids = Get<IFoodCategoryService>().List("", FormulationnEnum.Diet, user, diet.Id).SelectMany(c => c.Food).Where(f => names.Contains(f.Name)).Select(f => f.Id).ToArray();
      diet.Food = Get<IFoodDefaultService>().GetById(ids);
      foreach (Food food in diet.Food)
      {
        // The library id is cleared, the price emptied and the dry-matter share set to 0. Dry
        // matter is copied from the library value before UpdateDryMatterValue recomputes the food.
        food.Id = 0;
        food.IsSelected = true;
        food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, new FoodAttribute());
        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterFormulationn, 0d);
        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, food.FoodDefaultAttribute[FoodDefaultAttributeTypeEnum.DryMatter].Quantity.Value);
        food.UpdateDryMatterValue();
      }
      diet.FoodOrderBy();
    }

    // The table's optimization: the foods and the nutrient list merged with the diet's restrictions.
    private OptimizationQualityEnum Optimize(DietFormulationn diet)
    {
      IDictionary<string, Nutrient> nutrients = Get<INutrientRepository>().GetAll(FormulationnEnum.Diet);
      // Restrictions are keyed by ColumnName, so GetNutrientList can merge them into the diet's
      // nutrient list along with the diet's current results.
      var restrictions = Get<IRestrictionDietDefaultRepository>().List(user.Profile, diet).Values.Select(r => r.ToNutrient()).ToDictionary(n => n.ColumnName);
      Get<INutrientService>().GetNutrientList(nutrients, restrictions, diet.GetNutrientResult());
      OptimizationDTO optimization = OptimizationParser.ToOptimizationDTO(new ObservableCollection<FoodDTO>(FoodDTOParser.Parse(diet.Food, user.Profile, FormulationnEnum.Diet)), nutrients, FormulationnEnum.Diet, user);
      Get<IOptimizationService>().Optimize(optimization, FormulationnEnum.Diet);
      // The solver leaves its shares on the foods, so attributes and totals are recomputed from
      // them before the quality is returned.
      diet.UpdateFoodAttributes();
      diet.UpdateTotals();
      return optimization.Result.Quality;
    }

    // The formulation page opening a diet.
    private static DietFormulationn Open(int dietFormulationnId)
    {
      DietFormulationn diet = Get<IDietFormulationnRepository>().GetById(dietFormulationnId);
      // A stored diet's attributes and totals are recomputed on opening, as the page does, before
      // any sum is read.
      diet.UpdateFoodAttributes();
      diet.UpdateTotals();
      return diet;
    }

    [Fact]
    public void DietOfDownloadedLibraryIsOptimizedSavedAndOptimizedAgainAfterAFoodIsEdited()
    {
      DietFormulationn diet = NewDiet();
      Pick(diet, "Milho grão", "Silagem de milho", "Farelo de soja");
      var prices = new Dictionary<string, double> { { "Milho grão", 0.9 }, { "Silagem de milho", 0.25 }, { "Farelo de soja", 2.1 } };
      foreach (Food food in diet.Food)
        food.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, prices[food.Name]);
      diet.UpdateFoodAttributes();

      Assert.Equal(OptimizationQualityEnum.Optimal, Optimize(diet));
      // Formulate with both flags true saves the optimized diet. The stored copy is reopened
      // rather than the in-memory one.
      Get<IDietFormulationnService>().Formulate(diet, true, true);

      DietFormulationn stored = Open(diet.DietFormulationnId);
      Assert.Equal(new[] { "Farelo de soja", "Milho grão", "Silagem de milho" }, stored.Food.Select(f => f.ViewerName));
      // Foods come back in ViewerName order, and the optimized dry-matter shares sum to 100 within
      // six decimals.
      Assert.Equal(100, stored.SumDryMatterFormulationn(), 6);

      // NutrientFormPage: the corn's protein is typed, saved, and the table takes the stored food back.
      Food corn = stored.Food.Single(f => f.Name == "Milho grão");
      // The edited food shares corn's Nutrient dictionary, so setting protein to 10 below also
      // changes the open diet's FoodNutrient objects before the update is saved.
      var edited = new Food { Id = corn.Id, Name = corn.Name, ViewerName = "Milho moído", FoodCategory = corn.FoodCategory, Nutrient = corn.Nutrient, User = user, Formulationn = stored };
      edited.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute> { { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(88) { FoodAttributeType = FoodAttributeTypeEnum.DryMatter, Food = edited } } };
      edited.Nutrient[Protein].Quantity = 10;
      Get<IFoodService>().Update(edited, FormulationnEnum.Diet);
      // The stored nutrients are read back into the open corn, and the diet must still optimize to
      // Optimal.
      corn.Nutrient = Get<IFoodService>().GetById(corn.Id).Nutrient;

      Assert.Equal(OptimizationQualityEnum.Optimal, Optimize(stored));
    }

    [Fact]
    public void DietSavedBeforeItsPricesAreTypedOpensAgain()
    {
      DietFormulationn diet = NewDiet();
      Pick(diet, "Milho grão", "Silagem de milho");
      // Saved with the first flag false, before any price is typed: every NaturalMatterValue is
      // still the empty attribute Pick set.
      Get<IDietFormulationnService>().Formulate(diet, false, true);

      DietFormulationn stored = Open(diet.DietFormulationnId);

      // Reopening must succeed and give each food a DryMatterValue of 0.
      Assert.All(stored.Food, f => Assert.Equal(0d, f.DryMatterValue));
    }

    [Fact]
    public void DietSavedAsFoodGivesItsOwnNutrientsInAnotherDiet()
    {
      DietFormulationn diet = NewDiet();
      Pick(diet, "Milho grão", "Silagem de milho", "Farelo de soja");
      foreach (Food food in diet.Food)
        food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterFormulationn, food.Name == "Farelo de soja" ? 10 : 45);
      diet.UpdateTotals();
      Get<IDietFormulationnService>().Formulate(diet, false, true);
      // The formulated diet is saved to the library as one food named Dieta terminação, which Pick
      // then finds for the second diet.
      Get<IFoodDefaultService>().SaveByFormulationn(diet, "Dieta terminação", user);

      // Another diet made of that food alone.
      var other = new DietFormulationn
      {
        Name = "Terminação 2", Farm = diet.Farm, PhaseEnum = PhaseEnum.Termination, StartWeight = 380, EndWeight = 500, AverageDailyGain = 1.4, DryMatterConsumption = 10.31, AnimalQuantity = 50, Observation = ""
      };
      Get<IDietFormulationnService>().Create(other);
      Pick(other, "Dieta terminação");
      other.Food.Single().UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterFormulationn, 100);
      other.UpdateTotals();

      Assert.Equal(diet.GetNutrientResult()[Protein].Result, other.GetNutrientResult()[Protein].Result, 6);
    }
  }
}
