/*
 * Validates and stores supplement formulations, and works out which supplement product type fits a
 * chosen animal category, season period and daily intake. Create and Update run ValidateSave
 * before touching the repository. Update reloads the stored record, keeps its status and report
 * flag, saves, and reformulates when the stored record reports a restriction change. Formulate can
 * validate the foods and clear all mixer data before handing off to the repository. GetProductType
 * and GetConsumption read one lookup table, keyed by category, then period, then intake.
 * Repository failures reach callers as ServiceException, while input errors surface as
 * ValidationException.
 */
using System;
using System.Collections.Generic;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Infrastructure.Enum;
using System.Resources;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class SupplementFormulationnService : ServiceBase, ISupplementFormulationnService
    {
        /// <summary>
        /// The only data source used by this class. The constructor injects it, and no method
        /// checks it for null.
        /// </summary>
        private readonly ISupplementFormulationnRepository _supplementFormulationnRepository;

        public SupplementFormulationnService(ISupplementFormulationnRepository supplementFormulationnRepository)
        {
            _supplementFormulationnRepository = supplementFormulationnRepository;
        }

        #region -> CRUD <-

        public void Create(SupplementFormulationn supplementFormulationn)
        {
            // Validation runs outside the try, so a ValidationException reaches the caller
            // unwrapped, while repository failures are rewrapped as ServiceException.
            ValidateSave(supplementFormulationn);

            try
            {
                _supplementFormulationnRepository.Create(supplementFormulationn);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            
        }

        /// <summary>
        /// Requires a stored formulation with this SupplementFormulationnId, because the stored
        /// copy's values are read without a null check.
        /// </summary>
        public void Update(SupplementFormulationn supplementFormulationn)
        {
            ValidateSave(supplementFormulationn);

            try
            {
                // The stored copy is read first so the incoming object can take over its status
                // and mixer-report flag, which an edit cannot change, and so the two can be
                // compared after saving.
                var dbDado = _supplementFormulationnRepository.GetById(supplementFormulationn.SupplementFormulationnId);

                supplementFormulationn.FormulationnStatusType = dbDado.FormulationnStatusType;
                supplementFormulationn.MixerIsOnReport = dbDado.MixerIsOnReport;

                // Saved before the restriction check, so the edited fields are stored even when
                // reformulation follows.
                _supplementFormulationnRepository.Update(supplementFormulationn);

                // When UpdateRestriction on the stored copy returns true for the edited object,
                // the formulation is marked Not_Optmized and recalculated.
                if (dbDado.UpdateRestriction(supplementFormulationn))
                {
                    //Otimizar
                    supplementFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                    // The foods come from the stored copy, not from the caller. Their restrictions
                    // are then reset to defaults and the formulation-level Restriction is cleared.
                    supplementFormulationn.Food = dbDado.Food;

                    supplementFormulationn.SetFoodRestrictionDefault();
                    supplementFormulationn.Restriction = null;
                    // Calls the repository directly rather than this class's Formulate, so
                    // ValidateFormulationn and the mixer clearing are skipped, and clearMixer
                    // false keeps the existing mixer data.
                    this._supplementFormulationnRepository.Formulate(supplementFormulationn, false);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Deleting an id that has no stored record does nothing instead of failing.
        /// </summary>
        public void Delete(int id)
        {
            try
            {
                var dbData = _supplementFormulationnRepository.GetById(id);

                if (dbData != null)
                {
                    _supplementFormulationnRepository.Delete(dbData);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }


        public ICollection<SupplementFormulationn> List(string search)
        {
            ICollection<SupplementFormulationn> supplementFormulationn = null;

            try
            {
                // The search text is passed to the repository unchanged, so filtering and handling
                // of null or empty text happen there.
                supplementFormulationn = _supplementFormulationnRepository.List(search);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }

            return supplementFormulationn;
        }

        #endregion

        #region -> Formulação do Suplemento Estratégico <-

        /// <summary>
        /// isValidated, true by default, checks the foods and percentages first. clearMixer true
        /// strips mixer links and mixer-derived attributes from every food and blend component,
        /// then resets the formulation's mixer map.
        /// </summary>
        public void Formulate(SupplementFormulationn supplementFormulationn, bool clearMixer, bool isValidated = true)
        {
            if (isValidated)
                this.ValidateFormulationn(supplementFormulationn);

            if (clearMixer)
            {
                foreach (Food food in supplementFormulationn.Food)
                {
                    food.Mixer = null;

                    RemoveMixerAttribute(food);

                    // A blend keeps its components in a dictionary, so they are cleared too.
                    // Components are only walked one level deep.
                    if (food is Blend)
                        foreach (Food blendFood in (food as Blend).Food.Values)
                        {
                            blendFood.Mixer = null;
                            RemoveMixerAttribute(blendFood);
                        }
                }

                // An empty map replaces the old one, so mixers from an earlier run cannot carry
                // over into the new formulation.
                supplementFormulationn.Mixer = new Dictionary<int, Mixer>();
            }

            try
            {
                // clearMixer is passed on so the repository knows whether the mixer data was just
                // reset.
                this._supplementFormulationnRepository.Formulate(supplementFormulationn, clearMixer);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        private void RemoveMixerAttribute(Food food)
        {
            // Removes the five mixer-derived attributes under these enum keys, so none of the
            // previous mixer results stay on the food.
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.BlendMixerPercent);

            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerPercent);

            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerMN);

            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerAdjust);

            food.FoodAttribute.Remove(FoodAttributeTypeEnum.FormulationnAdjustMN);
        }

        #endregion
        
        /// <summary>
        /// Looks up category, then period, then consumption, and any missing level yields Default,
        /// which ValidateSave rejects. For example, Production with Dry and 25 finds nothing
        /// because Production's Dry table starts at 50, so Default is returned; Production with
        /// Water and 25 gives Mineral.
        /// </summary>
        public SupplementProductTypeEnum GetProductType(PeriodFormulationnEnum periodFormulation, SupplementCategoryEnum supplementCategory, int consumption)
        {
            var productType = SupplementProductTypeEnum.Default;

            // The whole table is rebuilt on every call; nothing is cached between calls.
            var parameters = GetProductTypeParameters();

            if (parameters.ContainsKey(supplementCategory) &&
                parameters[supplementCategory].ContainsKey(periodFormulation) &&
                parameters[supplementCategory][periodFormulation].ContainsKey(consumption)
                ) 
            {
                productType = parameters[supplementCategory][periodFormulation][consumption];
            }

            return productType;
        }

        /// <summary>
        /// Lists the intake values allowed for a category and period as labels keyed by the value,
        /// so the keys can be passed straight to GetProductType. An unknown combination gives an
        /// empty dictionary, not null.
        /// </summary>
        public IDictionary<int, string> GetConsumption(SupplementCategoryEnum supplementCategory, PeriodFormulationnEnum period)
        {
            var parameters = GetProductTypeParameters();

            var consumptions = new Dictionary<int, string>();

            // The unit label comes from EnumUtil.GetDescription for the unit enum, so its wording
            // is set there rather than in this method.
            var unitStr = EnumUtil.GetDescription(UnitEnum.GramPer100KilogramLiveWeight);

            IDictionary<int, SupplementProductTypeEnum> dicCategory = null;

            if (parameters.ContainsKey(supplementCategory) && parameters[supplementCategory].ContainsKey(period))
                dicCategory = parameters[supplementCategory][period];

            if (dicCategory != null)
            {
                foreach (var parameter in dicCategory)
                {
                    int key = parameter.Key;

                    // For key 100 the label is "100" followed by a space and the unit text.
                    consumptions.Add(key, string.Format("{0} {1}", key, unitStr));
                }
            }

            return consumptions;
        }

        /// <summary>
        /// Builds labels for each of the seven intake values in the lookup table, from 25 to 800,
        /// without filtering by category or period.
        /// </summary>
        private IDictionary<int, string> GetAllConsumption()
        {
            var consumptions = new Dictionary<int, string>();

            var unitStr = EnumUtil.GetDescription(UnitEnum.GramPer100KilogramLiveWeight);

            foreach (var value in new int[] { 25, 50, 100, 200, 300, 500, 800 })
            {
                consumptions.Add(value, string.Format("{0} {1}", value, unitStr));
            }

            return consumptions;
        }

        /// <summary>
        /// A three-level table maps category, then period, then intake in grams per 100 kg live
        /// weight to a product type. Each intake maps to the same type wherever it appears: 25
        /// Mineral, 50 MineralAdditives, 100 and 200 protein, and 300, 500 and 800 energy-protein.
        /// </summary>
        private IDictionary<SupplementCategoryEnum, IDictionary<PeriodFormulationnEnum, IDictionary<int, SupplementProductTypeEnum>>> GetProductTypeParameters()
        {
            var parameters = new Dictionary<SupplementCategoryEnum, IDictionary<PeriodFormulationnEnum, IDictionary<int, SupplementProductTypeEnum>>>();

            //bezerros
            {
                var parPeriodFormulationn = new Dictionary<PeriodFormulationnEnum, IDictionary<int, SupplementProductTypeEnum>>();

                //água
                {
                    // Calf allows 100, 200, 300, 500 and 800 in both periods, with no mineral-only
                    // options at 25 or 50.
                    var parConsumption = new Dictionary<int, SupplementProductTypeEnum>();
                    parConsumption.Add(100, SupplementProductTypeEnum.ProteinATenthLivePercentWeight);
                    parConsumption.Add(200, SupplementProductTypeEnum.ProteinTwoTenthsPercentLiveWeight);
                    parConsumption.Add(300, SupplementProductTypeEnum.EnergyProteinThreeTenthsPercentLiveWeight);
                    parConsumption.Add(500, SupplementProductTypeEnum.EnergyProteinFiveTenthsPercentLiveWeight);
                    parConsumption.Add(800, SupplementProductTypeEnum.EnergyProteinEightTenthsPercentLiveWeight);

                    parPeriodFormulationn.Add(PeriodFormulationnEnum.Water, parConsumption);
                }

                //seca
                {
                    var parConsumption = new Dictionary<int, SupplementProductTypeEnum>();
                    parConsumption.Add(100, SupplementProductTypeEnum.ProteinATenthLivePercentWeight);
                    parConsumption.Add(200, SupplementProductTypeEnum.ProteinTwoTenthsPercentLiveWeight);
                    parConsumption.Add(300, SupplementProductTypeEnum.EnergyProteinThreeTenthsPercentLiveWeight);
                    parConsumption.Add(500, SupplementProductTypeEnum.EnergyProteinFiveTenthsPercentLiveWeight);
                    parConsumption.Add(800, SupplementProductTypeEnum.EnergyProteinEightTenthsPercentLiveWeight);

                    parPeriodFormulationn.Add(PeriodFormulationnEnum.Dry, parConsumption);
                }
                                
                parameters.Add(SupplementCategoryEnum.Calf, parPeriodFormulationn);
            }

            //produção
            {
                var parPeriodFormulationn = new Dictionary<PeriodFormulationnEnum, IDictionary<int, SupplementProductTypeEnum>>();

                //água
                {
                    // Production in the Water period stops at 200, so the energy-protein types are
                    // not offered for this category.
                    var parConsumption = new Dictionary<int, SupplementProductTypeEnum>();
                    parConsumption.Add(25, SupplementProductTypeEnum.Mineral);
                    parConsumption.Add(50, SupplementProductTypeEnum.MineralAdditives);
                    parConsumption.Add(100, SupplementProductTypeEnum.ProteinATenthLivePercentWeight);
                    parConsumption.Add(200, SupplementProductTypeEnum.ProteinTwoTenthsPercentLiveWeight);

                    parPeriodFormulationn.Add(PeriodFormulationnEnum.Water, parConsumption);
                }

                //seca
                {
                    var parConsumption = new Dictionary<int, SupplementProductTypeEnum>();
                    // Production in the Dry period has no 25 entry, so Mineral cannot be picked
                    // there.
                    parConsumption.Add(50, SupplementProductTypeEnum.MineralAdditives);
                    parConsumption.Add(100, SupplementProductTypeEnum.ProteinATenthLivePercentWeight);
                    parConsumption.Add(200, SupplementProductTypeEnum.ProteinTwoTenthsPercentLiveWeight);

                    parPeriodFormulationn.Add(PeriodFormulationnEnum.Dry, parConsumption);
                }
                
                parameters.Add(SupplementCategoryEnum.Production, parPeriodFormulationn);
            }

            //reprodução
            {
                var parPeriodFormulationn = new Dictionary<PeriodFormulationnEnum, IDictionary<int, SupplementProductTypeEnum>>();

                //água
                {
                    // Reproduction, and Fattening below, offer all seven intake values in both
                    // periods.
                    var parConsumption = new Dictionary<int, SupplementProductTypeEnum>();
                    parConsumption.Add(25, SupplementProductTypeEnum.Mineral);
                    parConsumption.Add(50, SupplementProductTypeEnum.MineralAdditives);
                    parConsumption.Add(100, SupplementProductTypeEnum.ProteinATenthLivePercentWeight);
                    parConsumption.Add(200, SupplementProductTypeEnum.ProteinTwoTenthsPercentLiveWeight);
                    parConsumption.Add(300, SupplementProductTypeEnum.EnergyProteinThreeTenthsPercentLiveWeight);
                    parConsumption.Add(500, SupplementProductTypeEnum.EnergyProteinFiveTenthsPercentLiveWeight);
                    parConsumption.Add(800, SupplementProductTypeEnum.EnergyProteinEightTenthsPercentLiveWeight);

                    parPeriodFormulationn.Add(PeriodFormulationnEnum.Water, parConsumption);
                }

                //seca
                {
                    var parConsumption = new Dictionary<int, SupplementProductTypeEnum>();
                    parConsumption.Add(25, SupplementProductTypeEnum.Mineral);
                    parConsumption.Add(50, SupplementProductTypeEnum.MineralAdditives);
                    parConsumption.Add(100, SupplementProductTypeEnum.ProteinATenthLivePercentWeight);
                    parConsumption.Add(200, SupplementProductTypeEnum.ProteinTwoTenthsPercentLiveWeight);
                    parConsumption.Add(300, SupplementProductTypeEnum.EnergyProteinThreeTenthsPercentLiveWeight);
                    parConsumption.Add(500, SupplementProductTypeEnum.EnergyProteinFiveTenthsPercentLiveWeight);
                    parConsumption.Add(800, SupplementProductTypeEnum.EnergyProteinEightTenthsPercentLiveWeight);

                    parPeriodFormulationn.Add(PeriodFormulationnEnum.Dry, parConsumption);
                }
                
                parameters.Add(SupplementCategoryEnum.Reproduction, parPeriodFormulationn);
            }

            //engorda
            {
                var parPeriodFormulationn = new Dictionary<PeriodFormulationnEnum, IDictionary<int, SupplementProductTypeEnum>>();

                //água
                {
                    var parConsumption = new Dictionary<int, SupplementProductTypeEnum>();
                    parConsumption.Add(25, SupplementProductTypeEnum.Mineral);
                    parConsumption.Add(50, SupplementProductTypeEnum.MineralAdditives);
                    parConsumption.Add(100, SupplementProductTypeEnum.ProteinATenthLivePercentWeight);
                    parConsumption.Add(200, SupplementProductTypeEnum.ProteinTwoTenthsPercentLiveWeight);
                    parConsumption.Add(300, SupplementProductTypeEnum.EnergyProteinThreeTenthsPercentLiveWeight);
                    parConsumption.Add(500, SupplementProductTypeEnum.EnergyProteinFiveTenthsPercentLiveWeight);
                    parConsumption.Add(800, SupplementProductTypeEnum.EnergyProteinEightTenthsPercentLiveWeight);

                    parPeriodFormulationn.Add(PeriodFormulationnEnum.Water, parConsumption);
                }

                //seca
                {
                    var parConsumption = new Dictionary<int, SupplementProductTypeEnum>();
                    parConsumption.Add(25, SupplementProductTypeEnum.Mineral);
                    parConsumption.Add(50, SupplementProductTypeEnum.MineralAdditives);
                    parConsumption.Add(100, SupplementProductTypeEnum.ProteinATenthLivePercentWeight);
                    parConsumption.Add(200, SupplementProductTypeEnum.ProteinTwoTenthsPercentLiveWeight);
                    parConsumption.Add(300, SupplementProductTypeEnum.EnergyProteinThreeTenthsPercentLiveWeight);
                    parConsumption.Add(500, SupplementProductTypeEnum.EnergyProteinFiveTenthsPercentLiveWeight);
                    parConsumption.Add(800, SupplementProductTypeEnum.EnergyProteinEightTenthsPercentLiveWeight);

                    parPeriodFormulationn.Add(PeriodFormulationnEnum.Dry, parConsumption);
                }

                parameters.Add(SupplementCategoryEnum.Fattening, parPeriodFormulationn);
            }

            return parameters;
        }

        #region -> Validadores <-

        /// <summary>
        /// Checks run in a fixed order and the first failure throws, carrying a localized message
        /// and a form field key such as sf.Name. Name and Observation are trimmed on the object
        /// itself, so the caller sees the trimmed values.
        /// </summary>
        private void ValidateSave(SupplementFormulationn supplementFormulationn)
        {
            // A null formulation is reported with the missing-name message rather than a separate
            // error.
            if (supplementFormulationn == null)
                throw new ValidationException(Resources.Languages.StringsWords.FormulationNameNotFilled, "sf.Name");

            if (string.IsNullOrWhiteSpace(supplementFormulationn.Name))
                throw new ValidationException(Resources.Languages.StringsWords.FormulationNameNotFilled, "sf.Name");

            // Trimmed before the length check, so surrounding spaces do not count toward the
            // 50-character limit.
            supplementFormulationn.Name = supplementFormulationn.Name.Trim();

            if (supplementFormulationn.Name.Length > 50)
                throw new ValidationException(Resources.Languages.StringsWords.ValidSizeName, "sf.Name");

            // Names are compared after ToLower among formulations of the same farm. The record
            // with the same Id is excluded, so saving again without renaming passes. A null Farm
            // skips this check and is rejected at the end of the method.
            if (supplementFormulationn.Farm != null)
            {
                var lstFormulationn = _supplementFormulationnRepository.GetByFarm(supplementFormulationn.Farm.Id);
                var paramName = supplementFormulationn.Name.ToLower();
                foreach (var oForm in lstFormulationn)
                {
                    if (oForm.Name.ToLower() == paramName && oForm.Id != supplementFormulationn.Id)
                        throw new ValidationException(Resources.Languages.StringsWords.FormulationSameName, "sf.Name");
                }
            }

            if (supplementFormulationn.SupplementCategory == SupplementCategoryEnum.NotSelected)
                throw new ValidationException(Resources.Languages.StringsWords.CatAndFormNotFilled, "sf.SupplementCategory");

            if (supplementFormulationn.PeriodFormulationn == PeriodFormulationnEnum.NotSelected)
                throw new ValidationException(Resources.Languages.StringsWords.FormuPeriodNotFilled, "sf.PeriodFormulationn");

            // Zero counts as not filled, the same as a blank entry.
            if (supplementFormulationn.Consumption == null || supplementFormulationn.Consumption == 0)
                throw new ValidationException(Resources.Languages.StringsWords.FormuConsumeNotFilled, "sf.Consumption");

            if (supplementFormulationn.StartWeight == null)
                throw new ValidationException(Resources.Languages.StringsWords.InitialWeightNotFilled, "sf.StartWeight");

            if (supplementFormulationn.StartWeight < 0)
                throw new ValidationException(Resources.Languages.StringsWords.InitialWeightMaiorZero, "sf.StartWeight");

            // Both weights must lie between 0 and 999999.99 inclusive, and the end weight may
            // equal the start weight but not fall below it. For example, start 300 with end 280
            // fails.
            if (supplementFormulationn.StartWeight > 999999.99)
                throw new ValidationException(Resources.Languages.StringsWords.InitialWeightSmaller, "sf.StartWeight");

            if (supplementFormulationn.EndWeight == null)
                throw new ValidationException(Resources.Languages.StringsWords.WeightEndNotFilled, "sf.EndWeight");

            if (supplementFormulationn.EndWeight < 0)
                throw new ValidationException(Resources.Languages.StringsWords.WeightEndMaiorZero, "sf.EndWeight");

            if (supplementFormulationn.EndWeight > 999999.99)
                throw new ValidationException(Resources.Languages.StringsWords.WeightEndSmaller, "sf.EndWeight");

            if (supplementFormulationn.EndWeight < supplementFormulationn.StartWeight)
                throw new ValidationException(Resources.Languages.StringsWords.WeightEndMaiorInitialWeight, "sf.EndWeight");

            if (supplementFormulationn.ConfinementDay == null)
                throw new ValidationException(Resources.Languages.StringsWords.UsedDaysNotFilled, "sf.ConfinementDay");

            // Days must be above 0 and at most 999999; the animal count below follows the same
            // limits.
            if (supplementFormulationn.ConfinementDay <= 0)
                throw new ValidationException(Resources.Languages.StringsWords.UsedDaysMaiorZero, "sf.ConfinementDay");

            if (supplementFormulationn.ConfinementDay > 999999)
                throw new ValidationException(Resources.Languages.StringsWords.UsedDaysSmaller, "sf.ConfinementDay");
            
            if (supplementFormulationn.AnimalQuantity == null)
                throw new ValidationException(Resources.Languages.StringsWords.EmptyCountAnimals, "sf.AnimalQuantity");
            
            if (supplementFormulationn.AnimalQuantity <= 0)
                throw new ValidationException(Resources.Languages.StringsWords.CountAnimalsMaiorCero, "sf.AnimalQuantity");

            if (supplementFormulationn.AnimalQuantity > 999999)
                throw new ValidationException(Resources.Languages.StringsWords.CountAnimalsMenor, "sf.AnimalQuantity");

            // Default is what GetProductType returns for a combination missing from the table, so
            // such combinations are rejected here.
            if (supplementFormulationn.SupplementProductType == SupplementProductTypeEnum.Default)
                throw new ValidationException(Resources.Languages.StringsWords.NotFoundProductFormulation, "sf.ProductType");

            if (supplementFormulationn.MixTotal == null)
                throw new ValidationException(Resources.Languages.StringsWords.RequiredMixerField, "sf.MixTotal");
            
            // MixTotal must be above 0 and at most 999999.99.
            if (supplementFormulationn.MixTotal <= 0)
                throw new ValidationException(Resources.Languages.StringsWords.MixerFieldMaiorZero, "sf.MixTotal");
            
            if ((double?)supplementFormulationn.MixTotal > 999999.99)
                throw new ValidationException(Resources.Languages.StringsWords.MixerFieldMenorZero, "sf.MixTotal");
            
            if (supplementFormulationn.BagTotal == null)
                throw new ValidationException(Resources.Languages.StringsWords.RequiredBolsaField, "sf.BagTotal");

            // For BagTotal the upper bound is checked before the lower one, unlike the other
            // fields, but the allowed range is still above 0 up to 999999.99.
            if (supplementFormulationn.BagTotal > 999999.99)
                throw new ValidationException(Resources.Languages.StringsWords.BolsaFieldMenor, "sf.BagTotal");

            if (supplementFormulationn.BagTotal <= 0)
                throw new ValidationException(Resources.Languages.StringsWords.BolsaFieldMaiorZero, "sf.BagTotal");

            // DateTime.MinValue is treated as no expiration date chosen.
            if (supplementFormulationn.ExpirationDate == System.DateTime.MinValue)
                throw new ValidationException(Resources.Languages.StringsWords.EmptyFormulationValid, "sf.ExpirationDate");

            // Observation is optional. When given, it is trimmed and then limited to 500
            // characters.
            if (!string.IsNullOrEmpty(supplementFormulationn.Observation))
            {
                supplementFormulationn.Observation = supplementFormulationn.Observation.Trim();

                if (supplementFormulationn.Observation.Length > 500)
                    throw new ValidationException(Resources.Languages.StringsWords.ObservationFieldMenor, "sf.Name");
            }

            // A farm whose Id is 0 or below counts as not selected. This error carries no field
            // key.
            if (supplementFormulationn.Farm == null || supplementFormulationn.Farm.Id <= 0)
                throw new ValidationException(Resources.Languages.StringsWords.NotSelectedFarm);
        }

        /// <summary>
        /// Requires at least one food.
        /// </summary>
        private void ValidateFormulationn(SupplementFormulationn supplementFormulationn)
        {
            if (supplementFormulationn.Food == null || supplementFormulationn.Food.Count == 0)
                throw new ValidationException(Resources.Languages.StringsWords.MustSelectFood);

            // The supplement percentages must total 100 or 0 after rounding to three decimals. For
            // example, 99.9996 rounds to 100.000 and passes, while 99.99 fails.
            if (Math.Round(supplementFormulationn.SumSupplementPercent(), 3) != 100 && Math.Round(supplementFormulationn.SumSupplementPercent(), 3) != 0)
            {
                var res = Resources.Languages.StringsWords.PorcentSuplement;
                throw new ValidationException(res);
            }
        }

        #endregion
    }
}
