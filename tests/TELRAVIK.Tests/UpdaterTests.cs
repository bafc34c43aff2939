/*
 * Runs the updater's handling of a downloaded food library and downloaded nutritional restrictions
 * against a freshly reset database. It records a user and one food owned by that user, then passes
 * the data to the services in the shape the update page hands over. Afterwards it checks that the
 * stored versions count as current, that the imported foods are listed by category, that the
 * user's own food is still offered, and that the restriction limits were stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using TELRAVIK.Infrastructure.Serialize;
using TELRAVIK.Update.Presentation;
using Unity;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>The updater program's domain work, through the services its own container (004 DomainContainer) resolves.</summary>
  [Collection("Database")]
  public class UpdaterTests
  {
    [Fact]
    public void DownloadedFoodLibraryAndRestrictionsAreApplied()
    {
      TestDatabase.Reset();
      // This test builds a container of its own instead of using TestServices, so it resolves the
      // services the updater program registers rather than the formulation program's.
      var container = new UnityContainer();
      DomainContainer.Register(container);
      var user = new User { Id = 7, Username = "ana", Password = "x", FirstName = "Ana", LastName = "Lima", Email = "ana@fazenda.br", Profile = ProfileEnum.Coordinator, Status = StatusUserEnum.Active };
      container.Resolve<IUserRepository>().Create(user);
      var special = new Food { FoodCategory = new FoodCategory { FoodCategoryTypeEnum = FoodCategoryTypeEnum.Default }, Nutrient = new Dictionary<string, FoodNutrient>(),
        FoodDefaultAttribute = new Dictionary<FoodDefaultAttributeTypeEnum, FoodAttribute> { { FoodDefaultAttributeTypeEnum.DryMatter, new FoodAttribute(90) } } };
      // This food sits in the Default category and has only a dry-matter attribute; the last
      // checks expect it to still be listed after the library update.
      container.Resolve<IFoodDefaultService>().Save(special, "Núcleo concorrente", user);

      // As UpdatePage.btn_update_Click receives them: the CSV lines of another machine's export, as JSON in Text.
      var lines = new List<string>
      {
        "\"Código\";\"Nome\";\"Categoria\";\"Matéria Seca (%)\";\"Proteína Bruta (%)\"",
        "\"01\";\"Milho\";\"Concentrados Energéticos\";\"88,5\";\"9\"",
        "\"02\";\"Farelo de soja\";\"Concentrados Proteicos\";\"89\";\"48\""
      };
      // The separators describe the lines above: fields are split on ';' and ',' is the decimal
      // mark, as in "88,5".
      var food = new FoodUpdate { MatrizVersion = 2, NutrientVersion = 1, Text = SerializeUtil.Serialize(lines), ListSeparator = ";", GroupSeparator = ".", DecimalSeparator = "," };
      // Lines is filled by deserializing Text back, which repeats the round trip done before the
      // service is called.
      food.Lines = SerializeUtil.Deserialize<ICollection<string>>(food.Text);
      container.Resolve<IFoodDefaultService>().UpdateFoodDefault(food);

      var restrictions = new NutritionalRestrictionsUpdate
      {
        RestrictionVersion = 4, DownloadDate = DateTime.UtcNow,
        Text = SerializeUtil.Serialize(new[] { new RestrictionDefaultImportDTO { RestrictionId = 2, Min = 0.5, Max = 2 } })
      };
      // The restriction payload is a JSON array of import entries, here a single one for
      // restriction 2 with limits 0.5 to 2.
      var entries = SerializeUtil.Deserialize<ICollection<RestrictionDefaultImportDTO>>(restrictions.Text);
      container.Resolve<IRestrictionDefaultService>().UpdateRestrictions(entries.ToList(), restrictions);

      // The next check finds nothing newer to offer.
      Assert.False(container.Resolve<IFoodUpdateRepository>().GetLastVersion().IsOutdated(new FoodUpdate { MatrizVersion = 2, NutrientVersion = 1 }));
      // The stored last version is compared with the same version numbers, so it must not be
      // reported as outdated.
      Assert.False(container.Resolve<INutritionalRestrictionsUpdateRepositorySQLite>().GetLastVersion().IsOutdated(new NutritionalRestrictionsUpdate { RestrictionVersion = 4 }));
      var categories = container.Resolve<IFoodCategoryService>();
      // The search text "milh" matches only Milho among the two imported foods; the category is
      // then picked by its type, Energy_Concentrates.
      ICollection<FoodCategory> library = categories.List("milh", user);
      Assert.Equal("Milho", Assert.Single(library.Single(c => c.FoodCategoryTypeEnum == FoodCategoryTypeEnum.Energy_Concentrates).Food).Name);
      // The user's own special food survives the reload and is offered to each formulation kind.
      foreach (FormulationnEnum kind in new[] { FormulationnEnum.Diet, FormulationnEnum.Ration, FormulationnEnum.Supplement })
        Assert.Equal("Núcleo concorrente", categories.List("", kind, user, 0).Single(c => c.FoodCategoryTypeEnum == FoodCategoryTypeEnum.Default).Food.Single().Name);
      // Reading the restriction back must return the imported Min of 0.5.
      Assert.Equal(0.5, container.Resolve<IRestrictionDefaultService>().GetAll().Single(r => r.RestrictionId == 2).Min);
    }
  }
}
