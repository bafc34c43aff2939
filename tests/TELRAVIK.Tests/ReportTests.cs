/*
 * Stores diet, ration and supplement formulations through their services, reads each back from its
 * repository, then builds its PDF report DTO from the formulation, its nutrient totals and the
 * user. Every test first calls NewFarm, which resets the shared database and recreates the user,
 * customer and farm the formulations hang on. NutrientsOf computes totals into the repository's
 * nutrient dictionary. AssertExported clears earlier chart images before exporting, so its checks
 * only see files from this run. One test searches the document's DDL text instead of a PDF, and
 * another expects a formulation with no foods to be refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MigraDocCore.DocumentObjectModel.IO;
using PdfSharpCore.Pdf.IO;
using Resources.Languages;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Infrastructure.Convert;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>Formulation reports: each formulation is stored through its service, read back as the formulation page reads it, and exported to a PDF with its charts.</summary>
  [Collection("Database")]
  public class ReportTests
  {
    /// <summary>
    /// Fixed-id user, created in the repository by NewFarm after each reset; its Coordinator
    /// profile picks the diet restriction defaults in NutrientsOf, and it is passed to every
    /// report.
    /// </summary>
    private readonly User user = new User { Id = 7, Username = "ana", Password = "x", FirstName = "Ana", LastName = "Lima", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };

    // A new database with a farm to hold the formulation.
    private Farm NewFarm()
    {
      // Reset comes first so the user and customer below go into an empty database; the Database
      // collection keeps these tests from running in parallel with other classes that reset it.
      TestDatabase.Reset();
      TestServices.Get<IUserRepository>().Create(user);
      var customer = new Customer
      {
        Name = "Boa Vista", Code = "C1", Active = true, User = user, Address = new Address { City = "Goiânia", State = "GO" },
        Contact = new Dictionary<int, Contact> { { 1, new Contact { Name = "João", RepositoryMethod = RepositoryMethodEnum.Create } } },
        Farm = new List<Farm> { new Farm { Name = "Retiro", Address = new Address { City = "Goiânia", State = "GO" } } }
      };
      TestServices.Get<ICustomerRepository>().Create(customer);
      // The farm is taken from the customer object after Create; Single requires the list to hold
      // exactly one farm.
      return customer.Farm.Single();
    }

    // A food with its share of the formulation, its price and dry matter, and values for the nutrients the charts use.
    private Food NewFood(string name, FoodAttributeTypeEnum share, double percent, double nutrientValue)
    {
      // The share attribute key depends on the kind: callers pass DryMatterFormulationn for diets,
      // RationPercent for rations and SupplementPercent for supplements.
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
        // Every chart nutrient gets the same value, so a food's nutrients are equal across all
        // seven columns.
        food.Nutrient[column] = new FoodNutrient { Quantity = nutrientValue };
      }
      return food;
    }

    // The nutrient totals of the formulation, as the formulation page shows them.
    private IDictionary<string, Nutrient> NutrientsOf(Formulationn formulationn, FormulationnEnum kind)
    {
      // The dictionary from GetAll is what this helper returns, so GetNutrientList is relied on to
      // write the totals into it in place.
      var all = TestServices.Get<INutrientRepository>().GetAll(kind);
      var restrictions = new Dictionary<string, Nutrient>();
      // A diet's page merges its energy and protein restrictions (limits left open here, so the report's own check passes).
      if (formulationn is DietFormulationn diet)
        foreach (var restriction in TestServices.Get<IRestrictionDietDefaultRepository>().List(user.Profile, diet).Values)
        {
          var nutrient = restriction.ToNutrient();
          nutrient.Min = nutrient.Max = null;
          restrictions.Add(nutrient.ColumnName, nutrient);
        }
      TestServices.Get<INutrientService>().GetNutrientList(all, restrictions, formulationn.GetNutrientResult());
      return all;
    }

    // The report is exported with the sections the PDF viewer offers; it has pages, and its charts were drawn to image files.
    private void AssertExported(BasePDFReportDTO report, Formulationn formulationn)
    {
      // Old chart images with this formulation's name prefix are deleted first; otherwise the
      // NotEmpty check could pass on files left by an earlier run.
      foreach (var chart in Directory.GetFiles(Path.GetTempPath(), formulationn.Name + "*.png")) File.Delete(chart);
      string path = Path.Combine(Path.GetTempPath(), formulationn.Name + ".pdf");

      // Export gets the sections the PDF service offers for this formulation, as the viewer would.
      report.Export(path, TestServices.Get<IPDFService>().GetSections(formulationn));

      Assert.True(PdfReader.Open(path, PdfDocumentOpenMode.Import).PageCount > 0);
      Assert.NotEmpty(Directory.GetFiles(Path.GetTempPath(), formulationn.Name + "*.png"));
    }

    /// <summary>
    /// Creates the diet before it has foods, then sets a 70/30 dry matter split, updates attributes
    /// and totals, and formulates. The copy read back from the repository gets its attributes and
    /// totals recomputed before a report uses it.
    /// </summary>
    private DietFormulationn StoreDiet(Farm farm, string name, double startWeight, double endWeight)
    {
      var service = TestServices.Get<IDietFormulationnService>();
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
      var stored = TestServices.Get<IDietFormulationnRepository>().GetById(diet.DietFormulationnId);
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

    // The sections the PDF viewer offers and the diet's indication are named by their texts, not by [[member]];
    // the intake shows its unit before the percent of live weight, and foods not yet in a mixer still get their row.
    [Fact]
    public void DietReportShowsItsTextsAndFoodsNotYetInAMixer()
    {
      var diet = StoreDiet(NewFarm(), "Dieta textos", 300, 450);
      // A mixer is set up, and the foods are not loaded in it yet.
      diet.MixerIsOnReport = true;
      // One mixer of capacity 1000 with adjust 100, and no food assigned to it.
      diet.Mixer = new Dictionary<int, Mixer> { { 1, new Mixer { Order = 1, MixerAttribute = new Dictionary<MixerAttributeTypeEnum, MixerAttribute>
        { { MixerAttributeTypeEnum.Capacity, new MixerAttribute(1000) }, { MixerAttributeTypeEnum.MixerAdjust, new MixerAttribute(100) } } } } };
      var report = new DietFormulationnPDFReportDTO(diet, NutrientsOf(diet, FormulationnEnum.Diet), user);
      // Sections are set directly because CreateDocument is called here without Export.
      report.ReportSection = TestServices.Get<IPDFService>().GetSections(diet);

      // DdlWriter turns the MigraDoc document into its DDL text, so the texts can be searched
      // without rendering a PDF.
      string text = DdlWriter.WriteToString(report.CreateDocument());

      Assert.Contains(string.Format("{0} - {1}", StringsWords.BreedTypeEnum_Bos_Indicus, StringsWords.PhaseEnum_Growth), text);
      // The intake is the diet's dry matter consumption of 9, formatted with three decimals,
      // followed by the unit and an opening parenthesis.
      Assert.Contains(string.Format("{0} {1} (", ConvertUtil.ToString(9.0, 3), StringsWords.DayKg), text);
      Assert.DoesNotContain("[[", text);
      Assert.Equal(StringsWords.ReportSectionTypeEnum_Economic_Data, report.ReportSection[ReportSectionTypeEnum.Economic_Data].Name);
    }

    [Fact]
    public void ConsolidatedDietReportIsExportedWithItsCharts()
    {
      var farm = NewFarm();
      // Two phases on the same farm, the second starting at the weight where the first ends.
      var phases = new List<DietFormulationn> { StoreDiet(farm, "Recria", 300, 380), StoreDiet(farm, "Engorda", 380, 480) };
      // Nutrient totals from the first phase only are given to both the consolidation and the
      // report.
      var nutrientsOf = NutrientsOf(phases[0], FormulationnEnum.Diet);
      var consolidated = new ConsolidatedDietFormulationn();
      // Besides the phases, consolidation needs the user, the restriction default repository and
      // the nutrient service.
      consolidated.Consolidate(phases, user, TestServices.Get<IRestrictionDietDefaultRepository>(), nutrientsOf, TestServices.Get<INutrientService>());

      AssertExported(new ConsolidatedDietFormulationnPDFReportDTO(consolidated, nutrientsOf, user), consolidated);
    }

    [Fact]
    public void RationReportIsExportedWithItsCharts()
    {
      // Ration with a consumption of 1, a mix total of 1000 and a bag total of 25; the food shares
      // set below are 60 and 40 percent.
      var ration = new RationFormulationn
      {
        Name = "Ração relatório", Farm = NewFarm(), RationCategoryEnum = RationCategoryEnum.Calf, Consumption = 1,
        StartWeight = 200, EndWeight = 300, ConfinementDay = 60, AnimalQuantity = 50, MixTotal = 1000, BagTotal = 25, ExpirationDate = DateTime.Today.AddDays(90), Observation = "Lote 1"
      };
      var service = TestServices.Get<IRationFormulationnService>();
      service.Create(ration);
      ration.Food = new List<Food> { NewFood("Milho", FoodAttributeTypeEnum.RationPercent, 60, 3), NewFood("Farelo de soja", FoodAttributeTypeEnum.RationPercent, 40, 5) };
      // Unlike the diet, the ration is formulated without UpdateFoodAttributes or UpdateTotals
      // first; only the stored copy gets UpdateFoodAttributes.
      service.Formulate(ration, false, true);
      var stored = TestServices.Get<IRationFormulationnRepository>().GetById(ration.RationFormulationnId);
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
      var service = TestServices.Get<ISupplementFormulationnService>();
      service.Create(supplement);
      supplement.Food = new List<Food> { NewFood("Sal", FoodAttributeTypeEnum.SupplementPercent, 55, 1), NewFood("Ureia", FoodAttributeTypeEnum.SupplementPercent, 45, 2) };
      service.Formulate(supplement, false, true);
      var stored = TestServices.Get<ISupplementFormulationnRepository>().GetById(supplement.SupplementFormulationnId);
      stored.UpdateFoodAttributes();

      AssertExported(new SupplementFormulationnPDFReportDTO(stored, NutrientsOf(stored, FormulationnEnum.Supplement), user), stored);
    }

    [Fact]
    public void ReportOnAFormulationWithoutFoodsIsRefused()
    {
      // The diet is created without any foods and read back, so the report is built on a
      // formulation with none.
      var diet = new DietFormulationn { Name = "Dieta vazia", Farm = NewFarm(), PhaseEnum = PhaseEnum.Growth, StartWeight = 300, EndWeight = 450, AverageDailyGain = 1.5, DryMatterConsumption = 9, AnimalQuantity = 100 };
      TestServices.Get<IDietFormulationnService>().Create(diet);
      var stored = TestServices.Get<IDietFormulationnRepository>().GetById(diet.DietFormulationnId);

      // NutrientsOf also runs inside the lambda, so the expected message is what ties the
      // exception to the missing-foods check.
      var error = Assert.Throws<ValidationException>(() => new DietFormulationnPDFReportDTO(stored, NutrientsOf(stored, FormulationnEnum.Diet), user));
      Assert.Equal(StringsWords.AtLeastAFood, error.Message);
    }
  }
}
