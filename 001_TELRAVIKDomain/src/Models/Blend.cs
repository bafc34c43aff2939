/*
 * Merges several member foods into one composite food inside a formulation. ToFood validates the
 * members, then computes each member's fractional share of the blend. From those shares it builds
 * the blend's attributes and nutrients as share-weighted sums, and it marks every member selected.
 * Delete removes the share attributes from the members again. After a formulation calculation,
 * UpdateBlendFoodAttribute pushes the blend's totals back down to each member using the stored
 * shares. All methods work on the shared Food dictionary and Formulationn, so both must be set
 * before ToFood runs.
 */
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Infrastructure.Enum;
using System;
using System.Collections.Generic;
using Resources.Languages;

namespace TELRAVIK.Domain.Models
{
    public class Blend : Food
    {
        /// <summary>
        /// Member foods keyed by string. Each member's FoodAttribute is indexed directly by the
        /// formulation's attribute type, so that key must be present.
        /// </summary>
        public IDictionary<string, Food> Food { get; set; }

        /// <summary>
        /// The order matters here. The shares written by SetFoodPercentInBlend are read later by
        /// SetFoodAttribute and SetNutrientInBlend.
        /// </summary>
        public void ToFood()
        {
            //validacoes
            this.IsValid();

            //atualizacoes dos dados
            this.SetFoodPercentInBlend();

            //define
            this.FoodCategory = new FoodCategory();
            this.FoodCategory.FoodCategoryTypeEnum = FoodCategoryTypeEnum.Blend;
            this.FoodCategory.FoodCategoryDefaultTypeEnum = FoodCategoryTypeEnum.Blend;
            // Replaces the blend's whole FoodAttribute dictionary, so it must run after the shares
            // exist and before anything reads blend attributes.
            this.SetFoodAttribute();
            this.SetFoodSelected(true);
            this.IsSelected = true;
            // Rebuilds Nutrient from scratch, so calling ToFood again does not add the amounts
            // twice.
            this.SetNutrientInBlend();
        }

        /// <summary>
        /// Throws a ValidationException when there are no members, when no formulation is set, or
        /// when any member's formulation quantity is null or not above zero. This guarantees a
        /// positive total for the share division.
        /// </summary>
        private void IsValid()
        {
            if (this.Food == null || this.Food.Count == 0 || this.Formulationn == null)
            {
                throw new ValidationException(StringsWords.NeedFillBlendInformations);
            }

            var faTypeEnum = this.Formulationn.GetFoodAttributeTypeEnumOfFormulationn();
            foreach (var food in this.Food.Values)
            {
                if ((food.FoodAttribute[faTypeEnum].Quantity == null || food.FoodAttribute[faTypeEnum].Quantity <= 0))
                {
                    throw new ValidationException(String.Format(StringsWords.MaiorZeroBlend, faTypeEnum.GetDisplayName()));
                }
            }
        }

        /// <summary>
        /// Starts from a new dictionary, so each Add below puts in a key that is not there yet. The
        /// first entry holds the sum of the members' positive formulation quantities.
        /// </summary>
        private void SetFoodAttribute()
        {
            var formulationnTotal = this.CalcFormulatePercentTotal();
            this.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttribute>();

            var fa = new FoodAttribute(formulationnTotal);
            this.FoodAttribute.Add(this.Formulationn.GetFoodAttributeTypeEnumOfFormulationn(), fa);

            if (this.Formulationn is DietFormulationn)
            {
                // Diets also keep a natural-matter total and dry-matter limits, with the min and
                // max entries left empty.
                fa = new FoodAttribute(this.CalcFormulatePercentTotal(FoodAttributeTypeEnum.NaturalMatterFormulationn));
                this.FoodAttribute.Add(FoodAttributeTypeEnum.NaturalMatterFormulationn, fa);
                this.FoodAttribute.Add(FoodAttributeTypeEnum.DryMatterMin, new FoodAttribute());
                this.FoodAttribute.Add(FoodAttributeTypeEnum.DryMatterMinDefault, new FoodAttribute());
                // Dry matter value is averaged over the members, weighted by BlendPercent.
                this.AddFoodAttribute(FoodAttributeTypeEnum.DryMatterValue);
                this.FoodAttribute.Add(FoodAttributeTypeEnum.DryMatterMax, new FoodAttribute());
                this.FoodAttribute.Add(FoodAttributeTypeEnum.DryMatterMaxDefault, new FoodAttribute());
            }
            else
            {
                // Rations and supplements get empty natural-matter limits and weighted mix
                // kilograms instead.
                this.FoodAttribute.Add(FoodAttributeTypeEnum.NaturalMatterMin, new FoodAttribute());
                this.FoodAttribute.Add(FoodAttributeTypeEnum.NaturalMatterMinDefault, new FoodAttribute());
                this.FoodAttribute.Add(FoodAttributeTypeEnum.NaturalMatterMax, new FoodAttribute());
                this.FoodAttribute.Add(FoodAttributeTypeEnum.NaturalMatterMaxDefault, new FoodAttribute());

                this.AddFoodAttribute(FoodAttributeTypeEnum.MixKg);
                this.AddFoodAttribute(FoodAttributeTypeEnum.MixKgDryMatter);
            }


            if (this.Formulationn is DietFormulationn)
            {
                // For diets these two are weighted by each member's natural-matter share instead
                // of BlendPercent.
                this.AddFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue, FoodAttributeTypeEnum.BlendNaturalMatterPercent);
                this.AddFoodAttribute(FoodAttributeTypeEnum.DryMatter, FoodAttributeTypeEnum.BlendNaturalMatterPercent);
            }
            else
            {
                this.AddFoodAttribute(FoodAttributeTypeEnum.NaturalMatterValue);
                this.AddFoodAttribute(FoodAttributeTypeEnum.DryMatter);
            }
        }

