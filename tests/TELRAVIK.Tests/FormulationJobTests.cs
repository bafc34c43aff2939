/*
 * Runs the ration, supplement, blend, mixer and nutrient services against a freshly reset
 * database, taking each service and repository from TestServices. Most tests start with NewFarm,
 * which resets the database and stores the user, a customer and that customer's default farm. Many
 * then call NewRation, which formulates a three-food ration on that farm. Results are checked on
 * the objects in memory and again on what the repositories read back. Being in the Database
 * collection keeps these tests from running in parallel with other classes of that collection,
 * which share the same database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>The ration, supplement, blend, mixer and nutrient jobs through the services as the program wires them.</summary>
  [Collection("Database")]
  public class FormulationJobTests
  {
    /// <summary>
    /// Key of the one nutrient the foods carry; it must match a name returned by the nutrient
    /// repository's GetAll.
    /// </summary>
    private const string Protein = "Proteína Bruta (%)";

    /// <summary>
    /// xUnit makes a new instance for each test, so the profile change in the restriction test does
    /// not reach other tests.
    /// </summary>
    private readonly User user = new User { Id = 7, Username = "ana", Password = "x", FirstName = "Ana", LastName = "Lima", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };

    private static T Get<T>()
    {
      return TestServices.Get<T>();
    }

    // A new database with one customer and its default farm.
    private Farm NewFarm()
    {
      // The reset comes first so every test starts from the same empty data.
      TestDatabase.Reset();
      // The user is stored before the customer, whose User carries only this user's Id.
      Get<IUserRepository>().Create(user);
      var customer = new Customer
      {
        Name = "Boa Vista", Code = "C1", Active = true, User = new User { Id = user.Id }, Address = new Address { City = "Goiânia" },
        Contact = new Dictionary<int, Contact> { { 1, new Contact { Name = "João" } } }
      };
      Get<ICustomerService>().Create(user, customer);
      // customer.Id is read after Create, which fills it in, and the default farm is fetched by
      // it.
      return Get<IFarmRepository>().GetDefaultByCustomerId(customer.Id);
    }

    /// <summary>
    /// share is the attribute holding the food's percent, RationPercent or SupplementPercent, so
    /// one helper serves both kinds. Every food gets dry matter 90, natural matter value 1,
    /// NaturalMatterMax 40 and an empty NaturalMatterMaxDefault. Number takes the first three
    /// characters of the name, so names need at least three.
    /// </summary>
    private static Food NewFood(string name, FoodAttributeTypeEnum share, double percent, double protein)
    {
      var food = new Food
      {
        Name = name, Number = name.Substring(0, 3), ViewerName = name, IsSelected = true,
        FoodCategory = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates, FoodCategoryDefaultTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates },
        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>
        {
          { share, new FoodAttribute(percent) }, { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(90) }, { FoodAttributeTypeEnum.NaturalMatterValue, new FoodAttribute(1) },
          { FoodAttributeTypeEnum.NaturalMatterMax, new FoodAttribute(40) }, { FoodAttributeTypeEnum.NaturalMatterMaxDefault, new FoodAttribute() }
        }
      };
      // The food's only nutrient takes the stored protein Nutrient, so the database must be reset
      // before a food is built.
      food.Nutrient = new Dictionary<string, FoodNutrient> { { Protein, new FoodNutrient { Food = food, Nutrient = Get<INutrientRepository>().GetAll()[Protein], Quantity = protein } } };
      return food;
    }

    // A ration on the farm with corn 50%, soybean meal 30% and a core 20%, saved by formulating it.
    private RationFormulationn NewRation(Farm farm)
    {
      var ration = new RationFormulationn
      {
        Name = "Engorda", Farm = farm, RationCategoryEnum = RationCategoryEnum.ReproductionFattening, Consumption = 1, StartWeight = 300, EndWeight = 450,
        ConfinementDay = 90, AnimalQuantity = 100, MixTotal = 1000, BagTotal = 40, ExpirationDate = DateTime.Today.AddDays(60)
      };
      var rations = Get<IRationFormulationnService>();
      // The ration is created before its foods are attached and formulated.
      rations.Create(ration);
      ration.Food = new List<Food> { NewFood("Milho", FoodAttributeTypeEnum.RationPercent, 50, 10), NewFood("Farelo de soja", FoodAttributeTypeEnum.RationPercent, 30, 50), NewFood("Núcleo", FoodAttributeTypeEnum.RationPercent, 20, 40) };
      rations.Formulate(ration, true, true);
      // A fresh copy read from the repository is returned, not the object that was formulated.
      return Get<IRationFormulationnRepository>().GetById(ration.RationFormulationnId);
    }

    /// <summary>
    /// Throws if no food or several foods have the name, or if the attribute has no quantity.
    /// </summary>
    private static double Attribute(Formulationn formulationn, string food, FoodAttributeTypeEnum type)
    {
      return formulationn.Food.Single(f => f.Name == food).FoodAttribute[type].Quantity.Value;
    }

    [Fact]
    public void MixerPlanSplitsTheRationAndItsAdjustmentIsSaved()
    {
      RationFormulationn ration = NewRation(NewFarm());
      var mixers = Get<IMixerService>();

      // Corn and soybean meal (80% of the ration) fill mixer 1 (600 kg); mixer 2 (1000 kg) takes
      // the core (20% of 100% = 200 kg) and 1000 - 200 = 800 kg of mixer 1's premix.
      mixers.AddMixer(ration, 600);
      mixers.AddMixer(ration, 1000);
      // Mixers are numbered from 1 in the order they were added, so 1 is the 600 kg mixer.
      mixers.AddFood(ration, 1, ration.Food.Single(f => f.Name == "Milho"));
      mixers.AddFood(ration, 1, ration.Food.Single(f => f.Name == "Farelo de soja"));
      mixers.AddFood(ration, 2, ration.Food.Single(f => f.Name == "Núcleo"));

      // Mixer 1's 600 kg split by ration share: corn 50/80 × 600 = 375, soybean meal 30/80 × 600 =
      // 225.
      Assert.Equal(375, Attribute(ration, "Milho", FoodAttributeTypeEnum.MixerMN), 9);
      Assert.Equal(225, Attribute(ration, "Farelo de soja", FoodAttributeTypeEnum.MixerMN), 9);
      Assert.Equal(200, Attribute(ration, "Núcleo", FoodAttributeTypeEnum.MixerMN), 9);
      Assert.Equal(800, ration.Mixer[1].MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity.Value, 9);
      // 800 of mixer 2's 1000 kg is 80%.
      Assert.Equal(80, ration.Mixer[1].MixerAttribute[MixerAttributeTypeEnum.PercentInNextMixer].Quantity.Value, 9);
      // Before any adjustment, FormulationnAdjustMN equals corn's ration percent of 50.
      Assert.Equal(50, Attribute(ration, "Milho", FoodAttributeTypeEnum.FormulationnAdjustMN), 9);

      // The corn is raised to 405 kg: mixer 1 holds 630 kg, of which 80% reaches the ration, so
      // corn is 405/630 * 80 = 360/7 %, soybean meal 225/630 * 80 = 200/7 % and the core stays 20%.
      ration.Food.Single(f => f.Name == "Milho").UpdateFoodAttribute(FoodAttributeTypeEnum.MixerAdjust, 405);
      // UpdateAllMixer runs before Save, so the saved percents reflect the 405 kg.
      mixers.UpdateAllMixer(ration);
      mixers.Save(ration, true);

      RationFormulationn stored = Get<IRationFormulationnRepository>().GetById(ration.RationFormulationnId);
      // GetByFormulationnId loads the mixers onto the freshly read ration; the Mixer[2] check
      // below reads them.
      mixers.GetByFormulationnId(stored);
      Assert.Equal(360.0 / 7, Attribute(stored, "Milho", FoodAttributeTypeEnum.RationPercent), 9);
      Assert.Equal(200.0 / 7, Attribute(stored, "Farelo de soja", FoodAttributeTypeEnum.RationPercent), 9);
      Assert.Equal(20, Attribute(stored, "Núcleo", FoodAttributeTypeEnum.RationPercent), 9);
      // 360/7 % of the ration's MixTotal of 1000 kg is 3600/7 kg.
      Assert.Equal(3600.0 / 7, Attribute(stored, "Milho", FoodAttributeTypeEnum.MixKg), 9);
      // After a manual mixer adjustment the ration is no longer optimized.
      Assert.Equal(FormulationnStatusTypeEnum.Not_Optmized, stored.FormulationnStatusType);
      Assert.True(stored.MixerIsOnReport);
      // Mixer 2's MixerAdjust is its full 1000 kg capacity.
      Assert.Equal(1000, stored.Mixer[2].MixerAttribute[MixerAttributeTypeEnum.MixerAdjust].Quantity.Value, 9);

      // A larger mixer 2 (1100 kg) takes 1100 - 200 = 900 kg of the premix.
      stored.Mixer[2].MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity = 1100;
      // The capacity is edited on the attribute itself, so the transfer is recomputed by hand.
      mixers.CalcMixerTransfer(stored, true);
      Assert.Equal(900, stored.Mixer[1].MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity.Value, 9);
    }

    [Fact]
    public void BlendIsCreatedOnARationMixedAndDeleted()
    {
      RationFormulationn ration = NewRation(NewFarm());
      var blends = Get<IBlendService>();
      // Each call builds a new blend from the two foods other than the core, keyed by Unique(),
      // with spaces around the name.
      Func<Blend> newBlend = () => new Blend { Name = " Pré-mistura ", Formulationn = ration, Food = ration.Food.Where(f => f.Name != "Núcleo").ToDictionary(f => f.Unique()) };

      blends.Create(newBlend());
      // A second blend of the same name on the same ration is refused with BlendNameUsed.
      var error = Assert.Throws<ValidationException>(() => blends.Create(newBlend()));
      Assert.Equal(Resources.Languages.StringsWords.BlendNameUsed, error.Message);

      // The blend is 80% of the ration, corn 5/8 of it and soybean meal 3/8; alone in a 500 kg
      // mixer it takes all of it: 312.5 kg of corn and 187.5 kg of soybean meal.
      RationFormulationn stored = Get<IRationFormulationnRepository>().GetById(ration.RationFormulationnId);
      Blend blend = stored.Food.OfType<Blend>().Single();
      // The stored name has lost its surrounding spaces.
      Assert.Equal("Pré-mistura", blend.Name);
      // The blend's 80 is corn's 50 plus soybean meal's 30.
      Assert.Equal(80, blend.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity.Value, 9);
      var mixers = Get<IMixerService>();
      mixers.AddMixer(stored, 500);
      // Mixer 1 is the 500 kg one just added.
      mixers.AddFood(stored, 1, blend);
      Assert.Equal(312.5, blend.Food.Values.Single(f => f.Name == "Milho").FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity.Value, 9);
      Assert.Equal(187.5, blend.Food.Values.Single(f => f.Name == "Farelo de soja").FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity.Value, 9);
      // The mixer's food grid lists the blend, then its foods with their share of the blend's kilos.
      IDictionary<int, MixerFoodDTO> rows = mixers.AddFoodBlend(MixerFoodDTOParser.Parse(blend.Mixer.Food, stored), stored);
      // Component rows follow the blend, each name prefixed with a tab.
      Assert.Equal(new[] { "Pré-mistura", "\tFarelo de soja", "\tMilho" }, rows.Values.OrderBy(r => r.Index).Select(r => r.Food.ViewerName));
      // 312.5 / 500 = 0.625, corn's share of the blend's kilos given as a fraction, not a percent.
      Assert.Equal(0.625, rows.Values.Single(r => r.Food.Name == "Milho").Food.FoodAttribute[FoodAttributeTypeEnum.BlendMixerPercent].Quantity.Value, 9);

      blends.Delete(blend);
      stored = Get<IRationFormulationnRepository>().GetById(ration.RationFormulationnId);
      // Deleting the blend puts its foods back on the ration as separate foods with their former
      // percents.
      Assert.Equal(new[] { "Farelo de soja", "Milho", "Núcleo" }, stored.Food.Select(f => f.Name).OrderBy(n => n));
      Assert.Equal(50, Attribute(stored, "Milho", FoodAttributeTypeEnum.RationPercent), 9);
    }

    [Fact]
    public void NutrientListOfARationShowsItsTotalsAndRestrictions()
    {
      RationFormulationn ration = NewRation(NewFarm());
      IDictionary<string, Nutrient> nutrients = Get<INutrientRepository>().GetAll(FormulationnEnum.Ration);
      // The restriction limits protein to 20–30 and is turned into a Nutrient for the lookup.
      var restriction = new Restriction { Name = "PB", Min = 20, Max = 30, Nutrient = new Dictionary<string, Nutrient> { { Protein, nutrients[Protein] } } };
      var restrictions = new Dictionary<string, Nutrient> { { Protein, restriction.ToNutrient() } };
      var service = Get<INutrientService>();

      // Protein on dry matter (90%): 0.5 * 10 + 0.3 * 50 + 0.2 * 40 = 28, times 0.9 = 25.2.
      service.GetNutrientList(nutrients, restrictions, ration.GetNutrientResult());
      // With false, only the restricted nutrient is listed; with true, every nutrient is listed,
      // as the last check shows.
      ICollection<NutrientDTO> list = service.GetItemSource(nutrients, false, user, ration);

      NutrientDTO protein = Assert.Single(list);
      Assert.Equal(25.2, protein.Nutrient.Result, 9);
      // The list's Min comes from the restriction.
      Assert.Equal(20, protein.Nutrient.Min);
      Assert.Equal(nutrients.Count, service.GetItemSource(nutrients, true, user, ration).Count);
    }

    [Fact]
    public void DerivedNutrientsOfAnEditedFoodFollowItsLibraryFood()
    {
      // Only the nutrient list needs the database here, so no farm is made.
      TestDatabase.Reset();
      IDictionary<string, Nutrient> nutrients = Get<INutrientRepository>().GetAll(FormulationnEnum.Diet);
      // Builds one FoodNutrient for every diet nutrient, with 0 where the dictionary has no value.
      Func<Dictionary<NutrientTypeEnum, double>, IEnumerable<FoodNutrient>> values = v => nutrients.Values.Select(n => new FoodNutrient { Nutrient = n, Quantity = v.ContainsKey(n.NutrientTypeEnum) ? v[n.NutrientTypeEnum] : 0 });
      var library = new Food
      {
        Nutrient = values(new Dictionary<NutrientTypeEnum, double>
        {
          { NutrientTypeEnum.GrossProtein, 10 }, { NutrientTypeEnum.Grease, 3 }, { NutrientTypeEnum.MineralMatter, 5 }, { NutrientTypeEnum.FDN, 42 }, { NutrientTypeEnum.FDA, 25 },
          { NutrientTypeEnum.GrossFiber, 20 }, { NutrientTypeEnum.CNF, 36 }, { NutrientTypeEnum.Starch, 27 }, { NutrientTypeEnum.PDR, 6 }, { NutrientTypeEnum.MCP, 10 },
          { NutrientTypeEnum.Energy, 2.5 }, { NutrientTypeEnum.MetabolizableProtein, 38.4 }
        }).ToDictionary(n => n.Nutrient.ColumnName)
      };
      var food = new Food { FoodCategory = new FoodCategory { FoodCategoryDefaultTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates } };
      // Only five values are entered; the derived nutrients start at 0 for AutoCalc to fill.
      var rows = values(new Dictionary<NutrientTypeEnum, double>
      {
        { NutrientTypeEnum.GrossProtein, 15 }, { NutrientTypeEnum.Grease, 3 }, { NutrientTypeEnum.MineralMatter, 5 }, { NutrientTypeEnum.FDN, 27 }, { NutrientTypeEnum.FDA, 30 }
      }).Select(n => new FoodNutrientDTO { FoodNutrient = n }).ToList();

      Get<INutrientService>().AutoCalc(rows, food, library);

      Func<NutrientTypeEnum, double> result = t => rows.First(r => r.FoodNutrient.Nutrient.NutrientTypeEnum == t).FoodNutrient.Quantity;
      // Fiber 20/25 * 30; CNF keeps 36/40 of the rest, 100 - (15 + 3 + 5 + 27) = 50; starch 27/36 of it; PDR 6/10 * 15.
      Assert.Equal(24, result(NutrientTypeEnum.GrossFiber), 9);
      // The library food's remainder is 100 - (10 + 3 + 5 + 42) = 40, hence 36/40 of the new 50.
      Assert.Equal(45, result(NutrientTypeEnum.CNF), 9);
      Assert.Equal(37.5, result(NutrientTypeEnum.Starch), 9);
      Assert.Equal(9, result(NutrientTypeEnum.PDR), 9);
      // Energy follows the TDN: 0.98 CNF + (1 - 0.4/PB) PB + 0.75 FDN (no lignin) + 2.25 (EE - 1) - 7,
      // 73.88 for the library food and 44.1 + 14.6 + 20.25 + 4.5 - 7 = 76.45 now; MCP follows the energy,
      // and MP (38.4 = 8 (PB - PDR) + 0.64 MCP in the library food) is 8 (15 - 9) + 0.64 MCP.
      double ratio = 76.45 / 73.88;
      // The library food's TDN is 35.28 + 9.6 + 31.5 + 4.5 - 7 = 73.88, and energy is scaled by
      // the ratio of the two TDNs.
      Assert.Equal(2.5 * ratio, result(NutrientTypeEnum.Energy), 9);
      Assert.Equal(10 * ratio, result(NutrientTypeEnum.MCP), 9);
      // 8 × (15 - 9) = 48, plus 0.64 × 10 = 6.4 of the library's MCP scaled by the same ratio.
      Assert.Equal(48 + 6.4 * ratio, result(NutrientTypeEnum.MetabolizableProtein), 9);
    }

    [Fact]
    public void RationIsUpdatedReformulatedFromItsDefaultsListedAndDeleted()
    {
      RationFormulationn ration = NewRation(NewFarm());
      var rations = Get<IRationFormulationnService>();

      // A new consumption reformulates the stored foods with their default limits.
      var edited = new RationFormulationn
      {
        Id = ration.Id, RationFormulationnId = ration.RationFormulationnId, Name = "Engorda final", Farm = ration.Farm, RationCategoryEnum = RationCategoryEnum.ReproductionFattening,
        Consumption = 2, StartWeight = 300, EndWeight = 450, ConfinementDay = 90, AnimalQuantity = 100, MixTotal = 1000, BagTotal = 40, ExpirationDate = ration.ExpirationDate
      };
      // The edited object carries the stored ration's ids but no foods; Update uses the stored
      // ones.
      rations.Update(edited);

      RationFormulationn stored = Get<IRationFormulationnRepository>().GetById(ration.RationFormulationnId);
      Assert.Equal("Engorda final", stored.Name);
      Assert.Equal(2, stored.Consumption);
      Assert.Equal(FormulationnStatusTypeEnum.Not_Optmized, stored.FormulationnStatusType);
      // NaturalMatterMax falls back to its default, which NewFood left empty, so the former 40
      // becomes null.
      Assert.Null(stored.Food.First().FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMax].Quantity);
      // List filters on text in the name.
      Assert.Equal("Engorda final", rations.List("final").Single().Name);

      rations.Delete(ration.RationFormulationnId);
      // After the delete, an empty filter lists nothing.
      Assert.Empty(rations.List(""));
      Assert.Null(Get<IRationFormulationnRepository>().GetById(ration.RationFormulationnId));
    }

    [Fact]
    public void GrossProteinRestrictionsTakeTheProfilesDefaultForTheirRationsCategoryAndConsumption()
    {
      Farm farm = NewFarm();
      // Gross-protein defaults of the TradeRepresentative (12 to 14) and the Coordinator (10 and 11), who has none for a consumption of 3.
      using (var conn = new System.Data.SQLite.SQLiteConnection(new Domain.Repository.Implementation.SQLite.SQLiteRepository().GetConnectionString(TestDatabase.ConnectionName)))
      using (var cmd = conn.CreateCommand())
      {
        conn.Open();
        cmd.CommandText = @"INSERT INTO RestrictionDefault (Id, ProfileId, Name) VALUES (10, 3, 'PB'), (11, 3, 'PB'), (12, 4, 'PB'), (13, 4, 'PB'), (14, 4, 'PB');
          INSERT INTO RestrictionRationDefault (Id, RestrictionDefaultId, RationCategoryId, Consumption) VALUES (10, 10, 1, 1), (11, 11, 2, 2), (12, 12, 1, 1), (13, 13, 2, 2), (14, 14, 1, 3);
          INSERT INTO RestrictionRationDefaultNutrient (RestrictionRationDefaultId, NutrientId, Orderr) VALUES (10, 2, 1), (11, 2, 1), (12, 2, 1), (13, 2, 1), (14, 2, 1);";
        cmd.ExecuteNonQuery();
      }
      var rations = Get<IRationFormulationnRepository>();
      // The rations are created while the user is a TradeRepresentative; the farm's customer is
      // given the updated user.
      user.Profile = ProfileEnum.TradeRepresentative;
      Get<IUserRepository>().Update(user);
      farm.Customer.User = user;
      // Each ration gets one restriction with Min 12, keyed by the given id.
      Func<RationCategoryEnum, double, int, RationFormulationn> create = (category, consumption, restriction) =>
      {
        var ration = new RationFormulationn { Name = "Ração", Farm = farm, RationCategoryEnum = category, Consumption = consumption, MixTotal = 1000, ExpirationDate = DateTime.Today,
          Food = new List<Food>(), Restriction = new Dictionary<int, Restriction> { { restriction, new Restriction { Min = 12, RestrictionValueType = RestrictionValueTypeEnum.Min } } } };
        rations.Create(ration);
        return ration;
      };
      // Each ration uses the TradeRepresentative restriction id for its category and consumption:
      // calf 1 → 12, fattening 2 → 13, calf 3 → 14.
      RationFormulationn calf = create(RationCategoryEnum.Calf, 1, 12), fattening = create(RationCategoryEnum.ReproductionFattening, 2, 13), calfOf3 = create(RationCategoryEnum.Calf, 3, 14);

      // The user logs in as a Coordinator: each ration takes that profile's default for its own category and consumption, or keeps its own.
      user.Profile = ProfileEnum.Coordinator;
      // An active 60-day license is set before CreateHistory; after that step the rations read
      // back with the Coordinator's restrictions.
      user.CurrentLicense = new License { StartDate = DateTime.UtcNow, FinishDate = DateTime.UtcNow.AddDays(60), CreatedDate = DateTime.UtcNow, LicenseStatusTypeEnum = LicenseStatusTypeEnum.Active };
      Get<IHistoryService>().CreateHistory(user);
      // 12 becomes 10 and 13 becomes 11, while 14 stays because the Coordinator has no
      // consumption-3 default.
      Assert.Equal(10, rations.GetById(calf.RationFormulationnId).Restriction.Keys.Single());
      Assert.Equal(11, rations.GetById(fattening.RationFormulationnId).Restriction.Keys.Single());
      Assert.Equal(14, rations.GetById(calfOf3.RationFormulationnId).Restriction.Keys.Single());

      // A Coordinator's copy of the last ration keeps its restriction too.
      Assert.Equal(14, rations.GetById(create(RationCategoryEnum.Calf, 3, 14).RationFormulationnId).Restriction.Keys.Single());
    }

    [Fact]
    public void SupplementTakesItsProductTypeAndIsFormulatedUpdatedAndDeleted()
    {
      Farm farm = NewFarm();
      var supplements = Get<ISupplementFormulationnService>();

      // For production in the dry period the consumptions are 50, 100 and 200, each mapped to its
      // display text.
      Assert.Equal(new[] { 50, 100, 200 }, supplements.GetConsumption(SupplementCategoryEnum.Production, PeriodFormulationnEnum.Dry).Keys);
      Assert.Equal("100 g/100 Kg P.V.", supplements.GetConsumption(SupplementCategoryEnum.Production, PeriodFormulationnEnum.Dry)[100]);
      var supplement = new SupplementFormulationn
      {
        Name = "Proteinado", Farm = farm, SupplementCategory = SupplementCategoryEnum.Production, PeriodFormulationn = PeriodFormulationnEnum.Dry, Consumption = 100,
        StartWeight = 300, EndWeight = 400, ConfinementDay = 120, AnimalQuantity = 80, MixTotal = 1000, BagTotal = 30, ExpirationDate = DateTime.Today.AddDays(60)
      };
      // The product type is chosen from the period, the category and the consumption.
      supplement.SupplementProductType = supplements.GetProductType(supplement.PeriodFormulationn, supplement.SupplementCategory, 100);
      Assert.Equal(SupplementProductTypeEnum.ProteinATenthLivePercentWeight, supplement.SupplementProductType);
      supplements.Create(supplement);

      supplement.Food = new List<Food> { NewFood("Milho", FoodAttributeTypeEnum.SupplementPercent, 60, 10), NewFood("Ureia", FoodAttributeTypeEnum.SupplementPercent, 40, 280) };
      supplements.Formulate(supplement, true, true);

      // 25 g exists only in the water period: in the dry period no product fits and the save is refused.
      supplement.Consumption = 25;
      supplement.SupplementProductType = supplements.GetProductType(PeriodFormulationnEnum.Dry, SupplementCategoryEnum.Production, 25);
      var error = Assert.Throws<ValidationException>(() => supplements.Update(supplement));
      // The rejection names "sf.ProductType" as the failing attribute.
      Assert.Equal("sf.ProductType", error.AttributeName);

      supplement.Consumption = 200;
      supplement.SupplementProductType = supplements.GetProductType(PeriodFormulationnEnum.Dry, SupplementCategoryEnum.Production, 200);
      supplements.Update(supplement);
      // The product type is not stored: the report looks it up again from the stored choices.
      SupplementFormulationn stored = Get<ISupplementFormulationnRepository>().GetById(supplement.SupplementFormulationnId);
      // Consumption is cast to int for the lookup, matching the integer keys of GetConsumption.
      Assert.Equal(SupplementProductTypeEnum.ProteinTwoTenthsPercentLiveWeight, supplements.GetProductType(stored.PeriodFormulationn, stored.SupplementCategory, (int)stored.Consumption));
      Assert.Equal(40, Attribute(stored, "Ureia", FoodAttributeTypeEnum.SupplementPercent), 9);
      // As with rations, Update resets NaturalMatterMax to its empty default.
      Assert.Null(stored.Food.First().FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMax].Quantity);

      supplements.Delete(supplement.SupplementFormulationnId);
      Assert.Empty(supplements.List("proteinado"));
    }
  }
}
