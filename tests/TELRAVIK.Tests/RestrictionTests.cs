/*
 * Round-trips the default nutritional restrictions through an Excel file with the restriction
 * default service, and checks the version record an import leaves. A file lacking a required sheet
 * must be refused without changing stored limits or the version.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resources.Languages;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using Xunit;

namespace TELRAVIK.Tests
{
  [Collection("Database")]
  public class RestrictionTests
  {
    /// <summary>
    /// Updates the one restriction given by id, setting both its limits.
    /// </summary>
    private static void SetLimits(IRestrictionDefaultService service, int id, double? min, double? max)
    {
      service.UpdateRestrictions(new List<RestrictionDefaultImportDTO> { new RestrictionDefaultImportDTO { RestrictionId = id, Min = min, Max = max } });
    }

    [Fact]
    public void DefaultsExportedToExcelAreImportedBackAsALocalVersion()
    {
      TestDatabase.Reset();
      var service = TestServices.Get<IRestrictionDefaultService>();
      string file = Path.Combine(Path.GetTempPath(), "restrictions-test.xlsx");
      SetLimits(service, 2, 0.5, 2);
      service.Export(file);

      // After export the limits change to 9 and no maximum, so only a working import brings back
      // 0.5 and 2.
      SetLimits(service, 2, 9, null);
      service.Import(file);

      var stored = service.GetAll().Single(r => r.RestrictionId == 2);
      Assert.Equal(0.5, stored.Min);
      Assert.Equal(2, stored.Max);
      // Restriction 1 was never set and stays without a minimum after import.
      Assert.Null(service.GetAll().Single(r => r.RestrictionId == 1).Min);
      var version = TestServices.Get<INutritionalRestrictionsUpdateRepositorySQLite>().GetLastVersion();
      // The import is recorded as version 1 with no LastUpdate.
      Assert.Equal(1, version.RestrictionVersion);
      Assert.Null(version.LastUpdate);
    }

    [Fact]
    public void FileWithoutEverySheetIsRefusedAndChangesNothing()
    {
      TestDatabase.Reset();
      var service = TestServices.Get<IRestrictionDefaultService>();
      string file = Path.Combine(Path.GetTempPath(), "restrictions-diet-only.xlsx");
      // The generated workbook holds only a "Dieta" sheet.
      TestServices.Get<IExcelService>().GenerateFile(file, new Dictionary<string, List<RestrictionDietDefaultImportDTO>>
      {
        { "Dieta", new List<RestrictionDietDefaultImportDTO> { new RestrictionDietDefaultImportDTO { RestrictionId = 2, Min = 1, Max = 3 } } }
      });

      var error = Assert.Throws<ValidationException>(() => service.Import(file));

      Assert.Equal(StringsWords.ErrorReadFile, error.Message);
      Assert.Null(service.GetAll().Single(r => r.RestrictionId == 2).Min);
      Assert.Null(TestServices.Get<INutritionalRestrictionsUpdateRepositorySQLite>().GetLastVersion());
    }
  }
}
