/*
 * Builds ordered nutrient lists for display, attaches computed results to nutrients, and
 * re-estimates a food's derived nutrient quantities after its edited values change. GetItemSource
 * filters and orders a nutrient dictionary, then hands it to NutrientDTOParser with the user's
 * profile and the formulation. GetNutrientList changes the entries of its first dictionary in
 * place and adds restriction-only entries to it. AutoCalc runs a fixed sequence of estimates. Each
 * one takes the food's default value and rescales it by how the edited inputs compare with the
 * defaults, so later steps read quantities that earlier steps wrote. Missing lookups fall back to
 * zero-quantity stubs, and a NaN or infinite estimate is stored as zero.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// Declares no fields of its own; each method works on its arguments and the objects they
    /// reference, and several of them modify those objects.
    /// </summary>
    public class NutrientService : ServiceBase, INutrientService
    {
        /// <summary>
        /// Returns DTOs for either every nutrient or only the restriction nutrients; user must be
        /// non-null because its Profile is read for the parser.
        /// </summary>
        public ICollection<NutrientDTO> GetItemSource(IDictionary<string, Nutrient> _nutrient, bool _showAllNutrients, User user, Formulationn formulationn)
        {
            ICollection<Nutrient> listaNutrient;

            if (_showAllNutrients)
            {
                // The second sort becomes the primary key, and LINQ sorting is stable, so
                // restriction nutrients come first and each group keeps ViewerOrder; e.g. orders
                // 3(R), 1, 2(R) come out as 2(R), 3(R), 1.
                listaNutrient = _nutrient.Values.OrderBy(n => n.ViewerOrder)
                                               .OrderByDescending(n => n.IsRestriction)
                                               .ToList();
            }
            else
            {
                // Non-restriction nutrients are dropped here, so IsRestriction must already be
                // set, as GetNutrientList does, for anything to appear.
                listaNutrient = _nutrient.Values.Where(n => n.IsRestriction)
                                               .OrderBy(n => n.ViewerOrder)
                                               .ToList();
            }

            return NutrientDTOParser.Parse(listaNutrient, user.Profile, formulationn);
        }

        /// <summary>
        /// Fills Result on the entries of nutrient in place and appends restriction-only entries;
        /// nothing is returned, so callers read the mutated dictionary.
        /// </summary>
        public void GetNutrientList(IDictionary<string, Nutrient> nutrient, IDictionary<string, Nutrient> nutrientRestriction, IDictionary<string, Nutrient> nutrientDic)
        {
            foreach (KeyValuePair<string, Nutrient> n in nutrient)
            {
                Nutrient nutr = n.Value;
                string chave = n.Key;

                // A key found in the restriction dictionary takes priority over a plain value
                // lookup, and its result comes from the restriction's entry rather than from nutr
                // itself.
                if (nutrientRestriction != null && nutrientRestriction.ContainsKey(chave))
                {
                    nutr.IsRestriction = true;
                    nutr.Result = nutrientRestriction[chave].GetResult(nutrientDic);
                }
                else if (nutrientDic != null && nutrientDic.ContainsKey(chave))
                {
                    // Only reached when the key has no restriction; keys found in neither
                    // dictionary keep whatever Result they already had.
                    nutr.Result = nutr.GetResult(nutrientDic);
                }
            }

            // A null restriction dictionary gives an empty loop; Except compares whole key/value
            // pairs, so it yields restriction pairs that do not appear as the same pair in
            // nutrient.
            foreach (KeyValuePair<string, Nutrient> n in nutrientRestriction?.Except(nutrient) ?? Enumerable.Empty<KeyValuePair<string, Nutrient>>())
            {
                Nutrient nutr = n.Value;
                string chave = n.Key;

                nutr.Result = nutrientRestriction[chave].GetResult(nutrientDic);

                // The added entry takes its column and viewer order from the last nutrient its
                // restriction refers to, so it sorts next to that nutrient in GetItemSource.
                if (nutr.Restriction.Nutrient != null)
                {
                    nutr.ColumnOrder = nutr.Restriction.Nutrient.Last().Value.ColumnOrder;
                    nutr.ViewerOrder = nutr.Restriction.Nutrient.Last().Value.ViewerOrder;
                }

                // The indexer adds the key, or replaces the value if the key is already present.
                nutrient[chave] = nutr;
            }
        }

        /// <summary>
        /// Order matters: Energy reads the CNF written just before it, MCP reads the new Energy,
        /// and MetabolizableProtein reads the new PDR and MCP; a type absent from the collection is
        /// skipped.
        /// </summary>
        public void AutoCalc(ICollection<FoodNutrientDTO> nutrient, Food food, Food foodDefault)
        {
            FoodNutrientDTO nutrientDTO = FirstNutrientDTOType(nutrient, NutrientTypeEnum.GrossFiber);
            if (nutrientDTO != null && nutrientDTO.FoodNutrient != null)
            {
                nutrientDTO.FoodNutrient.Quantity = AutoCalcFiber(nutrient, foodDefault);
                // Cleaning the quantity before UpdateValue means the DTO is refreshed from the
                // stored zero rather than from NaN or infinity.
                RemoveNaN(nutrientDTO.FoodNutrient);
                nutrientDTO.UpdateValue();
            }
            nutrientDTO = FirstNutrientDTOType(nutrient, NutrientTypeEnum.CNF);
            if (nutrientDTO != null && nutrientDTO.FoodNutrient != null)
            {
                nutrientDTO.FoodNutrient.Quantity = AutoCalcCNF(nutrient, foodDefault);
                RemoveNaN(nutrientDTO.FoodNutrient);
                nutrientDTO.UpdateValue();
            }
            nutrientDTO = FirstNutrientDTOType(nutrient, NutrientTypeEnum.Starch);
            if (nutrientDTO != null && nutrientDTO.FoodNutrient != null)
            {
                nutrientDTO.FoodNutrient.Quantity = AutoCalcStarch(nutrient, foodDefault);
                RemoveNaN(nutrientDTO.FoodNutrient);
                nutrientDTO.UpdateValue();
            }
            nutrientDTO = FirstNutrientDTOType(nutrient, NutrientTypeEnum.Energy);
            if (nutrientDTO != null && nutrientDTO.FoodNutrient != null)
            {
                nutrientDTO.FoodNutrient.Quantity = AutoCalcEnergy(nutrient, food, foodDefault);
                RemoveNaN(nutrientDTO.FoodNutrient);
                nutrientDTO.UpdateValue();
            }
            nutrientDTO = FirstNutrientDTOType(nutrient, NutrientTypeEnum.PDR);
            if (nutrientDTO != null && nutrientDTO.FoodNutrient != null)
            {
                nutrientDTO.FoodNutrient.Quantity = AutoCalcPDR(nutrient, foodDefault);
                RemoveNaN(nutrientDTO.FoodNutrient);
                nutrientDTO.UpdateValue();
            }
            nutrientDTO = FirstNutrientDTOType(nutrient, NutrientTypeEnum.MCP);
            if (nutrientDTO != null && nutrientDTO.FoodNutrient != null)
            {
                nutrientDTO.FoodNutrient.Quantity = AutoCalcMCP(nutrient, foodDefault);
                RemoveNaN(nutrientDTO.FoodNutrient);
                nutrientDTO.UpdateValue();
            }
            nutrientDTO = FirstNutrientDTOType(nutrient, NutrientTypeEnum.MetabolizableProtein);
            if (nutrientDTO != null && nutrientDTO.FoodNutrient != null)
            {
                nutrientDTO.FoodNutrient.Quantity = AutoCalcMetabolizableProtein(nutrient, foodDefault);
                RemoveNaN(nutrientDTO.FoodNutrient);
                nutrientDTO.UpdateValue();
            }
        }

        /// <summary>
        /// Turns NaN and both infinities into 0, which covers every division by a zero default in
        /// the estimators below.
        /// </summary>
        private void RemoveNaN(FoodNutrient foodNutrient)
        {
            if (Double.IsNaN(foodNutrient.Quantity) || Double.IsInfinity(foodNutrient.Quantity))
            {
                foodNutrient.Quantity = 0;
            }
        }

        /// <summary>
        /// Scales the default fiber by the ratio of new FDA to default FDA; e.g. default fiber 30,
        /// default FDA 40, new FDA 20 gives 15. The collection must contain an FDA entry, because
        /// its FoodNutrient is read without a null check.
        /// </summary>
        private double AutoCalcFiber(ICollection<FoodNutrientDTO> nutrient, Food foodDefault)
        {
            if (foodDefault == null || foodDefault.Nutrient == null)
            {
                throw new ValidationException(Resources.Languages.StringsWords.NotPossibleNutrients);
            }

            double fda = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.FDA).Quantity;
            double fibra = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.GrossFiber).Quantity;
            double fda1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.FDA).FoodNutrient.Quantity;
            double valor = 0;

            // A new FDA of 0 returns 0 directly; a default FDA of 0 with a nonzero new FDA yields
            // an infinite or NaN value, which the caller sets to 0.
            if (fda1 != 0)
            {
                valor = (fibra / fda) * fda1;
            }

            return valor;
        }
        
        /// <summary>
        /// Returns the new remainder (100 minus protein, grease, minerals and FDN) times the
        /// default CNF share of the default remainder. E.g. defaults 10, 3, 5, 40 give remainder 42
        /// with CNF 35; new values 12, 3, 5, 30 give 50, so 50 × 35/42 ≈ 41.67.
        /// </summary>
        private double AutoCalcCNF(ICollection<FoodNutrientDTO> nutrient, Food foodDefault)
        {
            if (foodDefault == null || foodDefault.Nutrient == null)
            {
                throw new ValidationException(Resources.Languages.StringsWords.NotPossibleNutrients);
            }

            double cnfOld = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.CNF).Quantity;
            double pb = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.GrossProtein).Quantity;
            double ee = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.Grease).Quantity;
            double cz = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.MineralMatter).Quantity;
            double fdn = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.FDN).Quantity;
            double pb1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.GrossProtein).FoodNutrient.Quantity;
            double ee1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.Grease).FoodNutrient.Quantity;
            double cz1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.MineralMatter).FoodNutrient.Quantity;
            double fdn1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.FDN).FoodNutrient.Quantity;
            double somaOld = 100 - (pb + ee + cz + fdn);
            double soma = 100 - (pb1 + ee1 + cz1 + fdn1);
            double result = 1 - (cnfOld / somaOld);

            return soma * (1 - result);
        }
        
        /// <summary>
        /// Uses the default CNF, not the CNF that AutoCalc just wrote, as the denominator. E.g.
        /// default starch 30, default CNF 40 and a new remainder of 50 give 37.5; a default starch
        /// of 0 returns 0.
        /// </summary>
        private double AutoCalcStarch(ICollection<FoodNutrientDTO> nutrient, Food foodDefault)
        {
            if (foodDefault == null || foodDefault.Nutrient == null)
            {
                throw new ValidationException(Resources.Languages.StringsWords.NotPossibleNutrients);
            }

            double pb1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.GrossProtein).FoodNutrient.Quantity;
            double ee1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.Grease).FoodNutrient.Quantity;
            double cz1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.MineralMatter).FoodNutrient.Quantity;
            double fdn1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.FDN).FoodNutrient.Quantity;
            double soma = 100 - (pb1 + ee1 + cz1 + fdn1);
            double cnf = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.CNF).Quantity;
            double starch = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.Starch).Quantity;
            double result = 0;

            if (starch != 0)
            {
                result = (starch / cnf) * soma;
            }

            return result;
        }
        
        /// <summary>
        /// Scales default PDR by the protein ratio; e.g. PDR 6, default protein 10, new protein 12
        /// gives 7.2. A default PDR of 0 returns 0.
        /// </summary>
        private double AutoCalcPDR(ICollection<FoodNutrientDTO> nutrient, Food foodDefault)
        {
            if (foodDefault == null || foodDefault.Nutrient == null)
            {
                throw new ValidationException(Resources.Languages.StringsWords.NotPossibleNutrients);
            }

            double pdr = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.PDR).Quantity;
            double pb = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.GrossProtein).Quantity;
            double pb1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.GrossProtein).FoodNutrient.Quantity;
            double result = 0;

            if (pdr != 0)
            {
                result = (pdr / pb) * pb1;
            }

            return result;
        }
        
        /// <summary>
        /// The constant factors appear in both energy terms and cancel, so this equals default MCP
        /// × new energy / default energy; e.g. MCP 100 with energy going from 2.5 to 3.0 gives 120.
        /// </summary>
        private double AutoCalcMCP(ICollection<FoodNutrientDTO> nutrient, Food foodDefault)
        {
            if (foodDefault == null || foodDefault.Nutrient == null)
            {
                throw new ValidationException(Resources.Languages.StringsWords.NotPossibleNutrients);
            }

            double mcp = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.MCP).Quantity;
            double energy = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.Energy).Quantity;
            double energy1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.Energy).FoodNutrient.Quantity;
            double energy1Old = (energy / 0.82) / 4.409 * 130;
            double energyNew = (energy1 / 0.82) / 4.409 * 130;
            double result = 1 - (mcp / energy1Old);

            return energyNew * (1 - result);
        }
        
        /// <summary>
        /// Has no null check on foodDefault; a missing food or nutrient yields zero stubs, and the
        /// resulting 0/0 becomes NaN, which the caller stores as 0.
        /// </summary>
        private double AutoCalcMetabolizableProtein(ICollection<FoodNutrientDTO> nutrient, Food foodDefault)
        {
            double mp = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.GrossProtein).Quantity;
            double pdr = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.PDR).Quantity;
            double mcp = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.MCP).Quantity;
            double metabPrt = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.MetabolizableProtein).Quantity;
            double mp1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.GrossProtein).FoodNutrient.Quantity;
            double pdr1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.PDR).FoodNutrient.Quantity;
            double mcp1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.MCP).FoodNutrient.Quantity;
            double metabPrt1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.MetabolizableProtein).FoodNutrient.Quantity;
            double metabOld = ((mp - pdr) * 10 * 0.8) + (mcp * 0.64);
            double metabNew = ((mp1 - pdr1) * 10 * 0.8) + (mcp1 * 0.64);
            double result = 1 - (metabPrt / metabOld);

            // Returns metabNew × metabPrt / metabOld. E.g. defaults protein 10, PDR 6, MCP 100
            // give 4×8 + 64 = 96; new values 12, 7.2, 120 give 115.2; with a default of 90 the
            // result is 108.
            return metabNew * (1 - result);
        }
        
        /// <summary>
        /// Estimates energy from CNF, protein, grease, FDN and lignin twice, once from defaults and
        /// once from the new values, then scales the default energy by the ratio of the two
        /// estimates.
        /// </summary>
        private double AutoCalcEnergy(ICollection<FoodNutrientDTO> nutrient, Food food, Food foodDefault)
        {
            double cnf = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.CNF).Quantity;
            double pb = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.GrossProtein).Quantity;
            double ee = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.Grease).Quantity;
            double fdn = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.FDN).Quantity;
            double lignina = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.Lignin).Quantity;
            double energy = FirstFoodNutrientType(foodDefault, NutrientTypeEnum.Energy).Quantity;
            double cnf1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.CNF).FoodNutrient.Quantity;
            double pb1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.GrossProtein).FoodNutrient.Quantity;
            double ee1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.Grease).FoodNutrient.Quantity;
            double fdn1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.FDN).FoodNutrient.Quantity;
            double lignina1 = FirstNutrientDTOType(nutrient, NutrientTypeEnum.Lignin).FoodNutrient.Quantity;

            // food and its FoodCategory must be non-null; only the category picks the protein
            // formula below.
            FoodCategoryTypeEnum foodCategory = food.FoodCategory.FoodCategoryDefaultTypeEnum;

            double NDT = cnf * 0.98;
            double NDT1 = cnf1 * 0.98;

            // Proteína Digestível no intestino
            double PDI = 0;
            // Protein term per category; double division by zero does not throw, so a zero protein
            // is handled by the NaN checks.
            double PDI1 = 0;
            // For Fodder_Other the term is pb·e^(-1.2/pb); pb 0 gives 1/0 = infinity,
            // e^(-infinity) = 0, and the term is 0 without reaching NaN.
            if (foodCategory == FoodCategoryTypeEnum.Fodder_Other)
            {
                try
                {
                    PDI = (pb * Math.Exp(-1.2 * ((double)1 / pb)));
                    if (Double.IsNaN(PDI))
                    {
                        PDI = 0;
                    }
                }
                catch (Exception)
                {
                    PDI = 0;
                }
                try
                {
                    PDI1 = (pb1 * Math.Exp(-1.2 * ((double)1 / pb1)));
                    if (Double.IsNaN(PDI1))
                    {
                        PDI1 = 0;
                    }
                }
                catch (Exception)
                {
                    PDI1 = 0;
                }
            }
            else
            {
                // This form reduces to pb − 0.4, except at pb 0, where (1 − infinity) × 0 is NaN
                // and is reset to 0.
                try
                {
                    PDI = (1 - 0.40 * ((double)1 / pb)) * pb;
                    if (Double.IsNaN(PDI))
                    {
                        PDI = 0;
                    }
                }
                catch (Exception)
                {
                    PDI = 0;
                }
                try
                {
                    PDI1 = (1 - 0.40 * ((double)1 / pb1)) * pb1;
                    if (Double.IsNaN(PDI1))
                    {
                        PDI1 = 0;
                    }
                }
                catch (Exception)
                {
                    PDI1 = 0;
                }
            }

            //Extrato Etéreo
            double EE = ee < 1 ? 0 : ee - 1;
            // Grease counts only above 1; e.g. 3.5 becomes 2.5 and 0.8 becomes 0, the same as the
            // line above.
            double EE1 = ee1 < 1 ? 0 : ee1 - 1;

            // DF
            double DF = 0;
            // Fiber term; FDN and lignin both 0 give 0/0 = NaN, which is reset to 0.
            double DF1 = 0;

            // E.g. FDN 40 and lignin 5: 0.125^0.667 ≈ 0.25, so 0.75 × 35 × 0.75 ≈ 19.7.
            try
            {
                DF = 0.75 * (fdn - lignina) * (1 - Math.Pow((lignina / fdn), 0.667));
                if (Double.IsNaN(DF))
                {
                    DF = 0;
                }
            }
            catch (Exception)
            {
                DF = 0;
            }
            try
            {
                DF1 = 0.75 * (fdn1 - lignina1) * (1 - Math.Pow((lignina1 / fdn1), 0.667));
                if (Double.IsNaN(DF1))
                {
                    DF1 = 0;
                }
            }
            catch (Exception)
            {
                DF1 = 0;
            }

            // NDT
            double AuxNDT = NDT1 + PDI1 + DF1 + (EE1 * 2.25) - 7;
            // AuxNDT is built from the new values and AuxNDT1 from the defaults, despite the
            // suffixes; the same −7 offset and 2.25 grease weight apply to both.
            double AuxNDT1 = NDT + PDI + DF + (EE * 2.25) - 7;

            // EM
            double Mcal = AuxNDT / 100 * 4.409;
            // The default estimate gets the 0.82 factor here, and the new one gets it on the next
            // line, so both end on the same scale.
            double Mcal1 = AuxNDT1 / 100 * 4.409 * 0.82;
            double EM1 = Mcal * 0.82;

            // The result is EM1 × energy / Mcal1; e.g. a default estimate of 2.0, a stored default
            // energy of 2.2 and a new estimate of 2.5 give 2.75.
            double result = 1 - (energy / Mcal1);

            return EM1 * (1 - result);
        }
        
        /// <summary>
        /// Returns the first DTO whose FoodNutrient and Nutrient are present and whose type
        /// matches, in the collection's enumeration order; a null collection or no match gives
        /// null.
        /// </summary>
        private FoodNutrientDTO FirstNutrientDTOType(ICollection<FoodNutrientDTO> nutrient, NutrientTypeEnum type)
        {
            FoodNutrientDTO n = null;

            if (nutrient != null)
            {
                n = nutrient.Where(fn => fn.FoodNutrient != null &&
                                            fn.FoodNutrient.Nutrient != null &&
                                            fn.FoodNutrient.Nutrient.NutrientTypeEnum == type)
                            .FirstOrDefault();
            }

            return n;
        }

        /// <summary>
        /// Never returns null: an absent food, nutrient map or type yields a fresh zero-quantity
        /// stub that is not added to the food, so estimators treat missing defaults as 0.
        /// </summary>
        private FoodNutrient FirstFoodNutrientType(Food food, NutrientTypeEnum type)
        {
            FoodNutrient n = null;

            if (food != null && food.Nutrient != null)
            {
                // With no match, FirstOrDefault returns a default pair whose Value is null, which
                // the stub branch then replaces.
                n = food.Nutrient.Where(fn => fn.Value.Nutrient.NutrientTypeEnum == type)
                                    .FirstOrDefault().Value;
            }

            if (n == null)
            {
                n = new FoodNutrient();
                n.Nutrient = new Nutrient();
                n.Nutrient.NutrientTypeEnum = type;
                n.Quantity = 0;
            }

            return n;
        }
    }
}
