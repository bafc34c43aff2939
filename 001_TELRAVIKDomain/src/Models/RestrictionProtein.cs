/*
 * Derives a metabolizable-protein requirement for a diet and turns it into a Nutrient restriction
 * that has only a lower bound. SetProteinAttribute runs the energy computation on a fresh
 * RestrictionEnergy, reads SWG, Elg, EQSBW, SBW and DMI from it, and stores each protein step in a
 * new dictionary. That dictionary replaces ProteinAttribute at the end. ToNutrient needs it
 * already filled, and GetResult reads the solved value back by label.
 */
using TELRAVIK.Domain.Enums;
using System; using System.Collections.Generic; using System.Linq; using System.Text;
namespace TELRAVIK.Domain.Models
{   public class RestrictionProtein : Restriction{
        /// <summary>
        /// Only SetProteinAttribute fills it; ToNutrient throws if it is null or lacks
        /// Metabolizable_Protein_Diet.
        /// </summary>
        public IDictionary<ProteinAttributeTypeEnum, double> ProteinAttribute { get; set; }

        public override Nutrient ToNutrient()
        {
            var nutrient = new Nutrient();
            nutrient.Id = 8;
            nutrient.MinDefault = Math.Round(ProteinAttribute[ProteinAttributeTypeEnum.Metabolizable_Protein_Diet], 3);
            nutrient.MaxDefault = null;
            nutrient.Min = nutrient.MinDefault;
            nutrient.Max = nutrient.MaxDefault;

            // Overrides come from RestrictionFormulationn when non-null and otherwise from the
            // inherited bounds, which drops the rounded default even when the inherited value is
            // null.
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

            // ColumnName and Name differ by the accent in "Proteína"; GetResult looks up the
            // ColumnName spelling.
            nutrient.ColumnName = "Proteina metabolizável (g/kg)";
            nutrient.Name = "Proteína metabolizável (g/kg)";
            nutrient.ColumnOrder = 11;
            nutrient.IsRestriction = true;
            nutrient.Restriction = this;
            nutrient.NutrientTypeEnum = NutrientTypeEnum.MetabolizableProtein;
            nutrient.MultiplicationFactor = 0.01;

            return nutrient;
        }

        public override double GetResult(IDictionary<string, Nutrient> nutrient)
        {

            var description = "Proteina metabolizável (g/kg)";

            // A null dictionary or a missing label yields 0.
            if (nutrient == null || !nutrient.ContainsKey(description)) return 0;

            return nutrient[description].Result;

        }

        public void SetProteinAttribute(DietFormulationn dietFormulationn)
        {

            // A throwaway RestrictionEnergy supplies the intermediate values, so no
            // RestrictionEnergy held elsewhere is changed.
            var restrictionEnergy = new RestrictionEnergy();
            restrictionEnergy.SetEnergyAttribute(dietFormulationn);
            IDictionary<EnergyAttributeTypeEnum, double> EnergyAttribute = restrictionEnergy.EnergyAttribute;
            IDictionary<ProteinAttributeTypeEnum, double> ProteinAttribute = new Dictionary<ProteinAttributeTypeEnum, double>();

            // Equals 268·SWG − 29.4·Elg: SWG 1.2 and Elg 5 give 321.6 − 147 = 174.6. SWG 0 also
            // makes Elg 0, so the 0/0 here produces NaN.
            var Net_Protein_Gain = EnergyAttribute[EnergyAttributeTypeEnum.SWG] * (268 - 29.4 * (EnergyAttribute[EnergyAttributeTypeEnum.Elg] / EnergyAttribute[EnergyAttributeTypeEnum.SWG]));
            ProteinAttribute[ProteinAttributeTypeEnum.Net_Protein_Gain] = Net_Protein_Gain;

            // Floors at 0.492, which it reaches once EQSBW exceeds 300, since 0.834 − 0.00114 ×
            // 300 = 0.492.
            var Efficiency = Math.Max(0.492, 0.834 - 0.00114 * EnergyAttribute[EnergyAttributeTypeEnum.EQSBW]);
            ProteinAttribute[ProteinAttributeTypeEnum.Efficiency] = Efficiency;

            // At efficiency 0.492, a net gain of 174.6 becomes about 354.9.
            var Total_Protein_Gain = Net_Protein_Gain / Efficiency;
            ProteinAttribute[ProteinAttributeTypeEnum.Total_Protein_Gain] = Total_Protein_Gain;

            // SBW 350 gives 3.8 × 80.92 ≈ 307.5.
            var Net_Protein_Maintenance = 3.8 * Math.Pow(EnergyAttribute[EnergyAttributeTypeEnum.SBW], 0.75);
            ProteinAttribute[ProteinAttributeTypeEnum.Net_Protein_Maintenance] = Net_Protein_Maintenance;

            var Total_Protein_Requirement = Total_Protein_Gain + Net_Protein_Maintenance;
            ProteinAttribute[ProteinAttributeTypeEnum.Total_Protein_Requirement] = Total_Protein_Requirement;

            // Requirement per unit of intake plus a 10% margin: (354.9 + 307.5) / 8 × 1.1 ≈ 91.1
            // for DMI 8. DMI 0 gives infinity.
            var Metabolizable_Protein_Diet = Total_Protein_Requirement / EnergyAttribute[EnergyAttributeTypeEnum.DMI] * 1.1;
            ProteinAttribute[ProteinAttributeTypeEnum.Metabolizable_Protein_Diet] = Metabolizable_Protein_Diet;

            this.ProteinAttribute = ProteinAttribute;
        }


        /// <summary>
        /// Repeats the DietFormulationn overload for a ConsolidatedDietFormulationn; keep the two
        /// formula sets identical.
        /// </summary>
        public void SetProteinAttribute(ConsolidatedDietFormulationn consolidatedDietFormulationn)
        {

            var restrictionEnergy = new RestrictionEnergy();
            restrictionEnergy.SetEnergyAttribute(consolidatedDietFormulationn);
            IDictionary<EnergyAttributeTypeEnum, double> EnergyAttribute = restrictionEnergy.EnergyAttribute;
            IDictionary<ProteinAttributeTypeEnum, double> ProteinAttribute = new Dictionary<ProteinAttributeTypeEnum, double>();

            // The same SWG 0 case gives NaN here.
            var Net_Protein_Gain = EnergyAttribute[EnergyAttributeTypeEnum.SWG] * (268 - 29.4 * (EnergyAttribute[EnergyAttributeTypeEnum.Elg] / EnergyAttribute[EnergyAttributeTypeEnum.SWG]));
            ProteinAttribute[ProteinAttributeTypeEnum.Net_Protein_Gain] = Net_Protein_Gain;

            var Efficiency = Math.Max(0.492, 0.834 - 0.00114 * EnergyAttribute[EnergyAttributeTypeEnum.EQSBW]);
            ProteinAttribute[ProteinAttributeTypeEnum.Efficiency] = Efficiency;

            var Total_Protein_Gain = Net_Protein_Gain / Efficiency;
            ProteinAttribute[ProteinAttributeTypeEnum.Total_Protein_Gain] = Total_Protein_Gain;

            var Net_Protein_Maintenance = 3.8 * Math.Pow(EnergyAttribute[EnergyAttributeTypeEnum.SBW], 0.75);
            ProteinAttribute[ProteinAttributeTypeEnum.Net_Protein_Maintenance] = Net_Protein_Maintenance;

            var Total_Protein_Requirement = Total_Protein_Gain + Net_Protein_Maintenance;
            ProteinAttribute[ProteinAttributeTypeEnum.Total_Protein_Requirement] = Total_Protein_Requirement;

            var Metabolizable_Protein_Diet = Total_Protein_Requirement / EnergyAttribute[EnergyAttributeTypeEnum.DMI] * 1.1;
            ProteinAttribute[ProteinAttributeTypeEnum.Metabolizable_Protein_Diet] = Metabolizable_Protein_Diet;

            this.ProteinAttribute = ProteinAttribute;
        }




    }
}