        /// <summary>
        /// Marks the members selected and strips the share attributes that ToFood added. Remove on
        /// a key that is not there does not throw.
        /// </summary>
        public void Delete()
        {
            foreach (var food in this.Food.Values)
            {
                food.IsSelected = true;
                food.FoodAttribute.Remove(FoodAttributeTypeEnum.BlendPercent);
                if (this.Formulationn is DietFormulationn)
                {
                    food.FoodAttribute.Remove(FoodAttributeTypeEnum.BlendNaturalMatterPercent);
                }
            }
        }

        /// <summary>
        /// Pega a quantidade de cada alimento dentro do blend, com base na porcentagem do produto na formulacao
        /// </summary>
        private void SetFoodPercentInFormulationn()
        {
            // Scales each member's quantity by the blend total taken as a percent. For example, a
            // member at 40 in a blend at 50 becomes 20. A total of 0 or less sets every member to
            // 0.
            var faTypeEnum = this.Formulationn.GetFoodAttributeTypeEnumOfFormulationn();
            var percentFormulationnTotal = this.FoodAttribute[faTypeEnum].Quantity.Value;

            if (percentFormulationnTotal > 0)
            {
                foreach (var food in this.Food.Values)
                {
                    var foodQuantity = food.FoodAttribute[faTypeEnum].Quantity;
                    food.FoodAttribute[faTypeEnum].Quantity = foodQuantity * (percentFormulationnTotal / 100);
                }
            }
            else
            {
                foreach (var food in this.Food.Values)
                {
                    food.FoodAttribute[faTypeEnum].Quantity = 0;
                }
            }
        }

