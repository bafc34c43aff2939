using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>Least-cost formulation: a ration's foods go through the optimizer input built by the ration page, the solve, and the ration service's save.</summary>
  [Collection("Database")]
  public class OptimizationTests
  {
    private readonly User user = new User { Id = 7, Username = "ana", Password = "x", FirstName = "Ana", LastName = "Lima", Profile = ProfileEnum.Nutritionist, Status = StatusUserEnum.Active };

    // A new database with a farm to hold the ration.
    private Farm NewFarm()
    {
      TestDatabase.Reset();
      TestServices.Get<IUserRepository>().Create(user);
      var customer = new Customer
      {
        Name = "Boa Vista", Code = "C1", Active = true, User = user, Address = new Address { City = "Goiânia" },
        Contact = new Dictionary<int, Contact> { { 1, new Contact { Name = "João", RepositoryMethod = RepositoryMethodEnum.Create } } },
        Farm = new List<Farm> { new Farm { Name = "Retiro", Address = new Address { City = "Goiânia" } } }
      };
      TestServices.Get<ICustomerRepository>().Create(customer);
      return customer.Farm.Single();
    }

    // Protein comes on dry matter and every food has 80% of it, so the ration sees corn 10%,
    // soybean meal 50% and cottonseed meal 30% protein, at 0.80, 2.00 and 1.50 a kilo.
    private static RationFormulationn NewRation()
    {
      return new RationFormulationn { Food = new List<Food> { NewFood("Milho", 12.5, 0.8), NewFood("Farelo de soja", 62.5, 2.0), NewFood("Farelo de algodão", 37.5, 1.5) } };
    }

    private static Food NewFood(string name, double protein, double price)
    {
      var food = new Food
      {
        Name = name, IsSelected = true, FoodCategory = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Energy_Concentrates },
        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>
        {
          { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(80) },
          { FoodAttributeTypeEnum.NaturalMatterValue, new FoodAttribute(price) },
          { FoodAttributeTypeEnum.RationPercent, new FoodAttribute(0) }
        }
      };
      food.Nutrient = new Dictionary<string, FoodNutrient> { { "Proteína Bruta (%)", new FoodNutrient { Food = food, Nutrient = Protein(null), Quantity = protein } } };
      return food;
    }

    private static Nutrient Protein(double? min)
    {
      return new Nutrient
      {
        Id = 2, Name = "Proteína Bruta", ColumnName = "Proteína Bruta (%)", NutrientTypeEnum = NutrientTypeEnum.GrossProtein, MultiplicationFactor = 0.01,
        IsRestriction = min != null, Min = min,
        Restriction = new Restriction { Id = 2, Nutrient = new Dictionary<string, Nutrient>(), RestrictionNonLinearityPoint = RestrictionNonLinearityPointEnum.Linear }
      };
    }

    // As the ration page does: food rows, the optimizer input with a minimum protein, the solve.
    private OptimizationDTO Optimize(RationFormulationn ration, double minProtein)
    {
      var food = new ObservableCollection<FoodDTO>(FoodDTOParser.Parse(ration.Food, user.Profile, FormulationnEnum.Ration, ration.Consumption));
      var nutrient = new Dictionary<string, Nutrient> { { "Proteína Bruta (%)", Protein(minProtein) } };
      OptimizationDTO optimization = OptimizationParser.ToOptimizationDTO(food, nutrient, FormulationnEnum.Ration, user);
      TestServices.Get<IOptimizationService>().Optimize(optimization, FormulationnEnum.Ration);
      return optimization;
    }

    private static double[] Shares(RationFormulationn ration)
    {
      return ration.Food.Select(f => f.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity.Value).ToArray();
    }

    [Fact]
    public void RationIsFormulatedToTheLeastCostMixAndSaved()
    {
      // Corn + soybean reach 20% protein at 75/25 for 1.10 a kilo; corn + cottonseed need
      // 50/50 for 1.15; so the least-cost mix leaves cottonseed out.
      Farm farm = NewFarm();
      var service = TestServices.Get<IRationFormulationnService>();
      var ration = new RationFormulationn
      {
        Name = "Ração mínimo custo", Farm = farm, RationCategoryEnum = RationCategoryEnum.Calf, Consumption = 1,
        StartWeight = 200, EndWeight = 300, ConfinementDay = 60, AnimalQuantity = 50, MixTotal = 1000, BagTotal = 25, ExpirationDate = DateTime.Today.AddDays(90)
      };
      service.Create(ration);
      ration.Food = NewRation().Food;

      OptimizationDTO optimization = Optimize(ration, 20);
      service.Formulate(ration, true, true);

      Assert.Equal(OptimizationQualityEnum.Optimal, optimization.Result.Quality);
      // The stored foods come back sorted by their shown names.
      IDictionary<string, double> shares = TestServices.Get<IRationFormulationnRepository>().GetById(ration.RationFormulationnId).Food.ToDictionary(f => f.Name, f => f.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity.Value);
      Assert.Equal(75, shares["Milho"], 9);
      Assert.Equal(25, shares["Farelo de soja"], 9);
      Assert.Equal(0, shares["Farelo de algodão"]);
    }

    [Fact]
    public void FoodLeftOutShowsThePriceAtWhichItWouldEnter()
    {
      // The shadow prices are 0.50 for the share total and 0.03 per protein point, so
      // cottonseed (30 points) would enter at 0.50 + 30 * 0.03 = 1.40 instead of 1.50.
      RationFormulationn ration = NewRation();

      OptimizationDTO optimization = Optimize(ration, 20);

      FoodDTO cottonseed = optimization.Decision["f2"].FoodDTO;
      Assert.True(cottonseed.VisibilityReduceCost);
      Assert.Equal(1.4, ration.Food.ElementAt(2).FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity);
      Assert.False(optimization.Decision["f0"].FoodDTO.VisibilityReduceCost);
      Assert.Null(ration.Food.ElementAt(1).FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity);
    }

    [Fact]
    public void InfeasibleRationIsRelaxedAndStillGetsShares()
    {
      // No mix of these foods reaches 60% protein: the protein row is relaxed and solved again.
      RationFormulationn ration = NewRation();

      OptimizationDTO optimization = Optimize(ration, 60);

      Assert.Equal(OptimizationQualityEnum.Infeasible, optimization.Result.Quality);
      Assert.Equal(100, ration.SumRationPercent(), 9);
      Assert.All(Shares(ration), s => Assert.InRange(s, 0, 100));
      Assert.All(optimization.Decision.Values, d => Assert.False(d.FoodDTO.VisibilityReduceCost));
    }
  }
}
