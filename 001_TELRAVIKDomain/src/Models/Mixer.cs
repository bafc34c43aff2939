/*
 * Works out how the foods of one mixer in a chain of mixers map onto its capacity and onto the
 * whole formulation. Mixers live in the formulation's Mixer dictionary keyed by Order, and each
 * reaches its neighbours through that key. UpdateValues reads every earlier mixer's
 * PercentInFormulationnFormulated and the previous mixer's QuantityInNextMixer. UpdateBeforeValues
 * reads later mixers' PercentInNextMixer and writes the previous mixer's. Results go into the
 * foods' attribute dictionaries and this mixer's MixerAttribute, blends pass them to their
 * components, and Order 3 is treated as the last mixer.
 */
using TELRAVIK.Domain.Enums;
using System;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Models
{
    public class Mixer : EntryModel
    {
        public int Id { get; set; }

        public Formulationn Formulationn { get; set; }

        public int Order { get; set; }

        public ICollection<Food> Food { get; set; }

        public IDictionary<MixerAttributeTypeEnum, MixerAttribute> MixerAttribute { get; set; }

        /// <summary>
        /// Earlier mixers must run first, because their PercentInFormulationnFormulated is read
        /// through the indexer. With changeFood, each food's MixerAdjust is reset to the freshly
        /// computed quantity; otherwise an existing adjustment is kept and only summed.
        /// </summary>
        public void UpdateValues(bool changeFood = false)
        {
            double percentInFormulationnFormulated = SumPercentage();
            // Keeps this mixer's own total, because the other variable becomes the accumulated
            // total below.
            double percentInMixerFormulated = percentInFormulationnFormulated;

            if (MixerAttribute == null)
            {
                MixerAttribute = new Dictionary<MixerAttributeTypeEnum, MixerAttribute>();
            }

            UpdateMixerAttribute(MixerAttributeTypeEnum.PercentInFormulationnFormulated, new MixerAttribute(percentInFormulationnFormulated));

            FoodAttributeTypeEnum foodAttributeTypeEnum = this.GetFoodAttributeTypeEnum();
            double adjustMN = 0;
            // Adds the totals of earlier mixers, from Order − 1 down to 1: with 30 in mixer 1, 50
            // in mixer 2 and 20 here, Order 3 accumulates 100.
            for (int i = Order - 1; i > 0; i--)
            {
                percentInFormulationnFormulated += this.Formulationn.Mixer[i].MixerAttribute[MixerAttributeTypeEnum.PercentInFormulationnFormulated].Quantity.Value;
            }
            UpdateMixerAttribute(MixerAttributeTypeEnum.PercentInFormulationnAccumulated, new MixerAttribute(percentInFormulationnFormulated));

            if (Food != null && Food.Count > 0)
            {
                foreach (var food in Food)
                {
                    // Share within this mixer: a food at 10 in a mixer totalling 20 gets 50. A 0/0
                    // from an empty total yields NaN, which becomes 0.
                    var mixerPercent = food.FoodAttribute[foodAttributeTypeEnum].Quantity.Value / percentInMixerFormulated * 100;
                    mixerPercent = RemoveNaN(mixerPercent);
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixerPercent, new FoodAttribute(mixerPercent));

                    // Uses the accumulated total, not this mixer's own: 10 of an accumulated 100
                    // with a Capacity of 1000 gives 100. Capacity must already be set.
                    var mixerMN = food.FoodAttribute[foodAttributeTypeEnum].Quantity.Value / percentInFormulationnFormulated * MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity.Value;
                    mixerMN = RemoveNaN(mixerMN);
                    food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixerMN, new FoodAttribute(mixerMN));

                    if (changeFood)
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixerAdjust, new FoodAttribute(mixerMN));
                    }

                    // Only the food's own MixerAdjust is summed; blend components receive theirs
                    // below but are not added again.
                    FoodAttribute foodAttribute = null;
                    if (food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.MixerAdjust, out foodAttribute))
                    {
                        if (foodAttribute.Quantity.HasValue)
                        {
                            adjustMN += foodAttribute.Quantity.Value;
                        }
                    }

                    if (food is Blend)
                    {
                        UpdateFoodBlend(food as Blend);
                    }
                }
            }

            // Material carried over from the previous mixer adds to this mixer's adjusted total
            // when it has a value.
            if (Order > 1 && this.Formulationn.Mixer[Order-1] != null && this.Formulationn.Mixer[Order-1].MixerAttribute.ContainsKey(MixerAttributeTypeEnum.QuantityInNextMixer))
            {
                if (this.Formulationn.Mixer[Order-1].MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity.HasValue)
                {
                    adjustMN += this.Formulationn.Mixer[Order-1].MixerAttribute[MixerAttributeTypeEnum.QuantityInNextMixer].Quantity.Value;
                }
            }
            

            UpdateMixerAttribute(MixerAttributeTypeEnum.MixerAdjust, new MixerAttribute(adjustMN));
        }

        /// <summary>
        /// Turns the adjusted quantities into percent of the whole diet. It needs MixerAdjust from
        /// UpdateValues, and it writes the previous mixer's PercentInNextMixer.
        /// </summary>
        public void UpdateBeforeValues()
        {
            double? percentInFormulationnMNAdjusted = null, adjustFormulationn = null;
            double percentOfSumAdjust = 0;

            if(this.MixerAttribute.ContainsKey(MixerAttributeTypeEnum.MixerAdjust))
            {
                adjustFormulationn = this.MixerAttribute[MixerAttributeTypeEnum.MixerAdjust].Quantity;
            }

            if (Food != null && Food.Count > 0)
            {
                foreach (var food in Food)
                {
                    FoodAttribute mixerAdjust = null;
                    if (food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.MixerAdjust, out mixerAdjust))
                    {
                        if (mixerAdjust.Quantity != null)
                        {
                            if (percentInFormulationnMNAdjusted == null)
                            {
                                percentInFormulationnMNAdjusted = 0;
                            }

                            // Share of this mixer's adjusted total, rounded to 14 places; for
                            // example, 30 of 150 gives 20.
                            double percentInFormulationnMN = ((mixerAdjust.Quantity.Value * 100) / adjustFormulationn.Value);
                            percentInFormulationnMN = System.Math.Round(percentInFormulationnMN, 14, MidpointRounding.AwayFromZero);
                            percentInFormulationnMN = RemoveNaN(percentInFormulationnMN);

                            percentInFormulationnMNAdjusted += percentInFormulationnMN;

                            // In the last mixer the share already refers to the whole formulation.
                            if (Order == 3)
                            {
                                food.UpdateFoodAttribute(FoodAttributeTypeEnum.FormulationnAdjustMN, new FoodAttribute(percentInFormulationnMN));
                            }
                            else
                            {
                                // For earlier mixers, part is multiplied by each
                                // PercentInNextMixer / 100 from this mixer through mixer 3. With
                                // 40 in mixer 1 and 50 in mixer 2, mixer 1 gets 0.2, so a share of
                                // 30 becomes 6. Those values are written by the following mixers,
                                // so those mixers must run first.
                                double part = 1;
                                for (int i = Order; i < 4; i++)
                                {
                                    Mixer mixer = null;
                                    if (Formulationn.Mixer.TryGetValue(i, out mixer))
                                    {
                                        if(mixer.MixerAttribute != null)
                                        {
                                            MixerAttribute percentInNextMixer = null;
                                            if (mixer.MixerAttribute.TryGetValue(MixerAttributeTypeEnum.PercentInNextMixer, out percentInNextMixer))
                                            {
                                                if (percentInNextMixer.Quantity.HasValue)
                                                {
                                                    part = part * (percentInNextMixer.Quantity.Value / 100);
                                                }
                                            }
                                        }
                                    }
                                }

                                var partFormulationnMN = System.Math.Round(percentInFormulationnMN * part, 14, MidpointRounding.AwayFromZero);
                                percentOfSumAdjust += partFormulationnMN;
                                food.UpdateFoodAttribute(FoodAttributeTypeEnum.FormulationnAdjustMN, new FoodAttribute(partFormulationnMN));
                            }

                        }
                        else
                        {
                            // A food without an adjusted quantity gets an empty
                            // FormulationnAdjustMN instead of keeping an old one.
                            food.UpdateFoodAttribute(FoodAttributeTypeEnum.FormulationnAdjustMN, new FoodAttribute());
                        }
                    }
                    else
                    {
                        food.UpdateFoodAttribute(FoodAttributeTypeEnum.FormulationnAdjustMN, new FoodAttribute());
                    }

                    if(food is Blend)
                    {
                        UpdateFoodBlendAdjust(food as Blend);
                    }
                }
            }

            // The last mixer records its unscaled sum and an accumulated 100; the other mixers
            // record their scaled sum.
            if (Order == 3)
            {
                UpdateMixerAttribute(MixerAttributeTypeEnum.PercentInFormulationnMNAdjusted, new MixerAttribute(percentInFormulationnMNAdjusted));
                UpdateMixerAttribute(MixerAttributeTypeEnum.PercentInFormulationnMNAccumulated, new MixerAttribute(100));
            }
            else
            {
                UpdateMixerAttribute(MixerAttributeTypeEnum.PercentInFormulationnMNAdjusted, new MixerAttribute(percentOfSumAdjust));
            }

            // The previous mixer's PercentInNextMixer becomes 100 minus this mixer's unscaled
            // share sum, and stays null when no food had an adjusted quantity.
            if (Order > 1)
            {
                this.Formulationn.Mixer[Order - 1].UpdateMixerAttribute(MixerAttributeTypeEnum.PercentInNextMixer, new MixerAttribute(100 - percentInFormulationnMNAdjusted));
            }
        }

        /// <summary>
        /// Reads this mixer's adjusted percent through Formulationn.Mixer[Order], so the mixer must
        /// be stored under its own Order after UpdateBeforeValues. Order 2 adds mixer 1's value
        /// only when both are present (20 + 30 = 50). Order 1 copies its own value, and Order 3
        /// gets 100 in UpdateBeforeValues.
        /// </summary>
        public void CalcPercentInFormulationnMNAccumulated()
        {
            var current = this.Formulationn.Mixer[Order].MixerAttribute[MixerAttributeTypeEnum.PercentInFormulationnMNAdjusted];
            if (Order == 2)
            {
                var before = this.Formulationn.Mixer[Order - 1].MixerAttribute[MixerAttributeTypeEnum.PercentInFormulationnMNAdjusted];
                if (before != null && current != null && before.Quantity != null && current.Quantity != null)
                {
                    UpdateMixerAttribute(MixerAttributeTypeEnum.PercentInFormulationnMNAccumulated,
                        new MixerAttribute(before.Quantity + current.Quantity));
                }
            }
            else if (Order == 1)
            {
                UpdateMixerAttribute(MixerAttributeTypeEnum.PercentInFormulationnMNAccumulated,
                    new MixerAttribute(current.Quantity));
            }
        }

        /// <summary>
        /// Capacity left after this mixer's foods: a Capacity of 1000 with MixerMN values of 300
        /// and 200 leaves 500. Returns 0, not the capacity, when there are no foods, and each food
        /// needs a MixerMN value.
        /// </summary>
        public double QuantityOfBeforeMixer(Mixer mixer)
        {
            if (this.Food == null || this.Food.Count == 0)
            {
                return 0;
            }

            double soma = 0;
            foreach (var food in this.Food)
            {
                soma = soma + food.FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity.Value;
            }

            return this.MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity.Value - soma;
        }

        /// <summary>
        /// Sums the proportion attribute over all of this mixer's foods, selected or not. Each food
        /// must have that attribute with a value.
        /// </summary>
        public double SumPercentage()
        {
            if (this.Food == null || this.Food.Count == 0)
            {
                return 0;
            }

            FoodAttributeTypeEnum foodAttributeTypeEnum = this.GetFoodAttributeTypeEnum();

            double soma = 0;
            foreach (var food in Food)
            {
                soma = soma + food.FoodAttribute[foodAttributeTypeEnum].Quantity.Value;
            }

            return soma;
        }

        /// <summary>
        /// Also strips the four mixer-derived attributes so the food carries no stale mixer values.
        /// </summary>
        public void RemoveFood(Food food)
        {
            this.Food.Remove(food);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerMN);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerPercent);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerAdjust);
            food.FoodAttribute.Remove(FoodAttributeTypeEnum.FormulationnAdjustMN);
        }

        public FoodAttributeTypeEnum GetFoodAttributeTypeEnum()
        {
            return GetFoodAttributeTypeEnum(this.Formulationn);
        }

        /// <summary>
        /// Diets measure proportions in natural matter; every other formulation type uses the
        /// attribute its subclass names.
        /// </summary>
        public static FoodAttributeTypeEnum GetFoodAttributeTypeEnum(Formulationn formulationn)
        {
            FoodAttributeTypeEnum foodAttributeTypeEnum = FoodAttributeTypeEnum.Default;
            if (formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
            {
                foodAttributeTypeEnum = FoodAttributeTypeEnum.NaturalMatterFormulationn;
            }
            else
            {
                foodAttributeTypeEnum = formulationn.GetFoodAttributeTypeEnumOfFormulationn();
            }
            return foodAttributeTypeEnum;
        }

        /// <summary>
        /// An existing entry keeps its object and takes the new quantity, so references to it
        /// elsewhere see the change; a new key stores the object passed in. Either way
        /// UpdateQuantity runs and the type is set to match the key. MixerAttribute must not be
        /// null.
        /// </summary>
        public void UpdateMixerAttribute(MixerAttributeTypeEnum mixerAttributeTypeEnum, MixerAttribute mixerAttribute)
        {
            if (this.MixerAttribute.ContainsKey(mixerAttributeTypeEnum))
            {
                this.MixerAttribute[mixerAttributeTypeEnum].Quantity = mixerAttribute.Quantity;
                this.MixerAttribute[mixerAttributeTypeEnum].UpdateQuantity();
            }
            else
            {
                this.MixerAttribute[mixerAttributeTypeEnum] = mixerAttribute;
                this.MixerAttribute[mixerAttributeTypeEnum].UpdateQuantity();
            }

            this.MixerAttribute[mixerAttributeTypeEnum].MixerAttributeType = mixerAttributeTypeEnum;
        }

        /// <summary>
        /// Only NaN is replaced; infinities pass through unchanged.
        /// </summary>
        private double RemoveNaN(double value)
        {
            if (Double.IsNaN(value))
            {
                return 0;
            }

            return value;
        }

        /// <summary>
        /// Needs the blend's MixerPercent, MixerMN and MixerAdjust to hold values. Each component's
        /// percent is BlendPercent, or BlendNaturalMatterPercent in a diet, and is multiplied in
        /// directly: a blend MixerMN of 200 with 0.25 gives 50.
        /// </summary>
        public void UpdateFoodBlend(Blend blend)
        {
            double blendPercent = blend.FoodAttribute[FoodAttributeTypeEnum.MixerPercent].Quantity.Value;
            double blendMixerMN = blend.FoodAttribute[FoodAttributeTypeEnum.MixerMN].Quantity.Value;
            double blendAdjust = blend.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust].Quantity.Value;

            foreach (var blendItem in blend.Food)
            {
                Food food = blendItem.Value;

                double percent = food.FoodAttribute[FoodAttributeTypeEnum.BlendPercent].Quantity.Value;
                if (this.Formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
                {
                    percent = food.FoodAttribute[FoodAttributeTypeEnum.BlendNaturalMatterPercent].Quantity.Value;
                }

                food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixerMN, new FoodAttribute(blendMixerMN * percent));

                // MixerMN is already set by this point, so a BlendMixerPercent override affects
                // only MixerPercent and MixerAdjust.
                if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.BlendMixerPercent))
                {
                    if (food.FoodAttribute[FoodAttributeTypeEnum.BlendMixerPercent].Quantity.HasValue)
                    {
                        percent = food.FoodAttribute[FoodAttributeTypeEnum.BlendMixerPercent].Quantity.Value;
                    }
                }

                food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixerPercent, new FoodAttribute(blendPercent * percent));
                food.UpdateFoodAttribute(FoodAttributeTypeEnum.MixerAdjust, new FoodAttribute(blendAdjust * percent));

            }
        }

        /// <summary>
        /// Uses the same percent choice as UpdateFoodBlend, applied to the blend's
        /// FormulationnAdjustMN, which must hold a value. The diet check reads the blend's own
        /// Formulationn.
        /// </summary>
        public void UpdateFoodBlendAdjust(Blend blend)
        {
            double adjustMN = blend.FoodAttribute[FoodAttributeTypeEnum.FormulationnAdjustMN].Quantity.Value;
            foreach (var blendItem in blend.Food)
            {
                Food food = blendItem.Value;

                double percent = food.FoodAttribute[FoodAttributeTypeEnum.BlendPercent].Quantity.Value;
                if (blend.Formulationn.GetFormulationnTypeEnum() == FormulationnEnum.Diet)
                {
                    percent = food.FoodAttribute[FoodAttributeTypeEnum.BlendNaturalMatterPercent].Quantity.Value;
                }

                if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.BlendMixerPercent))
                {
                    if (food.FoodAttribute[FoodAttributeTypeEnum.BlendMixerPercent].Quantity.HasValue)
                    {
                        percent = food.FoodAttribute[FoodAttributeTypeEnum.BlendMixerPercent].Quantity.Value;
                    }
                }

                food.UpdateFoodAttribute(FoodAttributeTypeEnum.FormulationnAdjustMN, new FoodAttribute(adjustMN * percent));

            }
        }
    }
}