        /// <summary>
        /// Pega a porcentagem do produto dentro do blend com base na quantidade de cada produto
        /// </summary>
        private void SetFoodPercentInBlend()
        {
            var faTypeEnum = this.Formulationn.GetFoodAttributeTypeEnumOfFormulationn();
            // Shares are fractions, not percents. Quantities 30 and 10 give a total of 40 and
            // shares 0.75 and 0.25. Only positive quantities count toward this total.
            var percentFormulationnTotal = this.CalcFormulatePercentTotal();

            double natPercentFormulationnTotal = 0;
            if (this.Formulationn is DietFormulationn)
            {
                natPercentFormulationnTotal = this.CalcFormulatePercentTotal(FoodAttributeTypeEnum.NaturalMatterFormulationn);
            }

            if (percentFormulationnTotal > 0)
            {
                foreach (var food in this.Food.Values)
                {
                    // The cast to double throws InvalidOperationException if the quantity is null.
                    // IsValid has already ruled that out.
                    var percenFormulationn = (double)food.FoodAttribute[faTypeEnum].Quantity / percentFormulationnTotal;
                    food.FoodAttribute[FoodAttributeTypeEnum.BlendPercent] = new FoodAttribute(percenFormulationn);

                    if (this.Formulationn is DietFormulationn)
                    {
                        // The natural-matter total counts every non-null value, including zeros,
                        // unlike the formulation total.
                        var percentNaturalMatter = (double)food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterFormulationn].Quantity / natPercentFormulationnTotal;
                        food.FoodAttribute[FoodAttributeTypeEnum.BlendNaturalMatterPercent] = new FoodAttribute(percentNaturalMatter);
                    }
                }
            }
        }

        private void SetFoodSelected(bool isSelected)
        {
            foreach (var food in this.Food.Values)
            {
                food.IsSelected = isSelected;
            }
        }

        /// <summary>
        /// Sums attribute × BlendPercent over the members that have both keys and a non-null
        /// quantity. With dry matter 90 and 30 and shares 0.75 and 0.25, the result is 67.5 + 7.5 =
        /// 75. If no member contributes, or the sum is negative, an empty attribute is stored
        /// instead.
        /// </summary>
        private void AddFoodAttribute(FoodAttributeTypeEnum foodAttributeTypeEnum)
        {
            Nullable<double> quantity = null;
            FoodAttribute faQuantity, faPercent;

            foreach (var food in this.Food.Values)
            {
                faQuantity = null;
                faPercent = null;
                if (food.FoodAttribute.TryGetValue(foodAttributeTypeEnum, out faQuantity) && food.FoodAttribute.TryGetValue(FoodAttributeTypeEnum.BlendPercent, out faPercent))
                {
                    if (faQuantity.Quantity != null)
                    {
                        if (!quantity.HasValue)
                        {
                            quantity = 0;
                        }
                        var value = (double)faQuantity.Quantity * (double)faPercent.Quantity;
                        quantity += value;
                    }
                }
            }
            FoodAttribute newFA = null;
            // quantity stays null until at least one member contributes, so this check separates
            // the "no data" case from a real zero.
            if (quantity.GetValueOrDefault() >= 0 && quantity != null)
            {
                newFA = new FoodAttribute(quantity.Value);
            }
            else
            {
                newFA = new FoodAttribute();
            }
            this.FoodAttribute.Add(foodAttributeTypeEnum, newFA);
        }

        /// <summary>
        /// Same weighted sum as the overload above, but the weight is read from the given attribute
        /// instead of BlendPercent.
        /// </summary>
        private void AddFoodAttribute(FoodAttributeTypeEnum foodAttributeTypeEnum, FoodAttributeTypeEnum faTypeEnumInFormulationn)
        {
            Nullable<double> quantity = null;
            FoodAttribute faQuantity, faPercent;
            foreach (var food in this.Food.Values)
            {
                faQuantity = null;
                faPercent = null;
                if (food.FoodAttribute.TryGetValue(foodAttributeTypeEnum, out faQuantity) && food.FoodAttribute.TryGetValue(faTypeEnumInFormulationn, out faPercent))
                {
                    if (faQuantity.Quantity != null)
                    {
                        if (!quantity.HasValue)
                        {
                            quantity = 0;
                        }
                        var value = (double)faQuantity.Quantity * (double)faPercent.Quantity;
                        quantity += value;
                    }
                }
            }
            FoodAttribute newFA = null;
            if (quantity.GetValueOrDefault() >= 0 && quantity != null)
            {
                newFA = new FoodAttribute(quantity.Value);
            }
            else
            {
                newFA = new FoodAttribute();
            }
            this.FoodAttribute.Add(foodAttributeTypeEnum, newFA);
        }

        private void SetNutrientInBlend()
        {
            this.Nutrient = new Dictionary<string, FoodNutrient>();

            // Default is used when the formulation is none of the three known types.
            var formulationnEnum = FormulationnEnum.Default;
            if (this.Formulationn is DietFormulationn)
            {
                formulationnEnum = FormulationnEnum.Diet;
            }
            else if (this.Formulationn is RationFormulationn)
            {
                formulationnEnum = FormulationnEnum.Ration;
            }
            else if (this.Formulationn is SupplementFormulationn)
            {
                formulationnEnum = FormulationnEnum.Supplement;
            }

            //calcula as quantidade de cada nutrientes do blend
            //pega os nutrientes dos alimentos que estao dentro do blend
            foreach (var food in this.Food.Values)
            {
                //pega a porcentagem do alimento dentro do blend para calcular os nutrientes
                var foodPercentInBlend = food.FoodAttribute[FoodAttributeTypeEnum.BlendPercent].Quantity.Value;

                foreach (var nutKeyVal in food.Nutrient)
                {
                    //dados
                    var foodNut = nutKeyVal.Value;
                    var nutCode = nutKeyVal.Key;
                    var nutQuantity = foodNut.Quantity * foodPercentInBlend;

                    // Converts using the member's own category and DryMatter attribute, so every
                    // member needs a DryMatter entry.
                    nutQuantity = foodNut.Nutrient.ConvertDryMatter(formulationnEnum, food.FoodCategory.FoodCategoryTypeEnum, food.FoodAttribute[FoodAttributeTypeEnum.DryMatter], nutQuantity);

                    //verifica se o nutriente ja esta no blend
                    if (!this.Nutrient.ContainsKey(nutCode))
                    {
                        // The first member carrying a nutrient code creates the blend's entry,
                        // owned by the blend but pointing to the same Nutrient object. Later
                        // members add to that entry.
                        var newFN = new FoodNutrient();
                        newFN.Food = this;
                        newFN.Nutrient = foodNut.Nutrient;
                        newFN.Quantity = nutQuantity;
                        this.Nutrient.Add(nutCode, newFN);
                    }
                    else
                    {
                        //caso esteja aumenta a quantidades
                        this.Nutrient[nutCode].Quantity += nutQuantity;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for a missing formulation or empty members, and otherwise sums only the
        /// positive formulation quantities.
        /// </summary>
        private double CalcFormulatePercentTotal()
        {
            if (this.Food == null || this.Food.Count == 0 || this.Formulationn == null)
            {
                return 0;
            }

            double percentTotal = 0;
            var faTypeEnum = this.Formulationn.GetFoodAttributeTypeEnumOfFormulationn();
            foreach (var food in this.Food.Values)
            {
                if ((food.FoodAttribute[faTypeEnum].Quantity != null && food.FoodAttribute[faTypeEnum].Quantity > 0))
                {
                    percentTotal += food.FoodAttribute[faTypeEnum].Quantity.Value;
                }
            }

            return percentTotal;
        }

        /// <summary>
        /// Unlike the overload above, this sums every non-null value, including zero and negative
        /// ones. The given key must exist on each member.
        /// </summary>
        private double CalcFormulatePercentTotal(FoodAttributeTypeEnum foodAttributeTypeEnum)
        {
            if (this.Food == null || this.Food.Count == 0 || this.Formulationn == null)
            {
                return 0;
            }

            double percentTotal = 0;
            foreach (var food in this.Food.Values)
            {
                if (food.FoodAttribute[foodAttributeTypeEnum].Quantity != null)
                {
                    percentTotal += food.FoodAttribute[foodAttributeTypeEnum].Quantity.Value;
                }
            }

            return percentTotal;
        }


        #region Methods From Formulationn Page Calculation
        /// <summary>
        /// Atualizacoes do FoodAttribute do Blend, usado apos o termino do calcula das quantidades
        /// </summary>
        public void UpdateBlendFoodAttribute(bool isOptimezed = false)
        {
            // Reads the blend's total after a calculation has filled it in. The Value access
            // throws if it is still null.
            var blendPercentFormulationn = this.FoodAttribute[this.Formulationn.GetFoodAttributeTypeEnumOfFormulationn()].Quantity.Value;
            double blendPercentNat = 0;

            if (this.Formulationn is DietFormulationn)
            {
                blendPercentNat = this.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterFormulationn].Quantity.Value;
            }

            //atualiza os alimentos
            foreach (var food in this.Food.Values)
            {
                //atualiza porcentagem do alimento
                var foodPercentInBlend = food.FoodAttribute[FoodAttributeTypeEnum.BlendPercent].Quantity.Value;

                // isOptimezed eh true quando chama do optimization, nesse caso os valores ja foram atualizados no linear opt
                if (!isOptimezed)
                {
                    // Splits the blend total by share. With a blend total of 20 and a share of
                    // 0.75, the member gets 15.
                    food.FoodAttribute[this.Formulationn.GetFoodAttributeTypeEnumOfFormulationn()].Quantity = blendPercentFormulationn * foodPercentInBlend;
                    food.FoodAttribute[this.Formulationn.GetFoodAttributeTypeEnumOfFormulationn()].UpdateValue();
                }

                if (this.Formulationn is DietFormulationn)
                {
                    var foodPercentNat = food.FoodAttribute[FoodAttributeTypeEnum.BlendNaturalMatterPercent].Quantity.Value;
                    // Diet members receive the blend's natural-matter total split by their
                    // natural-matter share.
                    food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterFormulationn].Quantity = blendPercentNat * foodPercentNat;
                    food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterFormulationn].UpdateValue();
                }
                else
                {
                    // For rations and supplements, the blend's mix kilograms are split the same
                    // way as its formulation quantity.
                    food.FoodAttribute[FoodAttributeTypeEnum.MixKg].Quantity = this.FoodAttribute[FoodAttributeTypeEnum.MixKg].Quantity * foodPercentInBlend;
                    // If the blend's MixKg quantity is null, the lifted multiplication above
                    // leaves each member's MixKg null as well.
                    food.FoodAttribute[FoodAttributeTypeEnum.MixKg].UpdateValue();
                }
            }
        }
        #endregion

    }
}
