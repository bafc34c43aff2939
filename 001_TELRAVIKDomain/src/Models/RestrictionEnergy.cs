/*
 * Derives a chain of energy values for a diet from animal weights, daily gain and intake, then
 * turns one of them into a Nutrient restriction that has only a lower bound. SetEnergyAttribute
 * must run first: it fills a new dictionary keyed by EnergyAttributeTypeEnum, each step reading
 * earlier entries, and then replaces EnergyAttribute in one assignment. ToNutrient reads
 * Diet_Req_Elg or Diet_EM from that dictionary according to ProfileEnum. GetResult reads a solved
 * value back from a dictionary keyed by a label that also depends on the profile. The two
 * SetEnergyAttribute overloads run the same arithmetic on different input types.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Infrastructure.Config;
using System; using System.Collections.Generic; using System.Linq; using System.Text;
namespace TELRAVIK.Domain.Models
{   public class RestrictionEnergy : Restriction{
        /// <summary>
        /// Filled only by SetEnergyAttribute; ToNutrient indexes it directly, so it throws if
        /// called while this is null or lacks the needed key.
        /// </summary>
        public IDictionary<EnergyAttributeTypeEnum, double> EnergyAttribute { get; set; }
        /// <summary>
        /// Chooses both which computed value becomes the bound in ToNutrient and which label
        /// GetResult looks up.
        /// </summary>
        public ProfileEnum ProfileEnum { get; set; }

        /// <summary>
        /// MaxDefault is null, so Max stays null unless RestrictionFormulationn or the inherited
        /// Max supplies one.
        /// </summary>
        public override Nutrient ToNutrient()
        {
            var nutrient = new Nutrient();
            nutrient.MaxDefault = null;

            // Coordinator and Nutritionist both take Diet_Req_Elg with Id 46, and
            // TradeRepresentative takes Diet_EM with Id 45. Any other profile leaves Name and
            // MinDefault unset, so Min starts null. Values are rounded to three decimals, so
            // 1.28347 becomes 1.283.
            switch (this.ProfileEnum)
            {
                case ProfileEnum.Coordinator:
                    nutrient.MinDefault = Math.Round(EnergyAttribute[EnergyAttributeTypeEnum.Diet_Req_Elg], 3);
                    nutrient.Name = "ELg (Mcal/kg MS)";
                    nutrient.Id = 46;
                    break;
                case ProfileEnum.TradeRepresentative:
                    nutrient.MinDefault = Math.Round(EnergyAttribute[EnergyAttributeTypeEnum.Diet_EM], 3);
                    nutrient.Name = "EM (Mcal/kg MS)";
                    nutrient.Id = 45;
                    break;
                case ProfileEnum.Nutritionist:
                    nutrient.MinDefault = Math.Round(EnergyAttribute[EnergyAttributeTypeEnum.Diet_Req_Elg], 3);
                    nutrient.Name = "ELg (Mcal/kg MS)";
                    nutrient.Id = 46;
                    break;
            }

            nutrient.Min = nutrient.MinDefault;
            nutrient.Max = nutrient.MaxDefault;

            // When a RestrictionFormulationn exists, each bound comes from it if non-null and
            // otherwise from the inherited Min or Max. In that branch the rounded default is
            // dropped even when the inherited value is null.
            if (RestrictionFormulationn != null)
            {
                if (RestrictionFormulationn.Min != null)
                    nutrient.Min = RestrictionFormulationn.Min;
                else
                    nutrient.Min = this.Min;

                if (RestrictionFormulationn.Max != null)
                    nutrient.Max = RestrictionFormulationn.Max;
                else
                    nutrient.Max = this.Max;
            }

            // ColumnName copies the Name chosen in the switch, so it stays null for an unmatched
            // profile.
            nutrient.ColumnName = nutrient.Name;
            nutrient.ColumnOrder = 10;
            nutrient.IsRestriction = true;
            nutrient.Restriction = this;
            nutrient.NutrientTypeEnum = NutrientTypeEnum.Energy;

            nutrient.MultiplicationFactor = 0.01;

            return nutrient;
        }

        /// <summary>
        /// Returns 0 when the dictionary is null or lacks the label, so an absent result reads the
        /// same as a zero result.
        /// </summary>
        public override double GetResult(IDictionary<string, Nutrient> nutrient)
        {

            var description = "";

            // The TradeRepresentative label here is not the Name that ToNutrient assigns, so the
            // dictionary passed in must use exactly these strings.
            switch (this.ProfileEnum)
            {
                case ProfileEnum.TradeRepresentative:
                    description = "Energia metabolizável (Mcal/kg)";
                    break;
                case ProfileEnum.Coordinator:
                    description = "ELg (Mcal/kg MS)";
                    break;
                case ProfileEnum.Nutritionist:
                    description = "ELg (Mcal/kg MS)";
                    break;
                default:
                    break;
            }

            if (nutrient == null || !nutrient.ContainsKey(description)) return 0;

            return nutrient[description].Result;

        }

        /// <summary>
        /// Each value goes into a local dictionary that shadows the property. The property changes
        /// only on the last line, so an exception partway through leaves the previous dictionary in
        /// place.
        /// </summary>
        public void SetEnergyAttribute(DietFormulationn dietFormulationn)
        {

            IDictionary<EnergyAttributeTypeEnum, double> EnergyAttribute = new Dictionary<EnergyAttributeTypeEnum, double>();

            double DMI = (double)dietFormulationn.DryMatterConsumption;
            EnergyAttribute[EnergyAttributeTypeEnum.DMI] = DMI;

            // SMW comes from configuration rather than from the diet, and it is the divisor of
            // EQSBW below.
            var SMW = ConfigValues.SMW;
            EnergyAttribute[EnergyAttributeTypeEnum.SMW] = SMW;


            // SBW is the mean of start and end weight: 300 and 400 give 350.
            var SBW = ((double)dietFormulationn.EndWeight + (double)dietFormulationn.StartWeight) / 2;
            EnergyAttribute[EnergyAttributeTypeEnum.SBW] = SBW;

            var SWG = (double)dietFormulationn.AverageDailyGain;
            EnergyAttribute[EnergyAttributeTypeEnum.SWG] = SWG;


            // SBW 350 gives EBW 311.85, and SWG 1.2 gives EBG 1.1472.
            var EBW = SBW * .891;
            EnergyAttribute[EnergyAttributeTypeEnum.EBW] = EBW;

            var EBG = SWG * .956;
            EnergyAttribute[EnergyAttributeTypeEnum.EBG] = EBG;

            // The divisor is read back from the dictionary as a double, so 478/611 is not integer
            // division. For example, 478/611*450 ≈ 352.05.
            var EQSBW = 478 / EnergyAttribute[EnergyAttributeTypeEnum.SMW] * SBW;
            EnergyAttribute[EnergyAttributeTypeEnum.EQSBW] = EQSBW;

            var EQEBW = EnergyAttribute[EnergyAttributeTypeEnum.EQSBW] * 0.891;
            EnergyAttribute[EnergyAttributeTypeEnum.EQEBW] = EQEBW;

            // Grows with EQSBW^0.75 and SWG^0.905 before the sex factor is applied; SWG 0 makes it
            // 0.
            EnergyAttribute[EnergyAttributeTypeEnum.Elg] = Math.Pow(EnergyAttribute[EnergyAttributeTypeEnum.EQSBW], 0.75) * Math.Pow(SWG, 0.905);

            // Female uses .0618, and every other GenderEnum value uses .0606.
            if (dietFormulationn.GenderEnum == GenderEnum.Female)
                EnergyAttribute[EnergyAttributeTypeEnum.Elg] = EnergyAttribute[EnergyAttributeTypeEnum.Elg] * .0618;
            else
                EnergyAttribute[EnergyAttributeTypeEnum.Elg] = EnergyAttribute[EnergyAttributeTypeEnum.Elg] * .0606;


            // Depends on SBW only: 350^0.75 ≈ 80.92, times .085 ≈ 6.88. Dairy_Crossing raises it
            // by 10% to about 7.57.
            EnergyAttribute[EnergyAttributeTypeEnum.Elm] = .085 * Math.Pow(SBW, 0.75);

            if (dietFormulationn.BreedTypeEnum == BreedTypeEnum.Dairy_Crossing)
                EnergyAttribute[EnergyAttributeTypeEnum.Elm] = EnergyAttribute[EnergyAttributeTypeEnum.Elm] * 1.1;



            // Regression in SBW, DMI and SWG with squared and cross terms. For example, SBW 350,
            // DMI 8 and SWG 1.2 give about 1.815.
            var Diet_Elm = 1.529153655 +
                            (0.005638876 * SBW) +
                            ((-0.331595205) * DMI) +
                            0.758073828 * SWG +
                            ((-0.000442856) * SBW * DMI) +
                            (0.023273148 * Math.Pow(DMI, 2)) +
                            0.001142058 * SBW * SWG +
                            ((-0.072124914) * DMI * SWG) +
                            (0.012811581 * Math.Pow(SWG, 2));

            EnergyAttribute[EnergyAttributeTypeEnum.Diet_Elm] = Diet_Elm;


            // Maintenance intake is Elm divided by Diet_Elm: 6.88 / 1.815 ≈ 3.79, which leaves
            // Food_Gain at 8 − 3.79 = 4.21. A Diet_Elm of 0 makes this infinite, and if
            // maintenance intake reaches DMI, Food_Gain becomes zero or negative.
            var Food_Maintenance = EnergyAttribute[EnergyAttributeTypeEnum.Elm] / EnergyAttribute[EnergyAttributeTypeEnum.Diet_Elm];
            EnergyAttribute[EnergyAttributeTypeEnum.Food_Maintenance] = Food_Maintenance;

            var Food_Gain = DMI - EnergyAttribute[EnergyAttributeTypeEnum.Food_Maintenance];
            EnergyAttribute[EnergyAttributeTypeEnum.Food_Gain] = Food_Gain;

            // Elg per unit of intake left for gain, plus an 8% margin: Elg 5 gives 5 / 4.21 × 1.08
            // ≈ 1.28. Food_Gain 0 gives infinity, and a negative Food_Gain gives a negative
            // requirement.
            var Diet_Req_Elg = EnergyAttribute[EnergyAttributeTypeEnum.Elg] / EnergyAttribute[EnergyAttributeTypeEnum.Food_Gain] * 1.08;
            EnergyAttribute[EnergyAttributeTypeEnum.Diet_Req_Elg] = Diet_Req_Elg;

            var ELgDiet = EnergyAttribute[EnergyAttributeTypeEnum.Diet_Req_Elg];

            // Both terms share the same inner expression. Math.Pow with exponent 0.5 or 0.33333
            // returns NaN for a negative base, so a negative square-root argument or outer sum
            // makes Diet_EM NaN. That NaN then reaches ToNutrient for TradeRepresentative.
            var Diet_EM =
                0.039406 * (Math.Pow((236.25 * (Math.Pow(((8.03736e+06) * Math.Pow(ELgDiet, 2)) - (3.9850056e+07 * ELgDiet) + 6.9725551e+07, 0.5))) + 669780 * ELgDiet - 1660419, 0.33333))

                - 411.02 / (Math.Pow((236.25 * (Math.Pow(((8.03736e+06) * Math.Pow(ELgDiet, 2)) - (3.9850056e+07 * ELgDiet) + 6.9725551e+07, 0.5))) + 669780 * ELgDiet - 1660419, 0.33333))

                + 4.7541;

            EnergyAttribute[EnergyAttributeTypeEnum.Diet_EM] = Diet_EM;

            this.EnergyAttribute = EnergyAttribute;
        }

        /// <summary>
        /// Repeats the DietFormulationn overload step for step, reading the same fields from a
        /// ConsolidatedDietFormulationn; a formula change must be made in both to keep the results
        /// equal.
        /// </summary>
        public void SetEnergyAttribute(ConsolidatedDietFormulationn consolidatedDietFormulationn)
        {

            IDictionary<EnergyAttributeTypeEnum, double> EnergyAttribute = new Dictionary<EnergyAttributeTypeEnum, double>();

            double DMI = (double)consolidatedDietFormulationn.DryMatterConsumption;
            EnergyAttribute[EnergyAttributeTypeEnum.DMI] = DMI;

            var SMW = ConfigValues.SMW;
            EnergyAttribute[EnergyAttributeTypeEnum.SMW] = SMW;


            var SBW = ((double)consolidatedDietFormulationn.EndWeight + (double)consolidatedDietFormulationn.StartWeight) / 2;
            EnergyAttribute[EnergyAttributeTypeEnum.SBW] = SBW;

            var SWG = (double)consolidatedDietFormulationn.AverageDailyGain;
            EnergyAttribute[EnergyAttributeTypeEnum.SWG] = SWG;


            var EBW = SBW * .891;
            EnergyAttribute[EnergyAttributeTypeEnum.EBW] = EBW;

            var EBG = SWG * .956;
            EnergyAttribute[EnergyAttributeTypeEnum.EBG] = EBG;

            var EQSBW = 478 / EnergyAttribute[EnergyAttributeTypeEnum.SMW] * SBW;
            EnergyAttribute[EnergyAttributeTypeEnum.EQSBW] = EQSBW;

            var EQEBW = EnergyAttribute[EnergyAttributeTypeEnum.EQSBW] * 0.891;
            EnergyAttribute[EnergyAttributeTypeEnum.EQEBW] = EQEBW;

            EnergyAttribute[EnergyAttributeTypeEnum.Elg] = Math.Pow(EnergyAttribute[EnergyAttributeTypeEnum.EQSBW], 0.75) * Math.Pow(SWG, 0.905);

            if (consolidatedDietFormulationn.GenderEnum == GenderEnum.Female)
                EnergyAttribute[EnergyAttributeTypeEnum.Elg] = EnergyAttribute[EnergyAttributeTypeEnum.Elg] * .0618;
            else
                EnergyAttribute[EnergyAttributeTypeEnum.Elg] = EnergyAttribute[EnergyAttributeTypeEnum.Elg] * .0606;


            EnergyAttribute[EnergyAttributeTypeEnum.Elm] = .085 * Math.Pow(SBW, 0.75);

            if (consolidatedDietFormulationn.BreedTypeEnum == BreedTypeEnum.Dairy_Crossing)
                EnergyAttribute[EnergyAttributeTypeEnum.Elm] = EnergyAttribute[EnergyAttributeTypeEnum.Elm] * 1.1;


            var Diet_Elm = 1.529153655 +
                            (0.005638876 * SBW) +
                            ((-0.331595205) * DMI) +
                            0.758073828 * SWG +
                            ((-0.000442856) * SBW * DMI) +
                            (0.023273148 * Math.Pow(DMI, 2)) +
                            0.001142058 * SBW * SWG +
                            ((-0.072124914) * DMI * SWG) +
                            (0.012811581 * Math.Pow(SWG, 2));

            EnergyAttribute[EnergyAttributeTypeEnum.Diet_Elm] = Diet_Elm;


            // The same division edge cases apply: Diet_Elm 0 gives infinity, and maintenance
            // intake at or above DMI gives a zero or negative Food_Gain.
            var Food_Maintenance = EnergyAttribute[EnergyAttributeTypeEnum.Elm] / EnergyAttribute[EnergyAttributeTypeEnum.Diet_Elm];
            EnergyAttribute[EnergyAttributeTypeEnum.Food_Maintenance] = Food_Maintenance;

            var Food_Gain = DMI - EnergyAttribute[EnergyAttributeTypeEnum.Food_Maintenance];
            EnergyAttribute[EnergyAttributeTypeEnum.Food_Gain] = Food_Gain;

            var Diet_Req_Elg = EnergyAttribute[EnergyAttributeTypeEnum.Elg] / EnergyAttribute[EnergyAttributeTypeEnum.Food_Gain] * 1.08;
            EnergyAttribute[EnergyAttributeTypeEnum.Diet_Req_Elg] = Diet_Req_Elg;

            var ELgDiet = EnergyAttribute[EnergyAttributeTypeEnum.Diet_Req_Elg];

            // Same NaN behaviour as the other overload when a Math.Pow base goes negative.
            var Diet_EM =
                0.039406 * (Math.Pow((236.25 * (Math.Pow(((8.03736e+06) * Math.Pow(ELgDiet, 2)) - (3.9850056e+07 * ELgDiet) + 6.9725551e+07, 0.5))) + 669780 * ELgDiet - 1660419, 0.33333))

                - 411.02 / (Math.Pow((236.25 * (Math.Pow(((8.03736e+06) * Math.Pow(ELgDiet, 2)) - (3.9850056e+07 * ELgDiet) + 6.9725551e+07, 0.5))) + 669780 * ELgDiet - 1660419, 0.33333))

                + 4.7541;

            EnergyAttribute[EnergyAttributeTypeEnum.Diet_EM] = Diet_EM;

            this.EnergyAttribute = EnergyAttribute;
        }





    }
}
