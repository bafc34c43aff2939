/*
 * Keeps up to three mixers on a formulation, stored in its Mixer dictionary under orders 1 to 3,
 * and assigns foods and blend components to them through each food's Mixer reference. Every change
 * to mixers or their foods ends in UpdateAllMixer, which recalculates every mixer in several
 * ordered passes and refreshes the transfer quantities between consecutive mixers. Loading gets
 * the mixers from the repository and then points each food at the loaded mixer with the same
 * order. Save validates the mixers and checks whether any mixer-adjusted quantity differs from the
 * formulation quantity. When asked to, it rewrites the food quantities, then persists the
 * formulation through the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Parsers;
using TELRAVIK.Domain.Repository;
using TELRAVIK.Infrastructure.Enum;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// Apart from the repository it keeps no state; all working data lives on the Formulationn
    /// passed in, its mixers, and the foods' attribute dictionaries.
    /// </summary>
    public class MixerService : ServiceBase, IMixerService
    {
        /// <summary>
        /// Used only when loading mixers and when persisting in Save.
        /// </summary>
        private readonly IMixerRepository _mixerRepository;

        public MixerService(IMixerRepository mixerRepository)
        {
            _mixerRepository = mixerRepository;
        }

        /// <summary>
        /// Capacity must be positive. The new mixer takes order Count + 1, so with mixers 1 and 2
        /// present it becomes 3. This relies on the keys staying contiguous, which DeleteMixer
        /// keeps by allowing only the last mixer to be removed.
        /// </summary>
        public void AddMixer(Formulationn formulationn, double? capacity)
        {
            if (capacity == null || capacity <= 0)
                throw new ValidationException(Resources.Languages.StringsWords.CountMaiorZero);

            // The dictionary is created on the first add, so the limit of three is checked only
            // once it exists; a fourth mixer is rejected.
            if (formulationn.Mixer == null)
                formulationn.Mixer = new Dictionary<int, Mixer>();
            else if (formulationn.Mixer.Count == 3)
                throw new ValidationException(Resources.Languages.StringsWords.ValidCountMixers);

            var mixer = new Mixer();
            mixer.MixerAttribute = new Dictionary<MixerAttributeTypeEnum, MixerAttribute>();
            mixer.Formulationn = formulationn;
            mixer.Food = new List<Food>();
            // ValidSave later requires this Capacity attribute to be non-null and non-zero.
            mixer.MixerAttribute[MixerAttributeTypeEnum.Capacity] = new MixerAttribute(capacity.Value);
            mixer.Order = formulationn.Mixer.Count + 1;
            // The new mixer computes its own values before it is inserted. The full recalculation
            // then runs with both flags set, so the mixer before it gets a QuantityInNextMixer
            // taken from the new one.
            mixer.UpdateValues(false);
            formulationn.Mixer.Add(mixer.Order, mixer);
            UpdateAllMixer(formulationn, true, true);
        }

        /// <summary>
        /// Besides being non-null, the food must currently be in a mixer, because its Mixer
        /// reference is dereferenced straight away.
        /// </summary>
        public void RemoveFood(Formulationn formulationn, Food food)
        {
            if(food == null)
                throw new ValidationException(Resources.Languages.StringsWords.EmptyFood);

            food.Mixer.RemoveFood(food);
            // All mixers are recalculated after the food leaves its mixer's list but before the
            // food's Mixer reference is cleared.
            UpdateAllMixer(formulationn, true, true);
            food.Mixer = null;

            // For a blend, each component loses its mixer-derived attributes and its mixer
            // reference. The blend's own attributes are left as they are.
            if (food is Blend blend)
            {
                foreach (var foodBlend in blend.Food)
                {
                    var foodB = foodBlend.Value;
                    RemoveMixerAttribute(foodB);
                    foodB.Mixer = null;
                }
            }
        }

        /// <summary>
        /// The target order must exist, otherwise a MustCreateMixer error is raised. The food must
        /// also hold the attribute type the mixer reports through GetFoodAttributeTypeEnum, with a
        /// quantity other than zero, otherwise a MaiorZero error names that type.
        /// </summary>
        public void AddFood(Formulationn formulationn, int order, Food food)
        {
            Mixer mixer = null;

            if (formulationn.Mixer != null && formulationn.Mixer.TryGetValue(order, out mixer))
            {
                if (mixer.Food == null)
                    mixer.Food = new List<Food>();

                FoodAttribute foodAttribute = null;

                if (food.FoodAttribute.TryGetValue(mixer.GetFoodAttributeTypeEnum(), out foodAttribute)
                    && foodAttribute.Quantity != 0)
                {
                    // If the food is already in a mixer, it is first taken off that mixer's list,
                    // so a food appears in at most one list. A blend's components also drop the
                    // BlendMixerPercent from their earlier assignment.
                    if(food.Mixer != null)
                    {
                        food.Mixer.Food.Remove(food);

                        if (food is Blend blend)
                        {
                            foreach (var foodBlend in blend.Food)
                            {
                                foodBlend.Value.FoodAttribute.Remove(FoodAttributeTypeEnum.BlendMixerPercent);
                            }
                        }                        
                    }

                    mixer.Food.Add(food);
                    food.Mixer = mixer;
                    UpdateAllMixer(formulationn, true, true);

                    // Blend components are pointed at the new mixer only after the recalculation
                    // has run.
                    if(food is Blend blend1)
                    {
                        foreach (var foodBlend in blend1.Food)
                        {
                            foodBlend.Value.Mixer = mixer;
                        }
                    }

                }

                else
                    throw new ValidationException(string.Format(Resources.Languages.StringsWords.MaiorZero, mixer.GetFoodAttributeTypeEnum().GetDisplayName()));               
            }
            else
                throw new ValidationException(string.Format(Resources.Languages.StringsWords.MustCreateMixer, order));
        }

        /// <summary>
        /// Does nothing when the formulation or its dictionary is null. The loops walk fixed orders
        /// 1 to 3 and skip missing ones. The passes are: recalculate every mixer, refresh
        /// transfers, recalculate again, update "before" values from the last mixer back to the
        /// first, then compute accumulated percentages from first to last.
        /// </summary>
        public void UpdateAllMixer(Formulationn formulationn, bool changeFood = false, bool changeMixerTransfer = false)
        {
            if (formulationn != null && formulationn.Mixer != null)
            {
                for (int i = 1; i < 4; i++)
                {
                    if (formulationn.Mixer.ContainsKey(i))
                    {
                        formulationn.Mixer[i].UpdateValues(changeFood);
                    }
                }

                CalcMixerTransfer(formulationn, changeMixerTransfer);

                // A second pass is needed because the first ran before CalcMixerTransfer could
                // replace the QuantityInNextMixer values.
                for (int i = 1; i < 4; i++)
                {
                    if (formulationn.Mixer.ContainsKey(i))
                    {
                        formulationn.Mixer[i].UpdateValues(changeFood);
                    }
                }

                // Runs in reverse, so each mixer is updated after the mixer that follows it.
                for (int i = 3; i > 0; i--)
                {
                    if (formulationn.Mixer.ContainsKey(i))
                    {
                        formulationn.Mixer[i].UpdateBeforeValues();
                    }
                }

                for (int i = 1; i < 4; i++)
                {
                    if (formulationn.Mixer.ContainsKey(i))
                    {
                        formulationn.Mixer[i].CalcPercentInFormulationnMNAccumulated();
                    }
                }
            }

        }

        /// <summary>
        /// Handles pairs 1→2 and 2→3. With changeMixerTransfer set, the earlier mixer's
        /// QuantityInNextMixer becomes what the later mixer returns from QuantityOfBeforeMixer.
        /// Otherwise an empty attribute is added only if none exists, so a stored value is kept.
        /// The last mixer never gets this attribute. The Mixer dictionary must be non-null.
        /// </summary>
        public void CalcMixerTransfer(Formulationn formulationn, bool changeMixerTransfer = false)
        {
            if (formulationn.Mixer.ContainsKey(1) && formulationn.Mixer.ContainsKey(2))
            {
                if (changeMixerTransfer)
                    formulationn.Mixer[1].UpdateMixerAttribute(MixerAttributeTypeEnum.QuantityInNextMixer, new MixerAttribute(formulationn.Mixer[2].QuantityOfBeforeMixer(formulationn.Mixer[1])));
                else if (!formulationn.Mixer[1].MixerAttribute.ContainsKey(MixerAttributeTypeEnum.QuantityInNextMixer))
                    formulationn.Mixer[1].UpdateMixerAttribute(MixerAttributeTypeEnum.QuantityInNextMixer, new MixerAttribute());
            }

            if (formulationn.Mixer.ContainsKey(2) && formulationn.Mixer.ContainsKey(3))
            {
                if (changeMixerTransfer)
                    formulationn.Mixer[2].UpdateMixerAttribute(MixerAttributeTypeEnum.QuantityInNextMixer, new MixerAttribute(formulationn.Mixer[3].QuantityOfBeforeMixer(formulationn.Mixer[2])));
                else if (!formulationn.Mixer[2].MixerAttribute.ContainsKey(MixerAttributeTypeEnum.QuantityInNextMixer))
                    formulationn.Mixer[2].UpdateMixerAttribute(MixerAttributeTypeEnum.QuantityInNextMixer, new MixerAttribute());
            }
        }

        /// <summary>
        /// Replaces the formulation's mixers with the repository result. Each food whose Mixer has
        /// an order above zero has that reference swapped for the dictionary entry with the same
        /// order, so foods and mixers share one instance. That order must exist in the dictionary,
        /// or the indexer throws.
        /// </summary>
        public void GetByFormulationnId(Formulationn formulationn)
        {
            try
            {
                formulationn.Mixer = _mixerRepository.GetByFormulationnId(formulationn);

                if (formulationn.Mixer != null && formulationn.Mixer.Count > 0)
                {
                    foreach (var food in formulationn.Food)
                    {
                        if (food.Mixer != null)
                        {
                            if (food.Mixer.Order > 0)
                            {
                                var mixer = formulationn.Mixer[food.Mixer.Order];
                                if (mixer.Food == null)
                                    mixer.Food = new List<Food>();
                                mixer.Food.Add(food);
                                food.Mixer = mixer;
                            }
                        }
                    }
                    // Default flags keep the loaded QuantityInNextMixer values and only fill in
                    // missing ones as empty.
                    UpdateAllMixer(formulationn);                   
                }

            }
            catch (RepositoryException exception)
            {
                // Repository failures are rethrown as ServiceException, with the original kept as
                // the inner exception.
                throw new ServiceException(exception.Message, exception);
            }
        }

        /// <summary>
        /// Returns null for a null list. Otherwise it builds entries keyed by food Id, each with
        /// Index set to its insertion position, and each blend is followed by its components sorted
        /// by key. Example: A (Id 5), then blend B (Id 7) with components x and y, gives Index A=0,
        /// B=1, x=2, y=3. A repeated Id throws from Dictionary.Add.
        /// </summary>
        public IDictionary<int, MixerFoodDTO> AddFoodBlend(ICollection<MixerFoodDTO> foodList, Formulationn formulationn)
        {
            if (foodList != null)
            {
                IDictionary<int, MixerFoodDTO> fooDictionary = new Dictionary<int, MixerFoodDTO>();
                foreach (var food in foodList)
                {
                    food.Index = fooDictionary.Count;
                    fooDictionary.Add(food.Food.Id, food);
                    if (food.Food is Blend)
                    {
                        Blend blend = food.Food as Blend;
                        food.FoodBlend = blend.Food;
                        food.IsReadOnly = false;

                        // The blend's MixerAdjust is taken as 0 when the attribute is missing or
                        // has no value.
                        double mixerAdjust = 0;
                        if (blend.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixerAdjust))
                        {
                            if (blend.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity.HasValue)
                            {
                                mixerAdjust = blend.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity.Value;
                            }
                        }

                        foreach (KeyValuePair<string, Food> foodBlend in (food.Food as Blend).Food.OrderBy(k => k.Key))
                        {
                            var foodB = foodBlend.Value;
                            // When the blend's adjust is positive, each component must hold a
                            // MixerAdjust value. Its share is its adjust divided by the blend's
                            // adjust, e.g. 30 / 120 = 0.25.
                            if(mixerAdjust > 0)
                            {
                                var mixerB = foodB.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity.Value;
                                foodB.UpdateFoodAttribute(FoodAttributeTypeEnum.BlendMixerPercent, new FoodAttribute(mixerB / mixerAdjust));                               
                            }

                            // Any existing tabs are stripped before a single leading tab is added,
                            // so repeated calls do not stack indentation: "\t\tCorn" becomes
                            // "\tCorn".
                            foodB.ViewerName = string.Format("\t{0}", foodB.ViewerName.Replace("\t", ""));
                            foodB.Mixer = blend.Mixer;

                            var foodDTO = MixerFoodDTOParser.ParseBlend(blend, foodB, formulationn);
                            foodDTO.Index = fooDictionary.Count;
                            fooDictionary.Add(foodB.Id, foodDTO);
                        }
                    }
                }
                return fooDictionary;
            }
            return null;
        }

        /// <summary>
        /// The blend must be assigned to a mixer. Component shares are recalculated first, then
        /// their adjusted values.
        /// </summary>
        public void CalcBlend(Blend blend)
        {
            blend.Mixer.UpdateFoodBlend(blend);
            blend.Mixer.UpdateFoodBlendAdjust(blend);
        }

        /// <summary>
        /// Only the highest order can be deleted (Order must equal Count). With mixers 1, 2 and 3,
        /// deleting 2 is rejected, which keeps the keys contiguous for AddMixer.
        /// </summary>
        public void DeleteMixer(Mixer mixer)
        {
            Formulationn formulationn = mixer.Formulationn;
            if (formulationn.Mixer.Count != mixer.Order)
                throw new ValidationException(Resources.Languages.StringsWords.DeleteLastMixer);

            // Foods and blend components lose their mixer reference and mixer-derived attributes.
            // They are not removed from the deleted mixer's Food list.
            if(mixer.Food != null)
            {
                foreach (var food in mixer.Food)
                {
                    food.Mixer = null;
                    RemoveMixerAttribute(food);
                    
                    if (food is Blend blend)
                    {
                        foreach (var foodBlend in blend.Food)
                        {
                            var foodB = foodBlend.Value;
                            foodB.Mixer = null;
                            RemoveMixerAttribute(foodB);
                        }
                    }
                }
            }

            formulationn.Mixer.Remove(mixer.Order);
            // The previous mixer is now the last one, so its transfer attributes to a next mixer
            // are removed.
            if (formulationn.Mixer.ContainsKey(mixer.Order - 1))
            {
                formulationn.Mixer[mixer.Order - 1].MixerAttribute.Remove(MixerAttributeTypeEnum.PercentInNextMixer);
                formulationn.Mixer[mixer.Order - 1].MixerAttribute.Remove(MixerAttributeTypeEnum.QuantityInNextMixer);
            }

            // The formulation was captured before this reference is cleared, so the recalculation
            // below still has it.
            mixer.Formulationn = null;
            UpdateAllMixer(formulationn, true, true);
        }

        /// <summary>
        /// Removes five mixer-derived attributes. Keys that are absent are skipped by
        /// Dictionary.Remove.
        /// </summary>
        private void RemoveMixerAttribute(Food food)
        {
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.BlendMixerPercent);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerPercent);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerMN);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerAdjust);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.FormulationnAdjustMN);
        }

        /// <summary>
        /// MixerIsOnReport records adjustFood. Food quantities are rewritten only when adjustFood
        /// is true and at least one food differs; the formulation is persisted in every case that
        /// passes validation.
        /// </summary>
        public void Save(Formulationn formulationn, bool adjustFood)
        {
            ValidSave(formulationn, adjustFood);
            formulationn.MixerIsOnReport = adjustFood;

            var changeFood = false;

            foreach (var food in formulationn.Food)
            {
                var foodAttribute = food.FoodAttribute;
                FoodAttribute quantityFood = null;
                FoodAttribute quantityMixerAdjust = null;

                // Formulation kinds other than the three handled keep Default as the compared
                // attribute type.
                FoodAttributeTypeEnum type = FoodAttributeTypeEnum.Default;

                switch (formulationn.GetFormulationnTypeEnum())
                {
                    case FormulationnEnum.Diet:
                        type = FoodAttributeTypeEnum.NaturalMatterFormulationn;
                        break;
                    case FormulationnEnum.Ration:
                        type = FoodAttributeTypeEnum.RationPercent;
                        break;
                    case FormulationnEnum.Supplement:
                        type = FoodAttributeTypeEnum.SupplementPercent;
                        break;
                }
                    
                if (foodAttribute.TryGetValue(type, out quantityFood)
                    && quantityFood != null 
                    &&foodAttribute.TryGetValue(FoodAttributeTypeEnum.FormulationnAdjustMN, out quantityMixerAdjust)
                    && quantityMixerAdjust != null)
                {
                    if (quantityFood.Quantity != null && quantityMixerAdjust.Quantity != null)
                    {
                        // Values are compared at four decimals: 12.34561 and 12.34564 both round
                        // to 12.3456 and count as unchanged, while 12.3456 against 12.3457 marks a
                        // change. One differing food is enough.
                        if (Math.Round(quantityFood.Quantity.Value, 4) != Math.Round(quantityMixerAdjust.Quantity.Value, 4))
                            changeFood = true;
                    }
                }
            }

            if (adjustFood && changeFood)
            {
                // Maps a running position to a pair: the index among selected foods, and either
                // null for the food itself or the component index within a blend. Example:
                // selected A, then blend B with two components, gives 0:(0,null), 1:(1,null),
                // 2:(1,0), 3:(1,1). The keys stay contiguous, so the final loop can read them by
                // index.
                var idFoodLastAttribute = new Dictionary<int, Tuple<int, int?>>();
                int indexFoodAttribute = 0;
                int indexFood = 0;
                double result = 0;

                for (int i = 0; i < formulationn.Food.Count; i++)
                {
                    var food = formulationn.Food.ElementAt(i);

                    if (food.IsSelected)
                    {
                        idFoodLastAttribute.Add(indexFoodAttribute, new Tuple<int, int?>(indexFood, null));
                        indexFoodAttribute++;
                        if(food is Blend blend)
                        {
                            int? lastId = 0;
                            var listBlend = blend.Food.Values;
                            foreach (var foodBlend in listBlend)
                            {
                                idFoodLastAttribute.Add(indexFoodAttribute, new Tuple<int, int?>(indexFood, lastId));
                                lastId = (lastId == null) ? (int?) null: lastId + 1;
                                indexFoodAttribute++;

                                // The mixer share of a component becomes BlendNaturalMatterPercent
                                // for a Diet and BlendPercent otherwise, and the temporary key is
                                // removed.
                                if (foodBlend.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.BlendMixerPercent))
                                {
                                    if(formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
                                        foodBlend.UpdateFoodAttribute(FoodAttributeTypeEnum.BlendNaturalMatterPercent, foodBlend.FoodAttribute[FoodAttributeTypeEnum.BlendMixerPercent]);
                                    else
                                        foodBlend.UpdateFoodAttribute(FoodAttributeTypeEnum.BlendPercent, foodBlend.FoodAttribute[FoodAttributeTypeEnum.BlendMixerPercent]);

                                    foodBlend.FoodAttribute.Remove(FoodAttributeTypeEnum.BlendMixerPercent);
                                }
                            }
                        }

                        indexFood++;

                        // A selected food with no mixer gets a formulation quantity of 0. For
                        // non-Diet formulations, the FormulationnAdjustMN attribute object itself
                        // is passed as the new quantity.
                        if (food.Mixer == null)
                        {
                            food.UpdateFoodAttribute(formulationn.GetFoodAttributeTypeEnumOfFormulationn(), new FoodAttribute(0));
                        }
                        else
                        {
                            FoodAttribute foodAttribute = null;
                            if (food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.FormulationnAdjustMN, out foodAttribute))
                            {
                                if (foodAttribute.Quantity.HasValue)
                                {
                                    if (formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
                                    {
                                        // For a Diet, adjusted dry matter is summed across foods.
                                        // Example: adjust 40, DryMatter 50 and last-mixer
                                        // MixerAdjust 100 add 40*50*100/10000 = 20. The food needs
                                        // a DryMatter value, and the last mixer needs a
                                        // MixerAdjust value.
                                        var adjut = foodAttribute.Quantity.Value;
                                        var dryMatter = food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity.Value;

                                        var mixerAdjut = this.FindAttributeInLastMixer(MixerAttributeTypeEnum.MixerAdjust, formulationn).Value;
                                        result += adjut * dryMatter * mixerAdjut / 10000;
                                    }
                                    else
                                    {                                        
                                        food.UpdateFoodAttribute(formulationn.GetFoodAttributeTypeEnumOfFormulationn(), foodAttribute);
                                    }
                                }
                            }                                
                        }
                    }
                }

                // For a Diet, each selected food in a mixer gets its share of that total. For
                // blends, each component's BlendPercent is its DryMatterFormulationn divided by
                // the blend's, or 0 when the blend's value is not positive.
                if(formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
                {
                    foreach (var food in formulationn.Food)
                    {
                        if(food.IsSelected && food.Mixer != null)
                        {
                            this.UpdateDryMatterFormulationn(food, result, formulationn);

                            if(food is Blend blend)
                            {
                                double sum = blend.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value;
                                foreach (var foodBlend in blend.Food)
                                {
                                    var foodB = foodBlend.Value;
                                    this.UpdateDryMatterFormulationn(foodB, result, formulationn);

                                    double percent = 0;
                                    if (sum > 0)
                                    {
                                        percent = foodB.FoodAttribute[FoodAttributeTypeEnum.DryMatterFormulationn].Quantity.Value / sum;
                                    }
                                    foodB.UpdateFoodAttribute(FoodAttributeTypeEnum.BlendPercent, percent);
                                }
                            }
                        }
                    }
                }                

                // Runs through the positions in order, then refreshes blend attributes and marks
                // the formulation as no longer optimized.
                for (int i = 0; i < idFoodLastAttribute.Count; i++)
                {
                    formulationn.UpdateFoodAttributes(idFoodLastAttribute[i].Item1, idFoodLastAttribute[i].Item2);
                }

                formulationn.UpdateBlendAttributes(false);

                formulationn.FormulationnStatusType = FormulationnStatusTypeEnum.Not_Optmized;
            }
            _mixerRepository.Create(formulationn);
        }

        /// <summary>
        /// Computes adjust * DryMatter * MixerAdjust / sum / 100. With the single food above and
        /// sum 20: 40*50*100/20/100 = 100. A non-positive sum or result stores 0. A food without an
        /// adjusted value keeps its current attribute.
        /// </summary>
        private void UpdateDryMatterFormulationn(Food food, double sum, Formulationn formulationn)
        {
            FoodAttribute quantityMixerAdjust;
            
            if (food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.FormulationnAdjustMN, out quantityMixerAdjust)
                    && quantityMixerAdjust.Quantity.HasValue)
            {
                var adjut = food.FoodAttribute[FoodAttributeTypeEnum.FormulationnAdjustMN].Quantity.Value;
                var dryMatter = food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity.Value;
                var mixerAdjut = this.FindAttributeInLastMixer(MixerAttributeTypeEnum.MixerAdjust, formulationn).Value;

                var mixerAdjutV = adjut * dryMatter * mixerAdjut;
                mixerAdjutV = mixerAdjutV / sum / 100;

                if (sum <= 0 || mixerAdjutV <= 0)
                    food.UpdateFoodAttribute(formulationn.GetFoodAttributeTypeEnumOfFormulationn(), new FoodAttribute(0));
                else
                    food.UpdateFoodAttribute(formulationn.GetFoodAttributeTypeEnumOfFormulationn(),
                            new FoodAttribute(mixerAdjutV));
            }
        }

        /// <summary>
        /// Takes the existing mixer with the highest order and returns its attribute quantity, or
        /// null if that mixer lacks the attribute. Earlier mixers are not consulted, and there is
        /// no result when no mixers exist.
        /// </summary>
        private double? FindAttributeInLastMixer(MixerAttributeTypeEnum mixerAttributeType, Formulationn formulationn)
        {
            for (int i = 3; i > 0; i--)
            {
                Mixer mixer = null;
                if (formulationn.Mixer.TryGetValue(i, out mixer))
                {
                    if (mixer.MixerAttribute.ContainsKey(mixerAttributeType))
                        return mixer.MixerAttribute[mixerAttributeType].Quantity;

                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Requires at least one mixer. Each mixer must have a non-null, non-zero Capacity and at
        /// least one food, and the error names the order of the first mixer that fails.
        /// </summary>
        private void ValidSave(Formulationn formulationn, bool adjustFood)
        {
            if (formulationn == null || formulationn.Mixer == null || formulationn.Mixer.Count == 0)
                throw new ValidationException(Resources.Languages.StringsWords.EmptyMixer);

            foreach (var mixer in formulationn.Mixer.Values)
            {
                if (!mixer.MixerAttribute.ContainsKey(MixerAttributeTypeEnum.Capacity)
                    || mixer.MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity == null
                    || mixer.MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity == 0)
                    throw new ValidationException(string.Format(Resources.Languages.StringsWords.MustCapacityMixer, mixer.Order));

                if (mixer.Food == null || mixer.Food.Count == 0)
                    throw new ValidationException(string.Format(Resources.Languages.StringsWords.MixerHaventFood, mixer.Order));

            }
        }

    }
}
