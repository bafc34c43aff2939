using System.Collections.Generic;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>The ration page's jobs, replayed with the calls and data the page hands to the domain.</summary>
  public class RationFlowTests
  {
    private static Food NewFood(string name, double percent)
    {
      return new Food
      {
        Name = name, ViewerName = name, IsSelected = true, Nutrient = new Dictionary<string, FoodNutrient>(),
        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute> { { FoodAttributeTypeEnum.RationPercent, new FoodAttribute(percent) }, { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(88) } }
      };
    }

    [Fact]
    public void BlendShareTypedInTheGridSplitsTheBlendsBatchKilosAmongItsFoods()
    {
      Food corn = NewFood("Milho", 40), soybeanMeal = NewFood("Farelo de soja", 20), core = NewFood("Núcleo", 40);
      var ration = new RationFormulationn { MixTotal = 1000 };
      var blend = new Blend { Name = "Pré-mistura", Formulationn = ration, Food = new Dictionary<string, Food> { { corn.Unique(), corn }, { soybeanMeal.Unique(), soybeanMeal } } };
      blend.ToFood();
      ration.Food = new List<Food> { blend, core };

      // RationFormulationnTableControl.UpdateDataGrid after 50 is typed in the blend's row (row 0).
      blend.UpdateFoodAttribute(FoodAttributeTypeEnum.RationPercent, 50);
      ration.UpdateFoodAttributes(0, null);
      ration.UpdateBlendAttributes(false);

      // Corn is 2/3 of the blend: 100/3 % of the ration and 2/3 of the blend's 500 kg of a 1000 kg batch.
      Assert.Equal(100.0 / 3, corn.FoodAttribute[FoodAttributeTypeEnum.RationPercent].Quantity.Value, 9);
      Assert.Equal(1000.0 / 3, corn.FoodAttribute[FoodAttributeTypeEnum.MixKg].Quantity.Value, 9);
    }

    [Fact]
    public void NewConsumptionPutsTheFoodLimitsBackToTheLibraryLimitsForThatConsumption()
    {
      // RationFormulationnTableControl.SetFoodSelected on a ration eaten at 2% of live weight: the library's
      // maximum (given for 2%) is the food's default, and its maximum for this consumption.
      Food mineral = NewFood("Calcário", 2);
      mineral.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMaxDefault, 3);
      mineral.UpdateFoodAttribute(FoodAttributeTypeEnum.NaturalMatterMax, 3 * 2 / 2.0);
      var ration = new RationFormulationn { Consumption = 2, Food = new List<Food> { mineral } };

      // RationFormulationnService.Update when the header's consumption becomes 1.5%.
      ration.Consumption = 1.5;
      ration.SetFoodRestrictionDefault();

      Assert.Equal(4, mineral.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMax].Quantity.Value, 9);
    }

    [Fact]
    public void ClearedShareCellCountsAsNoneOfTheBatch()
    {
      Food corn = NewFood("Milho", 60);
      var ration = new RationFormulationn { MixTotal = 1000, Food = new List<Food> { corn, NewFood("Núcleo", 40) } };

      // The grid's share cell is emptied (its TextBox is bound to QuantityText), then UpdateDataGrid runs.
      corn.FoodAttribute[FoodAttributeTypeEnum.RationPercent].QuantityText = "";
      ration.UpdateFoodAttributes(0, null);

      Assert.Equal(0, corn.FoodAttribute[FoodAttributeTypeEnum.MixKg].Quantity.Value);
    }
  }
}
