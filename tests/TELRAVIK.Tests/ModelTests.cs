/*
 * Apart from the ratio test, which resolves INutrientService, these tests build models in memory.
 * They check ration and diet nutrient totals, the diet cost per arroba, the energy restriction
 * result and the diet's maximum check. They also check a ratio restriction's limits and status,
 * and the version comparisons for the food library and the program. NewFood builds a selected food
 * with two nutrients, a dry matter value and one share attribute.
 */
using System;
using System.Collections.Generic;
using Resources.Languages;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Services;
using Xunit;

namespace TELRAVIK.Tests
{
  public class ModelTests
  {
    /// <summary>
    /// Shared nutrient definitions with a factor of 0.01. NewFood keys each food's nutrients by
    /// ColumnName, and the result lookups use the same key.
    /// </summary>
    private static readonly Nutrient Protein = new Nutrient { Id = 7, ColumnName = "PB (%)", MultiplicationFactor = 0.01, NutrientTypeEnum = NutrientTypeEnum.GrossProtein };
    private static readonly Nutrient Energy = new Nutrient { Id = 3, ColumnName = "Energia metabolizável (Mcal/kg)", MultiplicationFactor = 0.01, NutrientTypeEnum = NutrientTypeEnum.Energy };

    /// <summary>
    /// The share attribute is a parameter: ration tests pass RationPercent and diet tests pass
    /// DryMatterFormulationn.
    /// </summary>
    private static Food NewFood(FoodCategoryTypeEnum category, double dryMatter, FoodAttributeTypeEnum share, double percent, double protein, double energy)
    {
      var food = new Food { Name = category.ToString(), IsSelected = true, FoodCategory = new FoodCategory { FoodCategoryTypeEnum = category } };
      food.Nutrient = new Dictionary<string, FoodNutrient>
      {
        { Protein.ColumnName, new FoodNutrient { Food = food, Nutrient = Protein, Quantity = protein } },
        { Energy.ColumnName, new FoodNutrient { Food = food, Nutrient = Energy, Quantity = energy } }
      };
      food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatter, dryMatter);
      food.UpdateFoodAttribute(share, percent);
      return food;
    }

    [Fact]
    public void RationTotalsAreOnNaturalMatterAndGetNdtFromEnergy()
    {
      // A library food gives dry-matter amounts (converted by its 90% dry matter); a special
      // product gives them as fed.
      var ration = new RationFormulationn
      {
        Food = new List<Food>
        {
          NewFood(FoodCategoryTypeEnum.Energy_Concentrates, 90, FoodAttributeTypeEnum.RationPercent, 60, 10, 3.0),
          NewFood(FoodCategoryTypeEnum.Default, 50, FoodAttributeTypeEnum.RationPercent, 40, 20, 1.0)
        }
      };

      var result = ration.GetNutrientResult();

      // Corn's 10% protein on 90% dry matter becomes 9 as fed; times 0.6 that gives 5.4. Adding
      // the special product's 20 × 0.4 = 8 gives 13.4.
      Assert.Equal(9 * 0.6 + 20 * 0.4, result[Protein.ColumnName].Result, 9);
      Assert.Equal(2.7 * 0.6 + 1.0 * 0.4, result[Energy.ColumnName].Result, 9);
      // NDT is derived from the energy total: 2.02 / (4.409 × 0.82) × 100 ≈ 55.87.
      Assert.Equal((2.7 * 0.6 + 1.0 * 0.4) / (4.409 * 0.82) * 100, result[Food.NDTColumnName].Result, 9);
    }

    [Fact]
    public void DietCostPerArrobaCountsTheOtherCostOnce()
    {
      // 150 kg at 1.5 kg a day gives 100 days; each day costs 2 operational plus 300 / 100 other.
      var diet = new DietFormulationn
      {
        Food = new List<Food>(), DryMatterConsumption = 10, StartWeight = 350, EndWeight = 500, AverageDailyGain = 1.5,
        InputYield = 50, OutYield = 54, OperationalCost = 2, OtherCost = 300
      };

      // Operational cost is 2 × 100 days = 200; adding the other cost of 300 once gives 500. That
      // total is divided by the arrobas produced from the weights and yields.
      Assert.Equal(500 / diet.CalcArrobaProduced(), diet.CalcArrobaProducedCostTotal(), 9);
    }

    [Fact]
    public void DietEnergyRestrictionReadsTheGainEnergyOfItsFoods()
    {
      var diet = new DietFormulationn
      {
        Food = new List<Food> { NewFood(FoodCategoryTypeEnum.Energy_Concentrates, 88, FoodAttributeTypeEnum.DryMatterFormulationn, 100, 12, 2.8) }
      };

      var result = diet.GetNutrientResult();

      // At 100% of dry matter the diet's energy is the food's 2.8, which this cubic turns into
      // about 1.2297.
      double elg = 1.42 * 2.8 - 0.174 * 2.8 * 2.8 + 0.0122 * 2.8 * 2.8 * 2.8 - 1.65;
      Assert.Equal(elg, new RestrictionEnergy { ProfileEnum = ProfileEnum.Coordinator }.GetResult(result), 9);
    }

