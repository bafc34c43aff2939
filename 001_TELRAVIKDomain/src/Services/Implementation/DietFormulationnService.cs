using TELRAVIK.Domain.Calculate;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using System;
using System.Collections.Generic;
using Resources.Languages;

namespace TELRAVIK.Domain.Services.Implementation
{
    public class DietFormulationnService : ServiceBase, IDietFormulationnService
    {
        private readonly IDietFormulationnRepository _dietFormulationnRepository;
        private readonly IPotentialAverageGainCalculation _potentialAverageGainCalculation;

        public DietFormulationnService(IDietFormulationnRepository dietFormulationnRepository, IPotentialAverageGainCalculation potentialAverageGainCalculation)
        {
            _dietFormulationnRepository = dietFormulationnRepository;
            _potentialAverageGainCalculation = potentialAverageGainCalculation;
        }

        /// <summary>
        /// Validation runs before the repository call. Repository failures are rethrown as
        /// ServiceException with the original exception as the inner one.
        /// </summary>
        public void Create(DietFormulationn dietFormulationn)
        {
            this.ValidateSave(dietFormulationn);
            try
            {
                _dietFormulationnRepository.Create(dietFormulationn);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public void Update(DietFormulationn dietFormulationn)
        {
            this.ValidateSave(dietFormulationn);
            try
            {
                DietFormulationn oldDiet = _dietFormulationnRepository.GetById(dietFormulationn.DietFormulationnId);
                // The status and the mixer-on-report flag come from the stored diet, so a save
                // from the edit form never changes them; only the formulation path does.
                dietFormulationn.FormulationnStatusType = oldDiet.FormulationnStatusType;
                dietFormulationn.MixerIsOnReport = oldDiet.MixerIsOnReport;
                _dietFormulationnRepository.Update(dietFormulationn);

                // When the animal data behind the requirements changed, the stored foods are
                // formulated again from their default limits, with the diet restrictions reset.
                if (oldDiet.UpdateRestriction(dietFormulationn))
                {
                    dietFormulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
                    dietFormulationn.Food = oldDiet.Food;
                    dietFormulationn.SetFoodRestrictionDefault();
                    dietFormulationn.Restriction = null;
                    // false keeps the current mixer data; only the restrictions are reset here.
                    _dietFormulationnRepository.Formulate(dietFormulationn, false);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Deleting an id that does not exist does nothing and raises no error.
        /// </summary>
        public void Delete(int id)
        {
            try
            {
                DietFormulationn dietFormulationn = _dietFormulationnRepository.GetById(id);
                if (dietFormulationn != null)
                {
                    _dietFormulationnRepository.Delete(dietFormulationn);
                }
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        public ICollection<DietFormulationn> List(string search)
        {
            ICollection<DietFormulationn> dietFormulationns = null;
            try
            {
                dietFormulationns = _dietFormulationnRepository.List(search);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
            return dietFormulationns;
        }

        /// <summary>
        /// Saves the diet as the table left it after the optimizer ran (OptimizationService
        /// fills the shares of the foods): the foods, shares and restrictions are written again.
        /// </summary>
        public void Formulate(DietFormulationn dietFormulationn, bool clearMixer, bool isValidated)
        {
            // Callers that have already checked the foods and shares can skip the check.
            if (isValidated)
            {
                ValidateFormulationn(dietFormulationn);
            }
            if (clearMixer)
            {
                // Both the diet's foods and the foods inside each blend lose their mixer and
                // mixer attributes, so no stale mixer percentage survives the new shares.
                foreach (Food food in dietFormulationn.Food)
                {
                    food.Mixer = null;
                    RemoveMixerAttribute(food);
                    if (food is Blend)
                    {
                        foreach (Food bFood in ((Blend)food).Food.Values)
                        {
                            bFood.Mixer = null;
                            RemoveMixerAttribute(bFood);
                        }
                    }
                }
                dietFormulationn.Mixer = new Dictionary<int, Mixer>();
            }
            try
            {
                _dietFormulationnRepository.Formulate(dietFormulationn, clearMixer);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        /// <summary>
        /// Daily gain the diet can support: the dry matter eaten above maintenance times the
        /// diet's net energy for gain (ELg, Mcal/kg DM, from the nutrient totals of the selected
        /// foods). It is 0 while the animal data is incomplete or the diet has no ELg.
        /// </summary>
        public double GetPotentialAverageGain(DietFormulationn dietFormulationn)
        {
            if (dietFormulationn == null || !dietFormulationn.DryMatterConsumption.HasValue || !dietFormulationn.StartWeight.HasValue
                || !dietFormulationn.EndWeight.HasValue || !dietFormulationn.AverageDailyGain.HasValue)
            {
                return 0d;
            }

            // The ELg total is found under the display text the energy restriction reads.
            var energy = new RestrictionEnergy() { ProfileEnum = ProfileEnum.Nutritionist };
            double elgResult = energy.GetResult(dietFormulationn.GetNutrientResult());
            if (elgResult <= 0d)
            {
                return 0d;
            }

            double gain = _potentialAverageGainCalculation.GetPotentialAverageGain(dietFormulationn.DryMatterConsumption.Value, dietFormulationn.StartWeight.Value,
                dietFormulationn.EndWeight.Value, dietFormulationn.AverageDailyGain.Value, dietFormulationn.BreedTypeEnum, elgResult, dietFormulationn.GenderEnum);

            // Intake below maintenance leaves no energy for gain (the calculation gives NaN).
            if (double.IsNaN(gain) || double.IsInfinity(gain) || gain < 0d)
            {
                return 0d;
            }
            return gain;
        }

        /// <summary>
        /// Only the mixer-related attributes are removed. Removing an attribute the food does not
        /// have raises nothing.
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
        /// Checks run in a fixed order and stop at the first failure. Each failure carries the form
        /// field key the message belongs to.
        /// </summary>
        private void ValidateSave(DietFormulationn dietFormulationn)
        {
            if (dietFormulationn == null || string.IsNullOrWhiteSpace(dietFormulationn.Name))
            {
                throw new ValidationException(StringsWords.EmptyFormulaitonName, "df.Name");
            }

            dietFormulationn.Name = dietFormulationn.Name.Trim();

            if (dietFormulationn.Name.Length > 50)
            {
                throw new ValidationException(StringsWords.ValidSizeName, "df.Name");
            }

            if (dietFormulationn.Farm == null || dietFormulationn.Farm.Id <= 0)
            {
                throw new ValidationException(StringsWords.NotSelectedFarm);
            }

            // Names are unique within the farm, ignoring case; the diet's own row is skipped so an
            // update may keep its name.
            string name = dietFormulationn.Name.ToLower();
            foreach (Formulationn formula in _dietFormulationnRepository.GetByFarm(dietFormulationn.Farm.Id))
            {
                if (formula.Name.ToLower() == name && formula.Id != dietFormulationn.Id)
                {
                    throw new ValidationException(StringsWords.FormulationSameName, "df.Name");
                }
            }

            if (dietFormulationn.StartWeight == null)
            {
                throw new ValidationException(StringsWords.InitialWeightNotFilled, "df.StartWeight");
            }

            if (dietFormulationn.StartWeight <= 0)
            {
                throw new ValidationException(StringsWords.InitialWeightMaiorZero, "df.StartWeight");
            }

            if (dietFormulationn.StartWeight > 999999.99)
            {
                throw new ValidationException(StringsWords.InitialWeightSmaller, "df.StartWeight");
            }

            if (dietFormulationn.EndWeight == null)
            {
                throw new ValidationException(StringsWords.WeightEndNotFilled, "df.EndWeight");
            }

            if (dietFormulationn.EndWeight <= 0)
            {
                throw new ValidationException(StringsWords.WeightEndMaiorZero, "df.EndWeight");
            }

            if (dietFormulationn.EndWeight > 999999.99)
            {
                throw new ValidationException(StringsWords.WeightEndSmaller, "df.EndWeight");
            }

            // The confinement days come from the weight gain, so equal weights give no period.
            if (dietFormulationn.EndWeight <= dietFormulationn.StartWeight)
            {
                throw new ValidationException(StringsWords.WeightEndMaiorInitialWeight, "df.EndWeight");
            }

            if (dietFormulationn.AverageDailyGain == null || dietFormulationn.AverageDailyGain <= 0)
            {
                throw new ValidationException(StringsWords.MaiorZero, "df.AverageDailyGain");
            }

            if (dietFormulationn.DryMatterConsumption == null || dietFormulationn.DryMatterConsumption <= 0)
            {
                throw new ValidationException(StringsWords.MaiorZero, "df.DryMatterConsumption");
            }

            if (dietFormulationn.AnimalQuantity == null)
            {
                throw new ValidationException(StringsWords.EmptyCountAnimals, "df.AnimalQuantity");
            }

            if (dietFormulationn.AnimalQuantity <= 0)
            {
                throw new ValidationException(StringsWords.CountAnimalsMaiorCero, "df.AnimalQuantity");
            }

            if (dietFormulationn.AnimalQuantity > 999999)
            {
                throw new ValidationException(StringsWords.CountAnimalsMenor, "df.AnimalQuantity");
            }

            // A null or empty note is allowed. A note is trimmed before its 500-character limit is
            // checked.
            if (!String.IsNullOrEmpty(dietFormulationn.Observation))
            {
                dietFormulationn.Observation = dietFormulationn.Observation.Trim();
                if (dietFormulationn.Observation.Length > 500)
                {
                    throw new ValidationException(StringsWords.ObservationFieldMenor, "df.Observation");
                }
            }
        }

        private void ValidateFormulationn(DietFormulationn dietFormulationn)
        {
            // A diet must have at least one food before it can be formulated.
            if (dietFormulationn.Food == null || dietFormulationn.Food.Count == 0)
            {
                throw new ValidationException(StringsWords.MustSelectFood);
            }

            // The dry matter shares must add up to 100, or be all empty, after rounding to 3
            // decimals; the table paints the diet total red in the other cases.
            if (Math.Round(dietFormulationn.SumDryMatterFormulationn(), 3) != 100 && Math.Round(dietFormulationn.SumDryMatterFormulationn(), 3) != 0)
            {
                throw new ValidationException(StringsWords.ErrorDiet);
            }
        }

        #endregion

    }
}
