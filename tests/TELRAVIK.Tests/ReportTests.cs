using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Pdf.IO;
using Resources.Languages;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository.Implementation.SQLite;
using TELRAVIK.Domain.Services.Implementation;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>Formulation reports: each formulation is stored through its service, read back as the formulation page reads it, and exported to a PDF with its charts.</summary>
  [Collection("Database")]
  public class ReportTests
  {
    private readonly User user = new User { Id = 7, Username = "ana", Password = "x", FirstName = "Ana", LastName = "Lima", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };

    private readonly NutrientRepository nutrients = new NutrientRepository();
    private DietFormulationnRepository diets;
    private RationFormulationnRepository rations;
    private SupplementFormulationnRepository supplements;

    // The repositories as App.OnStartup wires them (SQLite).
    private Farm NewFarm()
    {
      TestDatabase.Reset();
      new UserRepository(new HistoryUserAuthenticatedRepository()).Create(user);
      CustomerRepository customers = null;
      var lazyCustomers = new Lazy<TELRAVIK.Domain.Repository.ICustomerRepository>(() => customers);
      var attributes = new FoodAttributeRepository();
      FoodRepository foods = null;
      FormulationnRepository formulationns = null;
      var blends = new BlendRepository(attributes, nutrients, new FoodNutrientRepository(), new Lazy<TELRAVIK.Domain.Repository.IFoodRepository>(() => foods),
        new Lazy<TELRAVIK.Domain.Repository.IFormulationnRepository>(() => formulationns), lazyCustomers);
      foods = new FoodRepository(attributes, nutrients, new FoodNutrientRepository(), blends);
      var mixers = new MixerRepository(new MixerAttributeRepository(), foods, attributes, new Lazy<TELRAVIK.Domain.Repository.IFormulationnRepository>(() => formulationns), lazyCustomers);
      formulationns = new FormulationnRepository(new FoodUserDefaultRepository(), mixers);
      diets = new DietFormulationnRepository(formulationns, foods, new RestrictionRepository(), attributes, mixers, lazyCustomers);
      rations = new RationFormulationnRepository(formulationns, foods, new RestrictionRepository(), attributes, mixers, lazyCustomers);
      supplements = new SupplementFormulationnRepository(formulationns, foods, new RestrictionRepository(), mixers, lazyCustomers);
      var address = new AddressRepository();
      var farmAddress = new FarmAddressRepository();
      var farms = new FarmRepository(address, farmAddress, rations, diets, supplements, formulationns, lazyCustomers);
      customers = new CustomerRepository(new ContactRepository(), new CustomerContactRepository(), address, new CustomerAddressRepository(), farms, farmAddress, null, null, null);

      var customer = new Customer
      {
        Name = "Boa Vista", Code = "C1", Active = true, User = user, Address = new Address { City = "Goiânia", State = "GO" },
        Contact = new Dictionary<int, Contact> { { 1, new Contact { Name = "João", RepositoryMethod = RepositoryMethodEnum.Create } } },
        Farm = new List<Farm> { new Farm { Name = "Retiro", Address = new Address { City = "Goiânia", State = "GO" } } }
      };
      customers.Create(customer);
      return customer.Farm.Single();
    }

    // A food with its share of the formulation, its price and dry matter, and values for the nutrients the charts use.
    private Food NewFood(string name, FoodAttributeTypeEnum share, double percent, double nutrientValue)
    {
      var food = new Food
      {
        Name = name, ViewerName = name, IsSelected = true,
        FoodCategory = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Default, FoodCategoryDefaultTypeEnum = FoodCategoryTypeEnum.Default },
        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>
        {
          { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(88) },
          { FoodAttributeTypeEnum.NaturalMatterValue, new FoodAttribute(600) },
          { share, new FoodAttribute(percent) }
        },
        Nutrient = new Dictionary<string, FoodNutrient>()
      };
      foreach (var column in new[] { "Proteína Bruta (%)", "Energia metabolizável (Mcal/kg)", "FDN (%)", "CNF (%)", "Amido (%)", "NDT (%)", "Proteina metabolizável (g/kg)" })
      {
        food.Nutrient[column] = new FoodNutrient { Quantity = nutrientValue };
      }
      return food;
    }

    // The nutrient totals of the formulation, as the formulation page shows them.
    private IDictionary<string, Nutrient> NutrientsOf(Formulationn formulationn, FormulationnEnum kind)
    {
      var all = nutrients.GetAll(kind);
      new NutrientService().GetNutrientList(all, new Dictionary<string, Nutrient>(), formulationn.GetNutrientResult());
      return all;
    }

    // The report is exported with the sections the PDF viewer offers; it has pages, and its charts were drawn to image files.
    private void AssertExported(BasePDFReportDTO report, Formulationn formulationn)
    {
      foreach (var chart in Directory.GetFiles(Path.GetTempPath(), formulationn.Name + "*.png")) File.Delete(chart);
      string path = Path.Combine(Path.GetTempPath(), formulationn.Name + ".pdf");

      report.Export(path, new PDFService().GetSections(formulationn));

      Assert.True(PdfReader.Open(path, PdfDocumentOpenMode.Import).PageCount > 0);
      Assert.NotEmpty(Directory.GetFiles(Path.GetTempPath(), formulationn.Name + "*.png"));
    }

    private DietFormulationn StoreDiet(Farm farm, string name, double startWeight, double endWeight)
    {
      var service = new DietFormulationnService(diets, new TELRAVIK.Domain.Calculate.Implementation.PotentialAverageGainCalculation());
      var diet = new DietFormulationn
      {
        Name = name, Farm = farm, PhaseEnum = PhaseEnum.Growth, BreedTypeEnum = BreedTypeEnum.Bos_Indicus, GenderEnum = GenderEnum.Full,
        StartWeight = startWeight, EndWeight = endWeight, AverageDailyGain = 1.5, DryMatterConsumption = 9, AnimalQuantity = 100,
        InputYield = 50, OutYield = 54, Purchase = 10, Sale = 300, OperationalCost = 1, OtherCost = 20, Observation = "Lote 1"
      };
      service.Create(diet);
      diet.Food = new List<Food> { NewFood("Milho", FoodAttributeTypeEnum.DryMatterFormulationn, 70, 3), NewFood("Silagem", FoodAttributeTypeEnum.DryMatterFormulationn, 30, 2) };
      diet.UpdateFoodAttributes();
      diet.UpdateTotals();
      service.Formulate(diet, false, true);
      var stored = diets.GetById(diet.DietFormulationnId);
      stored.UpdateFoodAttributes();
      stored.UpdateTotals();
      return stored;
    }

    [Fact]
    public void DietReportIsExportedWithItsCharts()
    {
      var diet = StoreDiet(NewFarm(), "Dieta relatório", 300, 450);

      AssertExported(new DietFormulationnPDFReportDTO(diet, NutrientsOf(diet, FormulationnEnum.Diet), user), diet);
    }

    [Fact]
    public void ConsolidatedDietReportIsExportedWithItsCharts()
    {
      var farm = NewFarm();
      var phases = new List<DietFormulationn> { StoreDiet(farm, "Recria", 300, 380), StoreDiet(farm, "Engorda", 380, 480) };
      var nutrientsOf = NutrientsOf(phases[0], FormulationnEnum.Diet);
      var consolidated = new ConsolidatedDietFormulationn();
      consolidated.Consolidate(phases, user, null, nutrientsOf, new NutrientService());

      AssertExported(new ConsolidatedDietFormulationnPDFReportDTO(consolidated, nutrientsOf, user), consolidated);
    }

    [Fact]
    public void RationReportIsExportedWithItsCharts()
    {
      var ration = new RationFormulationn
      {
        Name = "Ração relatório", Farm = NewFarm(), RationCategoryEnum = RationCategoryEnum.Calf, Consumption = 1,
        StartWeight = 200, EndWeight = 300, ConfinementDay = 60, AnimalQuantity = 50, MixTotal = 1000, BagTotal = 25, ExpirationDate = DateTime.Today.AddDays(90), Observation = "Lote 1"
      };
      var service = new RationFormulationnService(rations, new FoodAttributeRepository());
      service.Create(ration);
      ration.Food = new List<Food> { NewFood("Milho", FoodAttributeTypeEnum.RationPercent, 60, 3), NewFood("Farelo de soja", FoodAttributeTypeEnum.RationPercent, 40, 5) };
      service.Formulate(ration, false, true);
      var stored = rations.GetById(ration.RationFormulationnId);
      stored.UpdateFoodAttributes();

      AssertExported(new RationFormulationnPDFReportDTO(stored, NutrientsOf(stored, FormulationnEnum.Ration), user), stored);
    }

    [Fact]
    public void SupplementReportIsExportedWithItsCharts()
    {
      var supplement = new SupplementFormulationn
      {
        Name = "Suplemento relatório", Farm = NewFarm(), SupplementCategory = SupplementCategoryEnum.Production,
        PeriodFormulationn = PeriodFormulationnEnum.Dry, Consumption = 100, StartWeight = 300, EndWeight = 400,
        ConfinementDay = 90, AnimalQuantity = 50, SupplementProductType = SupplementProductTypeEnum.Mineral, MixTotal = 1000, BagTotal = 25, ExpirationDate = DateTime.Today.AddDays(90), Observation = "Lote 1"
      };
      var service = new SupplementFormulationnService(supplements);
      service.Create(supplement);
      supplement.Food = new List<Food> { NewFood("Sal", FoodAttributeTypeEnum.SupplementPercent, 55, 1), NewFood("Ureia", FoodAttributeTypeEnum.SupplementPercent, 45, 2) };
      service.Formulate(supplement, false, true);
      var stored = supplements.GetById(supplement.SupplementFormulationnId);
      stored.UpdateFoodAttributes();

      AssertExported(new SupplementFormulationnPDFReportDTO(stored, NutrientsOf(stored, FormulationnEnum.Supplement), user), stored);
    }

    [Fact]
    public void ReportOnAFormulationWithoutFoodsIsRefused()
    {
      var diet = new DietFormulationn { Name = "Dieta vazia", Farm = NewFarm(), PhaseEnum = PhaseEnum.Growth, StartWeight = 300, EndWeight = 450, AverageDailyGain = 1.5, DryMatterConsumption = 9, AnimalQuantity = 100 };
      new DietFormulationnService(diets, null).Create(diet);
      var stored = diets.GetById(diet.DietFormulationnId);

      var error = Assert.Throws<ValidationException>(() => new DietFormulationnPDFReportDTO(stored, NutrientsOf(stored, FormulationnEnum.Diet), user));
      Assert.Equal(StringsWords.AtLeastAFood, error.Message);
    }
  }
}
