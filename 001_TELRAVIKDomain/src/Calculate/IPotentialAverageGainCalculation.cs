/*
 * Contract for estimating potential average gain from intake, start and end weight, daily gain,
 * breed, elgResult and gender.
 */
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Calculate
{
    public interface IPotentialAverageGainCalculation
    {
        double GetPotentialAverageGain(double DryMatterConsumption, double StartWeight, double EndWeight, double AverageDailyGain, BreedTypeEnum BreedTypeEnum, double elgResult, GenderEnum GenderEnum);
    }
}
