/*
 * Runs the potential average gain calculation three times on the same inputs, changing only gender
 * or breed type, and checks how each change moves the result.
 */
using TELRAVIK.Domain.Calculate;
using TELRAVIK.Domain.Calculate.Implementation;
using TELRAVIK.Domain.Enums;
using Xunit;

namespace TELRAVIK.Tests
{
  public class PotentialAverageGainTests
  {
    private readonly IPotentialAverageGainCalculation calculation = new PotentialAverageGainCalculation();

    [Fact]
    public void GainIsLowerForFemalesAndDairyCrossing()
    {
      double male = calculation.GetPotentialAverageGain(9, 300, 500, 1.2, BreedTypeEnum.Bos_Indicus, 0.5, GenderEnum.Full);
      double female = calculation.GetPotentialAverageGain(9, 300, 500, 1.2, BreedTypeEnum.Bos_Indicus, 0.5, GenderEnum.Female);
      double dairy = calculation.GetPotentialAverageGain(9, 300, 500, 1.2, BreedTypeEnum.Dairy_Crossing, 0.5, GenderEnum.Full);

      Assert.InRange(male, 0.3, 2.0);
      // With all other inputs equal, the female result must be the male result times this fixed
      // ratio, to six decimal places.
      Assert.Equal(21.6749 / 22.1498, female / male, 6);
      Assert.True(dairy < male);
    }
  }
}
