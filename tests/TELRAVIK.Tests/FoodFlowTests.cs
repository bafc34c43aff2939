using TELRAVIK.Domain.Services;
using Xunit;

namespace TELRAVIK.Tests
{
  /// <summary>The food library page's jobs, with the data the page hands to the domain.</summary>
  [Collection("Database")]
  public class FoodFlowTests
  {
    [Fact]
    public void EmptyLibraryGivesNoLinesSoNothingIsUploaded()
    {
      TestDatabase.Reset();

      // FoodListPage.upload_Yes sends a backup to the server only when the export has lines.
      Assert.Empty(TestServices.Get<IFoodDefaultService>().ExportAllCSV(";"));
    }
  }
}