    [Fact]
    public void DietCheckRefusesAFoodAboveItsMaximum()
    {
      var food = NewFood(FoodCategoryTypeEnum.Fodder_Other, 35, FoodAttributeTypeEnum.DryMatterFormulationn, 100, 8, 2.2);
      // The food is 100% of the diet's dry matter against a maximum of 60, so the check throws.
      food.UpdateFoodAttribute(FoodAttributeTypeEnum.DryMatterMax, 60);
      var diet = new DietFormulationn { Food = new List<Food> { food } };

      var error = Assert.Throws<ValidationException>(() => diet.FormulationnIsOk(diet.GetNutrientResult(), FormulationnEnum.Diet));

      // The message is the localized OutResult text with Environment.NewLine filled in.
      Assert.Equal(string.Format(StringsWords.OutResult, Environment.NewLine), error.Message);
    }

    [Fact]
    public void RatioRestrictionTakesTheSavedMinimumAndFailsBelowIt()
    {
      var calcium = new Nutrient { Id = 20, ColumnName = "Ca (%)" };
      var phosphorus = new Nutrient { Id = 21, ColumnName = "P (%)" };
      var restriction = new Restriction
      {
        Id = 5,
        Name = "Ca:P",
        Min = 1.5,
        Max = 3,
        RestrictionNonLinearityPoint = RestrictionNonLinearityPointEnum.CaPerP,
        Nutrient = new Dictionary<string, Nutrient> { { calcium.ColumnName, calcium }, { phosphorus.ColumnName, phosphorus } },
        RestrictionFormulationn = new Restriction { Min = 2.5 }
      };
      // ToNutrient takes Min 2.5 from RestrictionFormulationn over the restriction's own 1.5 and
      // keeps Max at 3.
      var nutrient = restriction.ToNutrient();
      var totals = new Dictionary<string, Nutrient>
      {
        { calcium.ColumnName, new Nutrient { Result = 0.8 } },
        { phosphorus.ColumnName, new Nutrient { Result = 0.4 } }
      };

      var list = new Dictionary<string, Nutrient>();
      // GetNutrientList adds the ratio to the empty list under the restriction's name, computing
      // it from the calcium and phosphorus totals: 0.8 / 0.4 = 2.0.
      TestServices.Get<INutrientService>().GetNutrientList(list, new Dictionary<string, Nutrient> { { nutrient.ColumnName, nutrient } }, totals);

      Assert.Equal(2.5, nutrient.Min);
      Assert.Equal(3, nutrient.Max);
      Assert.Equal(2.0, list["Ca:P"].Result, 9);
      // 2.0 is below the minimum of 2.5, so the status is Error.
      Assert.Equal(InputStatusEnum.Error, list["Ca:P"].GetInputStatusEnum());
    }

    [Fact]
    public void FoodLibraryIsOutdatedByANewerMatrixOrNutrientVersion()
    {
      var local = new FoodUpdate { MatrizVersion = 3, NutrientVersion = 5 };

      // The matrix version is compared first. A higher matrix is newer even at nutrient version 0,
      // and a lower matrix is not newer even at nutrient version 9. At an equal matrix, a higher
      // nutrient version decides.
      Assert.True(local.IsOutdated(new FoodUpdate { MatrizVersion = 3, NutrientVersion = 6 }));
      Assert.True(local.IsOutdated(new FoodUpdate { MatrizVersion = 4, NutrientVersion = 0 }));
      Assert.False(local.IsOutdated(new FoodUpdate { MatrizVersion = 3, NutrientVersion = 5 }));
      Assert.False(local.IsOutdated(new FoodUpdate { MatrizVersion = 2, NutrientVersion = 9 }));
    }

    // App.Version: the formulation program's own version is read from its build, so an offer of that same version is not newer.
    [Fact]
    public void FormulationProgramVersionIsReadFromItsBuild()
    {
      // The version is read from the Formulation.Presentation assembly, so the offered 1.0.0 must
      // not count as newer than that build.
      var version = new ApplicationUpdate(typeof(TELRAVIK.Formulation.Presentation.DomainContainer).Assembly, ApplicationEnum.Formulationn, DateTime.Today);

      Assert.False(version.CheckNewUpdate(new ApplicationUpdate(1, 0, 0, ApplicationEnum.Formulationn, DateTime.Today, 0)));
    }
  }
}
