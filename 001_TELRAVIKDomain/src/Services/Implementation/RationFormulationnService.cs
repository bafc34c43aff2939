/*
 * Validates ration formulations and hands them to a formulation repository, rethrowing any
 * RepositoryException as a ServiceException with the same message. Create and Update both run
 * ValidateSave first, which trims and range-checks the record's fields and rejects a name already
 * used on the same farm. Update keeps the stored status and report flag, then reformulates with
 * cleared restrictions when the stored record reports that the edit changes them. Formulate can
 * check the food list and percentage total, and can strip all mixer data from foods and blend
 * members before the repository runs the formulation.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Domain.Services;
using System;
using System.Collections.Generic;
using Resources.Languages;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class RationFormulationnService : ServiceBase, IRationFormulationnService
    {
        private readonly IRationFormulationnRepository _rationFormulationnRepository;
        private readonly IFoodAttributeRepository _foodAttributeRepository;

        public RationFormulationnService(IRationFormulationnRepository rationFormulationnRepository, IFoodAttributeRepository foodAttributeRepository)
        {
            _rationFormulationnRepository = rationFormulationnRepository;
            _foodAttributeRepository = foodAttributeRepository;
        }

        /// <summary>
        /// ValidateSave runs outside the try, so a ValidationException reaches the caller
        /// unchanged; only repository failures are wrapped.
        /// </summary>
        public void Create(RationFormulationn rationFormulationn)
        {
            this.ValidateSave(rationFormulationn);
            try
            {
                _rationFormulationnRepository.Create(rationFormulationn);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public void Update(RationFormulationn rationFormulationn)
        {
            this.ValidateSave(rationFormulationn);
            try
            {
                // The record is expected to already exist. The caller's values for status and
                // MixerIsOnReport are replaced by the stored ones, so an edit cannot change either
                // field.
                RationFormulationn oldRatio = _rationFormulationnRepository.GetById(rationFormulationn.RationFormulationnId);
                rationFormulationn.FormulationnStatusType = oldRatio.FormulationnStatusType;
                rationFormulationn.MixerIsOnReport = oldRatio.MixerIsOnReport;
                _rationFormulationnRepository.Update(rationFormulationn);

                // UpdateRestriction is called on the stored record with the edited one. When it
                // returns true, a second repository write follows the Update above. The
                // formulation is reset to Not_Optmized, its food list is taken from the stored
                // record, restrictions go back to defaults, and Formulate runs with clearMixer
                // false, so mixer data is kept.
                if (oldRatio.UpdateRestriction(rationFormulationn))
                {
                    //Limpa as restrições
                    rationFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                    rationFormulationn.Food = oldRatio.Food;
                    rationFormulationn.SetFoodRestrictionDefault();
                    rationFormulationn.Restriction = null;
                    _rationFormulationnRepository.Formulate(rationFormulationn, false);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public void Delete(int id)
        {
            try
            {
                RationFormulationn rationFormulationn = _rationFormulationnRepository.GetById(id);
                // An id with no record is ignored, so deleting twice does not fail.
                if (rationFormulationn != null)
                {
                    _rationFormulationnRepository.Delete(rationFormulationn);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public ICollection<RationFormulationn> List(string search)
        {
            ICollection<RationFormulationn> rationFormulationns = null;
            try
            {
                // The search text is passed through as given, and the repository's collection is
                // returned as is.
                rationFormulationns = _rationFormulationnRepository.List(search);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            return rationFormulationns;
        }

        public void Formulate(RationFormulationn rationFormulationn, bool clearMixer, bool isValidated)
        {
            // Food and percentage checks run only when the caller asks for them; their
            // ValidationException is not wrapped.
            if (isValidated)
            {
                ValidateFormulationn(rationFormulationn);
            }
            if (clearMixer)
            {
                // When validation was skipped, Food must still be non-null here, or the loop
                // throws.
                foreach (Food food in rationFormulationn.Food)
                {
                    food.Mixer = null;
                    RemoveMixerAttribute(food);
                    if(food is Blend)
                    {
                        // Only the direct members of a blend are cleared; nothing recurses into a
                        // member that is itself a blend.
                        foreach(Food bFood in ((Blend)food).Food.Values)
                        {
                            bFood.Mixer = null;
                            RemoveMixerAttribute(bFood);
                        }
                    }
                }
                // A new empty dictionary replaces the formulation's mixers after every food has
                // dropped its reference. The same clearMixer flag is passed on to the repository.
                rationFormulationn.Mixer = new Dictionary<int, Mixer>();
            }
            try
            {
                _rationFormulationnRepository.Formulate(rationFormulationn, clearMixer);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Drops the five mixer- and adjustment-related attribute keys so that no mixer percentages
        /// survive a mixer reset.
        /// </summary>
        private void RemoveMixerAttribute(Food food)
        {
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.BlendMixerPercent);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerPercent);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerMN);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerAdjust);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.FormulationnAdjustMN);
        }

        #region Validation

        /// <summary>
        /// Checks run in a fixed order, and the first failure throws a ValidationException with a
        /// message and an "rf." field key. The argument is changed in place, because Name and
        /// Observation are trimmed. A null argument is reported as an empty name.
        /// </summary>
        private void ValidateSave(RationFormulationn rationFormulationn)
        {
            if (rationFormulationn == null)
            {
                throw new ValidationException(StringsWords.EmptyFormulaitonName, "rf.Name");
            }

            if (string.IsNullOrWhiteSpace(rationFormulationn.Name))
            {
                throw new ValidationException(StringsWords.EmptyFormulaitonName, "rf.Name");
            }

            // Trimming happens before the length and duplicate checks, so "  Feed A " is stored
            // and compared as "Feed A", six characters long.
            rationFormulationn.Name = rationFormulationn.Name.Trim();

            if (rationFormulationn.Name.Length > 50)
            {
                throw new ValidationException(StringsWords.ValidSizeName, "rf.Name");
            }

            // Duplicates are looked for only among the farm's formulations. The comparison ignores
            // case and skips the record with the same Id, so an update can keep its own name. With
            // no Farm the list is empty, and the farm check at the end then rejects the record.
            ICollection<RationFormulationn> currentFormulationns = rationFormulationn.Farm != null ? _rationFormulationnRepository.GetByFarm(rationFormulationn.Farm.Id) : new List<RationFormulationn>();
            string name = rationFormulationn.Name.ToLower();
            foreach (Formulationn formula in currentFormulationns)
            {
                if (formula.Name.ToLower() == name && formula.Id != rationFormulationn.Id)
                {
                    throw new ValidationException(StringsWords.FormulationSameName, "rf.Name");
                }
            }

            if (rationFormulationn.RationCategoryEnum == RationCategoryEnum.NotDefined)
            {
                throw new ValidationException(StringsWords.CatAndFormNotFilled, "rf.RationCategoryEnum");
            }

            // Calf rations accept only 1 as consumption, and ReproductionFattening rations accept
            // 1, 1.5 or 2. Other categories are not limited here. The second message is built by
            // stripping "%!" from the shared text and appending the extra allowed values.
            if (rationFormulationn.RationCategoryEnum == RationCategoryEnum.Calf && rationFormulationn.Consumption != 1)
            {
                throw new ValidationException(StringsWords.FormulationConsume, "rf.Consumption");
            }
            else if (rationFormulationn.RationCategoryEnum == RationCategoryEnum.ReproductionFattening && rationFormulationn.Consumption != 1 && rationFormulationn.Consumption != 1.5 && rationFormulationn.Consumption != 2)
            {
                throw new ValidationException(StringsWords.FormulationConsume.Replace("%!", string.Empty) + ", 1,5% ou 2%!", "rf.Consumption");
            }

            // Both weights must be set and lie in [0, 999999.99], and zero is allowed. EndWeight
            // may not be below StartWeight, so a start of 300 and an end of 250 fails at the last
            // weight check.
            if (rationFormulationn.StartWeight == null)
            {
                throw new ValidationException(StringsWords.InitialWeightNotFilled, "rf.StartWeight");
            }

            if (rationFormulationn.StartWeight < 0)
            {
                throw new ValidationException(StringsWords.InitialWeightMaiorZero, "rf.StartWeight");
            }

            if (rationFormulationn.StartWeight > 999999.99)
            {
                throw new ValidationException(StringsWords.InitialWeightSmaller, "rf.StartWeight");
            }

            if (rationFormulationn.EndWeight == null)
            {
                throw new ValidationException(StringsWords.WeightEndNotFilled, "rf.EndWeight");
            }

            if (rationFormulationn.EndWeight < 0)
            {
                throw new ValidationException(StringsWords.WeightEndMaiorZero, "rf.EndWeight");
            }

            if (rationFormulationn.EndWeight > 999999.99)
            {
                throw new ValidationException(StringsWords.WeightEndSmaller, "rf.EndWeight");
            }

            if (rationFormulationn.EndWeight < rationFormulationn.StartWeight)
            {
                throw new ValidationException(StringsWords.WeightEndMaiorInitialWeight, "rf.EndWeight");
            }

            if (rationFormulationn.ConfinementDay == null)
            {
                throw new ValidationException(StringsWords.UsedDaysNotFilled, "rf.ConfinementDay");
            }

            // Days, animal count, mix total and bag total must be strictly positive, unlike the
            // weights.
            if (rationFormulationn.ConfinementDay <= 0)
            {
                throw new ValidationException(StringsWords.UsedDaysMaiorZero, "rf.ConfinementDay");
            }

            if (rationFormulationn.ConfinementDay > 999999)
            {
                throw new ValidationException(StringsWords.UsedDaysSmaller, "rf.ConfinementDay");
            }

            if (rationFormulationn.AnimalQuantity == null)
            {
                throw new ValidationException(StringsWords.EmptyCountAnimals, "rf.AnimalQuantity");
            }

            if (rationFormulationn.AnimalQuantity <= 0)
            {
                throw new ValidationException(StringsWords.CountAnimalsMaiorCero, "rf.AnimalQuantity");
            }

            if (rationFormulationn.AnimalQuantity > 999999)
            {
                throw new ValidationException(StringsWords.CountAnimalsMenor, "rf.AnimalQuantity");
            }

            if (rationFormulationn.MixTotal == null)
            {
                throw new ValidationException(StringsWords.RequiredMixerField, "rf.MixTotal");
            }

            if (rationFormulationn.MixTotal <= 0)
            {
                throw new ValidationException(StringsWords.MixerFieldMaiorZero, "rf.MixTotal");
            }

            if (rationFormulationn.MixTotal > 999999.99)
            {
                throw new ValidationException(StringsWords.MixerFieldMenorZero, "rf.MixTotal");
            }

            if (rationFormulationn.BagTotal == null)
            {
                throw new ValidationException(StringsWords.RequiredBolsaField, "rf.BagTotal");
            }

            // The upper bound is checked before the positive check here, the reverse of MixTotal.
            // Both fields still end up limited to (0, 999999.99].
            if (rationFormulationn.BagTotal > 999999.99)
            {
                throw new ValidationException(StringsWords.BolsaFieldMenor, "rf.BagTotal");
            }
            
            if (rationFormulationn.BagTotal <= 0)
            {
                throw new ValidationException(StringsWords.BolsaFieldMaiorZero, "rf.BagTotal");
            }

            // DateTime.MinValue is the default for an unset DateTime, so it is treated as empty.
            // Any other date is accepted, past dates included.
            if (rationFormulationn.ExpirationDate == DateTime.MinValue)
            {
                throw new ValidationException(StringsWords.EmptyFormulationValid, "rf.ExpirationDate");
            }

            // Observation is optional. A non-empty value is trimmed and then limited to 500
            // characters.
            if (!String.IsNullOrEmpty(rationFormulationn.Observation))
            {
                rationFormulationn.Observation = rationFormulationn.Observation.Trim();
                if (rationFormulationn.Observation.Length > 500)
                {
                    throw new ValidationException(StringsWords.ObservationFieldMenor, "rf.Name");
                }
            }

            // The farm is checked last, after the duplicate query has already run against Farm.Id.
            if (rationFormulationn.Farm == null || rationFormulationn.Farm.Id <= 0)
            {
                throw new ValidationException(StringsWords.NotSelectedFarm);
            }
        }

        private void ValidateFormulationn(RationFormulationn rationFormulationn)
        {

            // A null or empty food list fails before any percentage is summed.
            if (rationFormulationn.Food == null || rationFormulationn.Food.Count == 0)
            {
                throw new ValidationException(StringsWords.MustSelectFood);
            }

            // The percentage total, rounded to three decimals, must be exactly 100 or 0. For
            // example, 99.9996 rounds to 100.000 and passes, while 99.99 fails. A total of 0 lets
            // foods be chosen before any percentage is given.
            if (Math.Round(rationFormulationn.SumRationPercent(), 3) != 100 && Math.Round(rationFormulationn.SumRationPercent(), 3) != 0)
            {
                throw new ValidationException(StringsWords.PorcentRation);

            }
        }

        #endregion

    }
}
