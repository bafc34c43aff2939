/*
 * Builds models in memory, runs them through the DTO parsers, OptimizationParser, ConvertUtil and
 * SerializeUtil, and asserts on the rows, optimization model, change flags, text and reports they
 * return. Each test builds its own objects, and the class is in no xUnit collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Infrastructure.Serialize;
using Xunit;

namespace TELRAVIK.Tests
{
  public class DtoTests
  {
    /// <summary>
    /// Every food is selected, in the default category, without nutrients, with dry matter 88 and
    /// DryMatterFormulationn 0; BlendPercent is added only when a percent is given, so null leaves
    /// the key out, as for the hay.
    /// </summary>
    private static Food NewFood(string name, double? blendPercent)
    {
      var food = new Food
      {
        Name = name,
        IsSelected = true,
        FoodCategory = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Default },
        Nutrient = new Dictionary<string, FoodNutrient>(),
        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>
        {
          { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(88) },
          { FoodAttributeTypeEnum.DryMatterFormulationn, new FoodAttribute(0) }
        }
      };
      if (blendPercent.HasValue)
      {
        food.FoodAttribute.Add(FoodAttributeTypeEnum.BlendPercent, new FoodAttribute(blendPercent.Value));
      }
      return food;
    }

    [Fact]
    public void BlendIsFormulatedThroughItsComponentsKeptInProportionToTheLargest()
    {
      var hay = NewFood("Feno", null);
      var corn = NewFood("Milho", 40);
      // Soy's 60 is the larger blend percent, which makes it the major component checked below.
      var soy = NewFood("Soja", 60);
      var blend = new Blend
      {
        Name = "Mistura",
        IsSelected = true,
        FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>
        {
          { FoodAttributeTypeEnum.DryMatter, new FoodAttribute(88) },
          { FoodAttributeTypeEnum.DryMatterMin, new FoodAttribute(10) }
        },
        Food = new Dictionary<string, Food> { { "milho", corn }, { "soja", soy } }
      };

      // Hay is parsed first and the blend second, so rows[1] is the blend's row.
      var rows = new ObservableCollection<FoodDTO>(FoodDTOParser.Parse(new List<Food> { hay, blend }, ProfileEnum.Nutritionist, FormulationnEnum.Diet));
      FoodDTO blendRow = rows[1];
      Assert.True(blendRow.FoodIsBlend);
      Assert.False(blendRow.IsBlend);
      // Each component row must belong to a blend, point back to this blend row and hide its
      // checkbox.
      Assert.All(blendRow.FoodBlend, c => Assert.True(c.FoodBelongToBlend() && c.BlendParent == blendRow && !c.ShowCheckbox));
      Assert.Same(soy, blendRow.MajorFoodBlend.Food);
      // The blend's DryMatter is read-only while its own DryMatterMin stays editable.
      Assert.True(blendRow.FoodAttribute[FoodAttributeTypeEnum.DryMatter].InputReadOnly);
      Assert.False(blendRow.FoodAttribute[FoodAttributeTypeEnum.DryMatterMin].InputReadOnly);
      Assert.True(blendRow.FoodBlend.First().FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].InputReadOnly);

      OptimizationDTO optimization = OptimizationParser.ToOptimizationDTO(rows, new Dictionary<string, Nutrient>(), FormulationnEnum.Diet, new User { Profile = ProfileEnum.Nutritionist });

      // The blend row is no variable of its own: its components are.
      Assert.Equal(new[] { "f0", "f1", "f2" }, optimization.Decision.Keys.ToArray());
      // Variables follow the parse order, with the blend replaced by its components in dictionary
      // order: hay f0, corn f1, soy f2.
      Assert.Equal(new[] { hay, corn, soy }, optimization.Decision.Values.Select(d => d.FoodDTO.Food).ToArray());
      OptimizationBlendRestrictionDTO blendRestriction = Assert.Single(optimization.BlendRestriction);
      // The blend's DryMatterMin of 10 arrives as the fraction 0.1.
      Assert.Equal(0.1, blendRestriction.Min.Value, 10);
      Assert.Equal("f2", blendRestriction.Major.Variable);
      // Each component's share is its BlendPercent over the major's: corn 40 / 60, soy 60 / 60 =
      // 1.
      Assert.Equal(40.0 / 60, blendRestriction.Food["f1"].ProportionalMajorBlend, 10);
      Assert.Equal(1.0, blendRestriction.Food["f2"].ProportionalMajorBlend, 10);
    }

    [Fact]
    public void NutrientLimitEditFlagsOnlyARealChange()
    {
      // Min and Max start equal to their defaults, so the DTO starts unchanged.
      var nutrient = new Nutrient { Name = "PB", Min = 12, Max = 14, MinDefault = 12, MaxDefault = 14 };
      var diet = new DietFormulationn { FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized };
      NutrientDTO dto = NutrientDTOParser.Parse(nutrient, ProfileEnum.Nutritionist, diet);

      // Writing back the default's own text is not a change.
      dto.Min = dto.MinDefaultText;
      Assert.False(dto.IsChanged);

      // ToString keeps the current culture's decimal separator, and the parsed 13.5 is written
      // through to the model.
      dto.Min = 13.5.ToString();
      Assert.True(dto.IsChanged);
      Assert.Equal(13.5, nutrient.Min);

      // Empty text clears the model's Max to null while the default text still reads 14.
      dto.Max = "";
      Assert.Null(nutrient.Max);
      Assert.Equal(14.0, TELRAVIK.Infrastructure.Convert.ConvertUtil.ToDouble(dto.MaxDefaultText));
    }

    [Fact]
    public void NumberIsFormattedWithTheDecimalsAskedFor()
    {
      // The expected side is formatted the same way, so the check holds under any culture.
      Assert.Equal(1234.0.ToString("N2"), TELRAVIK.Infrastructure.Convert.ConvertUtil.FormatDouble("1234", 2));
    }

    [Fact]
    public void ExportedFormulationsComeBackGroupedByKindWithUniqueNames()
    {
      var export = new FormulationnImportDTO();
      export.Formulationn.Add(new DietFormulationn { Name = "Engorda" });
      export.Formulationn.Add(new SupplementFormulationn { Name = "Engorda" });
      // Two diets share a name with each other and with a supplement.
      export.Formulationn.Add(new DietFormulationn { Name = "Engorda" });

      // A serialize and deserialize round trip, so the checks apply to what a saved export reads
      // back as.
      var file = SerializeUtil.Deserialize<FormulationnImportDTO>(SerializeUtil.Serialize(export));
      IDictionary<FormulationnEnum, IDictionary<string, Formulationn>> byKind = file.GetFormulationn();

      Assert.Equal(3, file.Count());
      // The second diet becomes "Engorda (1)" while the supplement keeps "Engorda", so names only
      // need to be unique within a kind.
      Assert.Equal(new[] { "Engorda", "Engorda (1)" }, byKind[FormulationnEnum.Diet].Keys.ToArray());
      Assert.All(byKind[FormulationnEnum.Diet], p => Assert.Equal(p.Key, p.Value.Name));
      Assert.IsType<SupplementFormulationn>(byKind[FormulationnEnum.Supplement]["Engorda"]);
    }

    [Fact]
    public void FoodImportReportListsFailingRowsInOrder()
    {
      var report = new FoodDefaultImportReportDTO();
      // An empty report shows only the updated-bank message.
      Assert.Equal(Resources.Languages.StringsWords.UpdatedVersionFoodBanc, report.ShowMessage());

      report.Error.Add(7, new ErrorReportDTO<Food> { Model = new Food { Name = "Milho" }, ExceptionMessage = "MS inválida" });
      // Rows are added out of order and one without a model; output is sorted by row, as "row:
      // message" without a model and "row - name: message" with one.
      report.Error.Add(3, new ErrorReportDTO<Food> { ExceptionMessage = "Linha incompleta" });

      // Lines are trimmed and blank ones dropped, so spacing in the message does not matter.
      string[] lines = report.ShowMessage().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
      Assert.Equal(new[] { Resources.Languages.StringsWords.NotUpdateFoodBanc, "3: Linha incompleta", "7 - Milho: MS inválida" }, lines);
    }
  }
}
