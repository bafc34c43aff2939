/*
 * Integration tests that run against a reset SQLite database and check that repositories and
 * services persist and read back foods, application versions, languages, restriction defaults,
 * supplements, blends and mixer plans. Each test calls TestDatabase.Reset first and fetches its
 * repositories and services from TestServices. NewSupplement builds the shared fixture: it stores
 * a customer with its farm and then a supplement holding two foods. The blend and mixer tests then
 * reload that supplement from the database before changing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>
  /// xUnit does not run tests in the same collection in parallel, so each test's reset cannot wipe
  /// another test's database while it runs.
  /// </summary>
  [Collection("Database")]
  public class SqliteRepositoryTests
  {
    /// <summary>
    /// Builds a selected food for a supplement. The name must be at least three characters long,
    /// because its first three become the Number. Crude protein is derived from the percent, so
    /// "Milho" at 60 stores 10 + 60/10 = 16.
    /// </summary>
    private static Food NewFood(string name, double percent)
    {
      return new Food
      {
        Name = name,
        Number = name.Substring(0, 3),
        ViewerName = name,
        IsSelected = true,
        FoodCategory = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates, FoodCategoryDefaultTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates },
        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>
        {
          { FoodAttributeTypeEnum.SupplementPercent, new FoodAttribute(percent) },
          { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(0.9) }
        },
        Nutrient = new Dictionary<string, FoodNutrient>
        {
          { "Proteína Bruta (%)", new FoodNutrient { Quantity = 10 + percent / 10 } }
        }
      };
    }

    /// <summary>A customer with its default farm, and a supplement with two foods (60% and 40%) on it.</summary>
    private static SupplementFormulationn NewSupplement()
    {
      // The farm object is shared with the customer's list, so after the customer is created the
      // supplement refers to the same farm instance that was stored.
      var farm = new Farm { Name = "Fazenda", IsDefault = true };
      var customer = new Customer
      {
        Name = "Cliente", Code = "C1", Active = true,
        Contact = new Dictionary<int, Contact> { { 1, new Contact { Name = "Ana", RepositoryMethod = RepositoryMethodEnum.Create } } },
        Address = new Address { City = "Goiânia" },
        Farm = new List<Farm> { farm }
      };
      // The customer must be stored before the supplement, because the supplement points at its
      // farm and the tests later read that farm's customer name and id.
      TestServices.Get<ICustomerRepository>().Create(customer);

      // Foods are 60% and 40% of the mix, which gives the 0.6 blend share and the 300 mixer
      // quantity asserted later. Restriction key 2 carries a min of 12 and a max of 18.
      var supplement = new SupplementFormulationn
      {
        Name = "Proteinado", Farm = farm,
        SupplementCategory = SupplementCategoryEnum.Production, PeriodFormulationn = PeriodFormulationnEnum.Dry,
        Consumption = 100, MixTotal = 1000, ExpirationDate = new DateTime(2030, 1, 31),
        Food = new List<Food> { NewFood("Milho", 60), NewFood("Farelo de soja", 40) },
        Restriction = new Dictionary<int, Restriction>
        {
          { 2, new Restriction { Min = 12, Max = 18, RestrictionValueType = RestrictionValueTypeEnum.MinMax } }
        }
      };
      // Callers read SupplementFormulationnId and Farm.Id from the returned object, so Create must
      // fill them in.
      TestServices.Get<ISupplementFormulationnRepository>().Create(supplement);
      return supplement;
    }

    [Fact]
    public void LibraryFoodIsCreatedWithItsAttributesAndNutrients()
    {
      TestDatabase.Reset();
      var foods = TestServices.Get<IFoodDefaultRepository>();
      // The nutrient row is fetched so the food's nutrient dictionary can be keyed by its
      // ColumnName, which is the key the stored food is read back under.
      var protein = TestServices.Get<INutrientRepository>().GetAll()["Proteína Bruta (%)"];
      // A library food uses FoodDefaultAttribute rather than the per-supplement FoodAttribute
      // dictionary that NewFood fills.
      var food = new Food
      {
        Name = "Milho", Number = "01", FoodCategory = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates },
        FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute> { { FoodDefaultAttributeTypeEnum.DryMatter, new FoodAttribute(88) { FoodDefaultAttributeType = FoodDefaultAttributeTypeEnum.DryMatter } } },
        Nutrient = new Dictionary<string, FoodNutrient> { { protein.ColumnName, new FoodNutrient { Nutrient = protein, Quantity = 9 } } }
      };
      foods.Create(food);

      // Reading back by the id that Create assigned proves that both the attribute and the
      // nutrient rows were written and joined.
      Food stored = foods.GetById(food.Id);
      Assert.Equal(88, stored.FoodDefaultAttribute[FoodDefaultAttributeTypeEnum.DryMatter].Quantity);
      Assert.Equal(9, stored.Nutrient[protein.ColumnName].Quantity);
    }

    [Fact]
    public void ApplicationVersionRecordedAtStartIsReadBackAndReplacedByANewerOne()
    {
      TestDatabase.Reset();
      var repository = TestServices.Get<IApplicationUpdateRepository>();
      // A freshly reset database holds no version for the application, so null is expected before
      // the first Create.
      Assert.Null(repository.GetLastVersion(ApplicationEnum.Formulationn));

      repository.Create(new ApplicationUpdate(1, 2, 3, ApplicationEnum.Formulationn, new DateTime(2017, 10, 30), 0));
      var stored = repository.GetLastVersion(ApplicationEnum.Formulationn);
      Assert.Equal("1.2.3", $"{stored.MajorVersion}.{stored.MediumVersion}.{stored.MinorVersion}");
      // 1.3.0 is newer than the stored 1.2.3, so CheckNewUpdate must report an update.
      Assert.True(stored.CheckNewUpdate(new ApplicationUpdate(1, 3, 0, ApplicationEnum.Formulationn, DateTime.Today, 0)));

      repository.Create(new ApplicationUpdate(1, 3, 0, ApplicationEnum.Formulationn, DateTime.Today, 0));
      Assert.Equal(3, repository.GetLastVersion(ApplicationEnum.Formulationn).MediumVersion);
      // After two creates only one row remains, so recording a version replaces the previous one
      // instead of adding to it.
      Assert.Single(repository.Get());
    }

    [Fact]
    public void EachPostponedUpdateRaisesTheCountOfItsOwnVersion()
    {
      TestDatabase.Reset();
      var service = TestServices.Get<IApplicationUpdateService>();

      // Counts are kept per exact version: 2.0.0 goes 1 then 2, while 2.0.1 starts again at 1.
      Assert.Equal(1, service.IncreaseRequest(new ApplicationUpdate(2, 0, 0, ApplicationEnum.Formulationn, DateTime.Today, 0)));
      Assert.Equal(2, service.IncreaseRequest(new ApplicationUpdate(2, 0, 0, ApplicationEnum.Formulationn, DateTime.Today, 0)));
      Assert.Equal(1, service.IncreaseRequest(new ApplicationUpdate(2, 0, 1, ApplicationEnum.Formulationn, DateTime.Today, 0)));
    }

    [Fact]
    public void LanguagesAreListedWithTheIdsUsersStore()
    {
      TestDatabase.Reset();
      // After reset, exactly these two cultures are expected, with the ids that users store.
      var cultures = TestServices.Get<ILanguageService>().GetCulturesNames().CulturesNames;

      Assert.Equal(new Dictionary<string, int> { { "pt-BR", 1 }, { "es-ES", 2 } }, cultures);
    }

    [Fact]
    public void DownloadedRestrictionsReplaceTheDefaultsAndRecordTheirVersion()
    {
      TestDatabase.Reset();
      var versions = TestServices.Get<INutritionalRestrictionsUpdateRepositorySQLite>();
      var service = TestServices.Get<IRestrictionDefaultService>();

      var restrictions = service.GetAll();
      // Only restriction 2 is edited. The whole list is then saved along with version 3.
      restrictions.Single(r => r.RestrictionId == 2).Min = 0.5;
      restrictions.Single(r => r.RestrictionId == 2).Max = 2;
      service.UpdateRestrictions(restrictions, new NutritionalRestrictionsUpdate { RestrictionVersion = 3, DownloadDate = DateTime.UtcNow });

      var stored = service.GetAll().Single(r => r.RestrictionId == 2);
      Assert.Equal(0.5, stored.Min);
      Assert.Equal(2, stored.Max);

      // An older version recorded later does not hide the newest one.
      versions.DoBackup(new NutritionalRestrictionsUpdate { RestrictionVersion = 2, DownloadDate = DateTime.UtcNow });
      Assert.Equal(3, versions.GetLastVersion().RestrictionVersion);
      // Version 4 is newer than the recorded 3, so the last version counts as outdated.
      Assert.True(versions.GetLastVersion().IsOutdated(new NutritionalRestrictionsUpdate { RestrictionVersion = 4 }));
    }

    [Fact]
    public void SupplementFormulationIsSavedAndReadBackWithItsFoodsAndRestrictions()
    {
      TestDatabase.Reset();
      var supplements = TestServices.Get<ISupplementFormulationnRepository>();
      // NewSupplement already stores the supplement, so this test only reads it back.
      var created = NewSupplement();

      var stored = supplements.GetById(created.SupplementFormulationnId);

      Assert.Equal("Proteinado", stored.Name);
      Assert.Equal(SupplementCategoryEnum.Production, stored.SupplementCategory);
      Assert.Equal(PeriodFormulationnEnum.Dry, stored.PeriodFormulationn);
      Assert.Equal(100, stored.Consumption);
      Assert.Equal("Cliente", stored.Farm.Customer.Name);
      // The foods are expected back in this order, not the order they were added in.
      Assert.Equal(new[] { "Farelo de soja", "Milho" }, stored.Food.Select(f => f.Name));
      Assert.Equal(60, stored.Food.Single(f => f.Name == "Milho").FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity);
      // The 16 is the value NewFood derived from Milho's 60 percent.
      Assert.Equal(16, stored.Food.Single(f => f.Name == "Milho").Nutrient["Proteína Bruta (%)"].Quantity);
      Assert.Equal(12, stored.Restriction[2].Min);
      Assert.Equal(18, stored.Restriction[2].Max);
      Assert.Equal("Proteinado", supplements.GetByFarm(created.Farm.Id).Single().Name);
    }

    [Fact]
    public void BlendIsCreatedFromStoredFoodsAndDeletedBackIntoThem()
    {
      TestDatabase.Reset();
      var supplements = TestServices.Get<ISupplementFormulationnRepository>();
      var supplement = supplements.GetById(NewSupplement().SupplementFormulationnId);
      var blendService = TestServices.Get<IBlendService>();

      // The blend takes every stored food, keyed by Unique(), so it should replace all of them.
      var blend = new Blend { Name = "Mistura", Formulationn = supplement, Food = supplement.Food.ToDictionary(f => f.Unique()) };
      blendService.Create(blend);

      var withBlend = supplements.GetById(supplement.SupplementFormulationnId);
      // After the blend is created, the supplement's food list holds the blend as its single
      // entry.
      var storedBlend = Assert.IsType<Blend>(Assert.Single(withBlend.Food));
      Assert.Equal("Mistura", storedBlend.ViewerName);
      Assert.Equal(100, storedBlend.FoodAttribute[FoodAttributeTypeEnum.SupplementPercent].Quantity);
      // Milho's share inside the blend is 60 of 100, stored as the fraction 0.6.
      Assert.Equal(0.6, storedBlend.Food.Values.Single(f => f.Name == "Milho").FoodAttribute[FoodAttributeTypeEnum.BlendPercent].Quantity.Value, 6);

      blendService.Delete(storedBlend);

      var foods = supplements.GetById(supplement.SupplementFormulationnId).Food;
      Assert.Equal(2, foods.Count);
      // Deleting the blend restores both foods and removes the BlendPercent attribute from each
      // one.
      Assert.All(foods, f => Assert.False(f is Blend || f.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.BlendPercent)));
    }

    [Fact]
    public void MixerPlanIsSavedAndReadBackWithTheQuantitiesItComputed()
    {
      TestDatabase.Reset();
      var supplements = TestServices.Get<ISupplementFormulationnRepository>();
      var supplement = supplements.GetById(NewSupplement().SupplementFormulationnId);
      var mixerService = TestServices.Get<IMixerService>();

      mixerService.AddMixer(supplement, 500);
      // The loop walks a snapshot of the food list and passes 1 for every food. The later
      // assertion expects a single mixer holding both foods.
      foreach (var food in supplement.Food.ToList())
      {
        mixerService.AddFood(supplement, 1, food);
      }
      mixerService.Save(supplement, false);

      var stored = supplements.GetById(supplement.SupplementFormulationnId);
      // The mixers are read into the reloaded supplement by this call, before its Mixer dictionary
      // is inspected.
      mixerService.GetByFormulationnId(stored);
      var mixer = Assert.Single(stored.Mixer.Values);
      Assert.Equal(500, mixer.MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity);
      Assert.Equal(2, mixer.Food.Count);
      // 60% of the 500 capacity gives Milho 300.
      Assert.Equal(300, stored.Food.Single(f => f.Name == "Milho").FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity.Value, 6);

      // Formulating again with the mixers cleared drops the plan while the foods still point at it.
      TestServices.Get<ISupplementFormulationnService>().Formulate(stored, true, false);
      var reformulated = supplements.GetById(supplement.SupplementFormulationnId);
      Assert.Empty(reformulated.Mixer);
      // Every food's Mixer reference must be null too, not just the supplement's mixer dictionary.
      Assert.All(reformulated.Food, f => Assert.Null(f.Mixer));
    }
  }
}
