/*
 * Estimates potential average gain. It averages the two weights and divides a breed-adjusted power
 * of that mean by a fitted quadratic in mean weight, intake and daily gain. The intake left over,
 * scaled by elgResult, then goes into a gender-specific power-law gain.
 */
using TELRAVIK.Domain.Enums;
using System;

namespace TELRAVIK.Domain.Calculate.Implementation
{
    public class PotentialAverageGainCalculation : IPotentialAverageGainCalculation
    {
        public double GetPotentialAverageGain(double dryMatterConsumption, double startWeight, double endWeight, double averageDailyGain, BreedTypeEnum breedType, double elgResult, GenderEnum gender)
        {
            double MSC = dryMatterConsumption;
            double pMaturo = (endWeight + startWeight) / 2;
            double GMD = averageDailyGain;

            double BW = 0.78232405891980360315316539668799 * pMaturo;
            // Example: a mean weight of 400 gives 0.085 × 89.44 ≈ 7.60, or ≈ 8.36 after the 1.1
            // factor, which is applied only for Dairy_Crossing.
            double p = breedType.Equals(BreedTypeEnum.Dairy_Crossing) ? 0.085 * Math.Pow(pMaturo, 0.75) * 1.1 : 0.085 * Math.Pow(pMaturo, 0.75);

            double result = 1.529153655 +
                            0.005638876 * pMaturo +
                            -0.331595205 * MSC +
                            0.758073828 * GMD +
                            -0.000442856 * pMaturo * MSC +
                            0.023273148 * Math.Pow(MSC, 2) +
                            0.001142058 * pMaturo * GMD +
                            -0.072124914 * MSC * GMD +
                            0.012811581 * Math.Pow(GMD, 2);


            double MSp = p / result;
            // If MSp exceeds MSC this is negative, and Math.Pow with exponent 1.105 below then
            // yields NaN.
            double MSk = (MSC - MSp) * elgResult;
            double result2 = 0;

            // Only Female uses 21.6749; Full, Castrated and Default all take the 22.1498 branch.
            if (gender.Equals(GenderEnum.Female))
            {
                result2 = 21.6749 * Math.Pow(BW, -0.8287) * Math.Pow(MSk, 1.105) * 0.92;
            }
            else
            {
                result2 = 22.1498 * Math.Pow(BW, -0.8287) * Math.Pow(MSk, 1.105) * 0.92;
            }
            return result2;
        }
    }
}
