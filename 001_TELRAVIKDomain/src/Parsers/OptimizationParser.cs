/*
 * Builds the optimization problem for a feed formulation from a food list and a set of nutrient
 * restrictions: decision variables, per-food bounds, nutrient constraints, blend proportions and a
 * cost objective. ToOptimizationDTO is the entry point, and its object initializer runs
 * ToOptimizationFoodDTO first. That call writes the keys "f0", "f1", … into each FoodDTO.Variable,
 * and every later builder reads those keys back, so it must stay first. Each builder walks the
 * list the same way: only selected foods count, a blend is replaced by its components, and foods
 * that report belonging to a blend are skipped at top level. Nutrient values are gathered into a
 * map from nutrient id to a variable-to-value map, and restrictions are matched to it by id.
 * Energy ids are rewritten from the user's profile and the formulation.
 */
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using Resources;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELRAVIK.Domain.Parsers
{
    public static class OptimizationParser
    {
        public static OptimizationDTO ToOptimizationDTO(ObservableCollection<FoodDTO> food
            , IDictionary<string, Models.Nutrient> nutrientRestriction, FormulationnEnum formulation, Models.User user)
        {
            return new OptimizationDTO()
            {
                Decision = ToOptimizationFoodDTO(food),
                FoodRestriction = ToOptimizationFoodRestrictionDTO(food, formulation),
                NutrientRestriction = ToOptimizationRestrictionNutrientDTO(nutrientRestriction, food, formulation, user),
                BlendRestriction = ToOptimizationBlendRestrictionDTO(food, formulation),
                Objective = ToOptimizationObjectiveDTO(food, formulation)
            };
        }

        #region Decision
        /// <summary>
        /// Converte <see cref="FoodDTO"/> para <see cref="OptimizationFoodDTO"/> como variavel de decisão da otimização
        /// </summary>
        /// <param name="food">colletion de <see cref="FoodDTO"/></param>
        /// <returns></returns>
        public static IDictionary<string, OptimizationFoodDTO> ToOptimizationFoodDTO(ObservableCollection<FoodDTO> food)
        {
            IDictionary<string, OptimizationFoodDTO> decision = new Dictionary<string, OptimizationFoodDTO>();
            // Shared across blend components and plain foods, so keys follow list order without
            // gaps; e.g. a plain food, then a blend of two components, then another plain food
            // give f0, f1, f2, f3.
            int count = 0;
            foreach (var fDTO in food)
            {
                if(fDTO != null && fDTO.Food != null && fDTO.Food.IsSelected)
                {
                    // A blend gets one variable per component and none for itself; a blend whose
                    // FoodBlend is null falls to the else branch and is treated like a plain food.
                    if(fDTO.FoodIsBlend && fDTO.FoodBlend != null)
                    {
                        foreach(var f in fDTO.FoodBlend)
                        {
                            AddDecision(count, f, decision);
                            count++;
                        }
                    }
                    else if(!fDTO.FoodBelongToBlend())
                    {
                        // Foods for which FoodBelongToBlend is true are skipped at this level, so
                        // only their parent blend's loop gives them a key.
                        AddDecision(count, fDTO, decision);
                        count++;
                    }
                }
            }
            return decision;
        }

        /// <summary>
        /// Gives one food its key, stores the key back on the FoodDTO, and registers it in
        /// decision; Add throws on a reused key, so callers must increment count after each call.
        /// </summary>
        public static void AddDecision(int count, FoodDTO fDTO, IDictionary<string, OptimizationFoodDTO> decision)
        {
            OptimizationFoodDTO lex = new OptimizationFoodDTO();
            string key = string.Format("f{0}", count);
            // A DryMatter quantity of zero or less stops the whole build with a
            // ValidationException; a missing attribute or a null Quantity passes, since a lifted
            // comparison with null is false.
            if (fDTO.Food.FoodAttribute != null && fDTO.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatter))
            {
                double? dm = fDTO.Food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity;
                double value = 0;
                if (dm <= value)
                {
                    throw new Exceptions.ValidationException("Porcentagem da matéria (%MS) de um ou mais alimentos menor ou igual a zero!");
                }
            }
            // Mutates the caller's FoodDTO: BindFoodValue, BindFoodAtributte,
            // BindMinMaxFoodRestriction and AddFoodObjective all read this key later.
            fDTO.Variable = key;
            lex.FoodDTO = fDTO;
            decision.Add(key, lex);
        }
        #endregion

        #region Restriction Food
        /// <summary>
        /// Resitrição da quantidade minima e maxima dos alimentos selecionados
        /// </summary>
        /// <param name="food"></param>
        /// <param name="formulation"></param>
        /// <returns></returns>
        public static ICollection<OptimizationRestrictionDTO> ToOptimizationFoodRestrictionDTO(ObservableCollection<FoodDTO> food, FormulationnEnum formulation)
        {
            ICollection<OptimizationRestrictionDTO> restriction = new List<OptimizationRestrictionDTO>();
            foreach (var fDTO in food)
            {
                if (fDTO != null && fDTO.Food != null && fDTO.Food.IsSelected)
                {
                    if(fDTO.FoodIsBlend && fDTO.FoodBlend != null)
                    {
                        foreach (var f in fDTO.FoodBlend)
                        {
                            AddFoodRestriction(f, formulation, restriction);
                        }
                    }
                    else if(!fDTO.FoodBelongToBlend())
                    {
                        AddFoodRestriction(fDTO, formulation, restriction);
                    }
                }
            }
            return restriction;
        }

        public static void AddFoodRestriction(FoodDTO fDTO, FormulationnEnum formulation, ICollection<OptimizationRestrictionDTO> optimization)
        {
            OptimizationRestrictionDTO optimizationRestriction = new OptimizationRestrictionDTO();
            BindMinMaxFoodRestriction(optimizationRestriction, fDTO, formulation);
            // Foods with neither bound give no constraint; a bound attribute whose Quantity is
            // null also counts as absent, because the division keeps it null.
            if (optimizationRestriction.Min != null || optimizationRestriction.Max != null)
            {
                optimization.Add(optimizationRestriction);
            }
        }

        /// <summary>
        /// Fills Variable, Min and Max from the food's own attributes as fractions, e.g. a
        /// DryMatterMin of 15 becomes 0.15. Diet reads the dry-matter bounds and every other
        /// formulation the natural-matter ones. Also used for whole blends, where variable and
        /// bounds come from the blend's own FoodDTO.
        /// </summary>
        public static void BindMinMaxFoodRestriction(OptimizationRestrictionDTO optimizationRestriction, FoodDTO fDTO, FormulationnEnum formulation)
        {
            Models.Food food = fDTO.Food;
            optimizationRestriction.Variable = fDTO.Variable;

            if (formulation == FormulationnEnum.Diet) //DM
            {
                if (food.FoodAttribute != null)
                {
                    if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMin))
                    {
                        optimizationRestriction.Min = (double?)food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMin].Quantity / 100;
                    }
                    if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatterMax))
                    {

                        optimizationRestriction.Max = (double?)food.FoodAttribute[FoodAttributeTypeEnum.DryMatterMax].Quantity / 100;
                    }
                }
            }
            else if (food.FoodAttribute != null) //NM
            {
                if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.NaturalMatterMin))
                {
                    optimizationRestriction.Min = (double?)food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMin].Quantity / 100;
                }
                if (food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.NaturalMatterMax))
                {

                    optimizationRestriction.Max = (double?)food.FoodAttribute[FoodAttributeTypeEnum.NaturalMatterMax].Quantity / 100;
                }
            }
        }
        #endregion

        #region Restrição do nutriente
        public static ICollection<OptimizationRestrictionNutrientDTO> ToOptimizationRestrictionNutrientDTO(IDictionary<string, Models.Nutrient> nutrientRestriction, ObservableCollection<FoodDTO> food, FormulationnEnum formulation, Models.User user)
        {
            ICollection<OptimizationRestrictionNutrientDTO> optimization = new List<OptimizationRestrictionNutrientDTO>();
            // Valores para cada alimento
            IDictionary<int, IDictionary<string, double>> foodValue = new Dictionary<int, IDictionary<string, double>>();
            // Atributos dos alimentos
            IDictionary<FoodAttributeTypeEnum, IDictionary<string, double>> foodAttribute = new Dictionary<FoodAttributeTypeEnum, IDictionary<string, double>>();
            // Seeded before the loop so BindFoodAtributte can index the DryMatter entry directly,
            // and the dry-matter non-linear case finds a dictionary even when no food qualifies.
            foodAttribute.Add(FoodAttributeTypeEnum.DryMatter, new Dictionary<string, double>());
            foreach (var fDTO in food)
            {
                if (fDTO != null && fDTO.Food != null && fDTO.Food.IsSelected)
                {
                    if (fDTO.FoodIsBlend && fDTO.FoodBlend != null)
                    {
                        foreach (var f in fDTO.FoodBlend)
                        {
                            // Values come only from foods that already have a variable, so
                            // ToOptimizationFoodDTO must have run first; each food adds one entry
                            // per nutrient id, keyed by its variable.
                            BindFoodValue(f, foodValue, formulation, user);
                            BindFoodAtributte(f, foodValue, foodAttribute);
                        }
                    }
                    else if(!fDTO.FoodBelongToBlend())
                    {
                        BindFoodValue(fDTO, foodValue, formulation, user);
                        BindFoodAtributte(fDTO, foodValue, foodAttribute);
                    }
                }
            }

            // Restrictions are built after every food is gathered, so each constraint receives the
            // complete per-variable value map for its nutrient.
            AddNutrientRestriction(nutrientRestriction, user, foodValue, foodAttribute, optimization);

            return optimization;
        }

        /// <summary>
        /// Turns each active nutrient restriction into a constraint DTO. Linear ones take
        /// coefficients from foodValue by nutrient id and are named n plus that id; non-linear ones
        /// get theirs from BindFoodRestrictionNonLinear. Restrictions with a null Restriction or
        /// Restriction.Nutrient are skipped entirely.
        /// </summary>
        public static void AddNutrientRestriction(IDictionary<string, Models.Nutrient> nutrientRestriction, Models.User user, IDictionary<int, IDictionary<string, double>> foodValue, IDictionary<FoodAttributeTypeEnum, IDictionary<string, double>> foodAttribute, ICollection<OptimizationRestrictionNutrientDTO> optimization)
        {
            foreach (var np in nutrientRestriction)
            {
                var n = np.Value;
                if (n != null && n.IsRestriction)
                {
                    if (n.NutrientTypeEnum == NutrientTypeEnum.Energy)
                    {
                        // Overwrites the Id on the shared nutrient model with the profile-based id
                        // (46 or 45, other profiles 0), the key BindNutrientEnergyFoodValue files
                        // diet energy values under.
                        n.Id = GetNutrientEnergyId(user);
                    }
                    OptimizationRestrictionNutrientDTO orn = null;
                    if (n.Restriction != null && n.Restriction.Nutrient != null)
                    {
                        if (n.Restriction.RestrictionNonLinearityPoint != RestrictionNonLinearityPointEnum.Linear)
                        {
                            orn = new OptimizationRestrictionNutrientNonLinearDTO();
                            BindFoodRestrictionNonLinear(n.Restriction, (OptimizationRestrictionNutrientNonLinearDTO)orn, foodValue, foodAttribute);
                        }
                        else
                        {
                            orn = new OptimizationRestrictionNutrientDTO();
                            // A linear restriction on a nutrient that no food supplied keeps null
                            // FoodValues and Variable but is still added below.
                            if (foodValue.ContainsKey(n.Id))
                            {
                                orn.FoodValues = foodValue[n.Id];
                                orn.Variable = string.Format("n{0}", n.Id);
                            }
                        }
                        orn.RestrictionNonLinearityPoint = n.Restriction.RestrictionNonLinearityPoint;
                        if (orn.RestrictionNonLinearityPoint == RestrictionNonLinearityPointEnum.Linear)
                        {
                            // Linear bounds become fractions scaled by the nutrient's factor: Min
                            // 18 with MultiplicationFactor 1 gives 0.18, and with factor 10 gives
                            // 0.018.
                            orn.Min = (n.Min / 100) / n.MultiplicationFactor;
                            orn.Max = (n.Max / 100) / n.MultiplicationFactor;
                        }
                        else
                        {
                            // Non-linear bounds stay in the units entered; the switch below
                            // converts them.
                            orn.Min = n.Min;
                            orn.Max = n.Max;
                        }
                        switch (orn.RestrictionNonLinearityPoint)
                        {
                            case RestrictionNonLinearityPointEnum.DryMatter:
                                // This entry always exists because it was seeded in
                                // ToOptimizationRestrictionNutrientDTO.
                                ConvertNonLinearityDryMatter(orn, foodAttribute[FoodAttributeTypeEnum.DryMatter]);
                                break;
                            case RestrictionNonLinearityPointEnum.CaPerP:
                                ConvertNonLinearityCaPerP(orn);
                                break;
                            case RestrictionNonLinearityPointEnum.Linear:
                            default:
                                break;
                        }
                        optimization.Add(orn);
                    }
                }
            }
        }
        #endregion

        #region Valores nutrientes
        /// <summary>
        /// Retorna o valor do nutriente
        /// </summary>
        /// <param name="fDTO"></param>
        /// <param name="foodValue"></param>
        /// <param name="formulation"></param>
        /// <param name="user"></param>
        public static void BindFoodValue(FoodDTO fDTO, IDictionary<int, IDictionary<string, double>> foodValue, FormulationnEnum formulation, Models.User user)
        {
            // Only foods with a variable key contribute; each FoodNutrient goes to the energy path
            // or the plain path by its nutrient type, and entries with a null Nutrient are
            // ignored.
            if (fDTO != null && fDTO.Food != null && fDTO.Food.IsSelected && !string.IsNullOrWhiteSpace(fDTO.Variable))
            {
                foreach (var fn in fDTO.Food.Nutrient)
                {
                    Models.FoodNutrient fnValue = fn.Value;
                    if (fnValue.Nutrient != null)
                    {
                        if (fnValue.Nutrient.NutrientTypeEnum != NutrientTypeEnum.Energy)
                        {
                            BindNutrientFoodValue(foodValue, fnValue, fDTO, formulation);
                        }
                        else //Energia
                        {
                            BindNutrientEnergyFoodValue(foodValue, fnValue, fDTO, formulation, user);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retorna o valor do atributo do alimento
        /// </summary>
        /// <param name="fDTO"></param>
        /// <param name="foodValue"></param>
        /// <param name="foodAttribute"></param>
        public static void BindFoodAtributte(FoodDTO fDTO, IDictionary<int, IDictionary<string, double>> foodValue, IDictionary<FoodAttributeTypeEnum, IDictionary<string, double>> foodAttribute)
        {
            // Records each variable's dry-matter percentage once, the ContainsKey guard stopping a
            // second Add for the same variable, and stores 100 minus it under key 52 in foodValue;
            // e.g. dry matter 88 stores 88 and 12.
            if (fDTO.Food.FoodAttribute != null && fDTO.Variable != null && fDTO.Food.IsSelected && fDTO.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatter) && !foodAttribute[FoodAttributeTypeEnum.DryMatter].ContainsKey(fDTO.Variable))
            {
                double dm = (double)fDTO.Food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity.Value;
                foodAttribute[FoodAttributeTypeEnum.DryMatter].Add(fDTO.Variable, dm);
                if (!foodValue.ContainsKey(52))
                {
                    foodValue.Add(52, new Dictionary<string, double>());
                }
                foodValue[52].Add(fDTO.Variable, 100 - dm);
            }
        }

        /// <summary>
        /// Retorna o valor do nutriente
        /// </summary>
        /// <param name="foodValue"></param>
        /// <param name="fn"></param>
        /// <param name="fDTO"></param>
        /// <param name="formulation"></param>
        public static void BindNutrientFoodValue(IDictionary<int, IDictionary<string, double>> foodValue, Models.FoodNutrient fn, FoodDTO fDTO, FormulationnEnum formulation)
        {
            if (fDTO != null && fDTO.Food != null)
            {
                // The nutrient's entry is created even when this food lacks a category or dry
                // matter, so a restriction can still find the id with a partial value map.
                if (!foodValue.ContainsKey(fn.Nutrient.Id))
                {
                    foodValue.Add(fn.Nutrient.Id, new Dictionary<string, double>());
                }
                if (fDTO.Food.FoodCategory != null && fDTO.Food.FoodAttribute != null && fDTO.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatter))
                {
                    // The stored value depends on formulation, food category and dry matter; Add
                    // throws if this variable already has a value for the nutrient.
                    double dm = fn.Nutrient.ConvertDryMatter(formulation, fDTO.Food.FoodCategory.FoodCategoryTypeEnum, fDTO.Food.FoodAttribute[FoodAttributeTypeEnum.DryMatter], fn.Quantity);
                    foodValue[fn.Nutrient.Id].Add(fDTO.Variable, dm);
                }
            }
        }

        /// <summary>
        /// Id do nutriente de energia
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static int GetNutrientEnergyId(Models.User user)
        {
            // Coordinators and Nutritionists get 46 (NmedAve), TradeRepresentatives 45 (Nmed), and
            // any other profile 0.
            int id = 0;
            switch (user.Profile)
            {
                case ProfileEnum.Coordinator:
                    id = 46; //NmedAve
                    break;
                case ProfileEnum.Nutritionist:
                    id = 46; //NmedAve
                    break;
                case ProfileEnum.TradeRepresentative:
                    id = 45; //Nmed
                    break;
            }
            return id;
        }

        /// <summary>
        /// Calcula o valor de energia do alimento
        /// </summary>
        /// <param name="foodValue"></param>
        /// <param name="fn"></param>
        /// <param name="fDTO"></param>
        /// <param name="formulation"></param>
        /// <param name="user"></param>
        public static void BindNutrientEnergyFoodValue(IDictionary<int, IDictionary<string, double>> foodValue, Models.FoodNutrient fn, FoodDTO fDTO, FormulationnEnum formulation, Models.User user)
        {
            // Rewrites the shared nutrient's Id so energy values land under a formulation-specific
            // key: the profile id for Diet, 44 (Ndt) otherwise.
            if (formulation == FormulationnEnum.Diet)
            {
                fn.Nutrient.Id = GetNutrientEnergyId(user);
            }
            else
            {
                fn.Nutrient.Id = 44; //Ndt
            }
            Models.Food food = null;
            if (fDTO != null)
            {
                food = (Models.Food)fDTO.Food;
            }
            if (!foodValue.ContainsKey(fn.Nutrient.Id))
            {
                foodValue.Add(fn.Nutrient.Id, new Dictionary<string, double>());
            }

            if (food.FoodCategory != null && food.FoodAttribute != null && food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatter))
            {
                double dm = fn.Nutrient.ConvertDryMatter(formulation, food.FoodCategory.FoodCategoryTypeEnum, food.FoodAttribute[FoodAttributeTypeEnum.DryMatter], fn.Quantity);
                double? valueEnergy = 0;
                // NmedAve values pass through Food.CalculateEnergy, and a null result is stored as
                // 0; Nmed (45) keeps the converted value unchanged.
                if (fn.Nutrient.Id == 46) //NmedAve
                {
                    valueEnergy = food.CalculateEnergy(dm);
                    if (valueEnergy != null)
                    {
                        dm = (double)food.CalculateEnergy(dm);
                    }
                    else
                    {
                        dm = 0;
                    }
                }
                if (fn.Nutrient.Id == 44) //Ndt
                {
                    // The cast requires CalculateNDT to return a value; a null result throws
                    // InvalidOperationException.
                    dm = (double)food.CalculateNDT(dm);
                }
                foodValue[fn.Nutrient.Id].Add(fDTO.Variable, dm);
            }
        }

        /// <summary>
        /// For non-diet formulations, stores 100 minus dry matter for this variable under the
        /// nutrient's current id; that id's foodValue entry must already exist, because the indexer
        /// throws otherwise.
        /// </summary>
        public static void BindFoodValueHumidity(IDictionary<int, IDictionary<string, double>> foodValue, Models.FoodNutrient fn, FoodDTO fDTO, FormulationnEnum formulation, Models.User user)
        {
            if (formulation != FormulationnEnum.Diet)
            {
                Models.Food food = null;
                if (fDTO != null)
                {
                    food = (Models.Food)fDTO.Food;
                }
                if (food.FoodCategory != null && food.FoodAttribute != null && food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatter))
                {
                    double? dh = (double)100 - food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity;
                    foodValue[fn.Nutrient.Id].Add(fDTO.Variable, (double)dh.Value);
                }
            }
        }
        #endregion

        #region BlendRestricition
        /// <summary>
        /// One constraint per selected blend with components: variable and bounds come from the
        /// blend itself through BindMinMaxFoodRestriction, and each component is tied to the major
        /// component by a ratio of blend percentages.
        /// </summary>
        public static ICollection<OptimizationBlendRestrictionDTO> ToOptimizationBlendRestrictionDTO(ObservableCollection<FoodDTO> food, FormulationnEnum formulation)
        {
            ICollection<OptimizationBlendRestrictionDTO> optimizationBlendRestrictionDTO = new List<OptimizationBlendRestrictionDTO>();
            foreach (var fDTO in food)
            {
                if (fDTO != null && fDTO.Food != null && fDTO.Food.IsSelected && fDTO.FoodIsBlend && fDTO.FoodBlend != null)
                {
                    OptimizationBlendRestrictionDTO optimizationRestriction = new OptimizationBlendRestrictionDTO();
                    optimizationRestriction.Food = new Dictionary<string, OptimizationFoodDTO>();
                    BindMinMaxFoodRestriction(optimizationRestriction, fDTO, formulation);
                    foreach (var fbDTO in fDTO.FoodBlend)
                    {
                        if (fbDTO != null && fbDTO.BlendParent != null && fbDTO.BlendParent.MajorFoodBlend != null && fbDTO.BlendParent.MajorFoodBlend.FoodAttribute != null && fbDTO.FoodAttribute != null)
                        {
                            OptimizationFoodDTO foodProportional = new OptimizationFoodDTO();
                            if (fbDTO.IsMajorFoodBlend)
                            {
                                // Major points to the same object that is added to Food below,
                                // provided its ratio is positive.
                                optimizationRestriction.Major = foodProportional;
                            }
                            // The major component and this component must both carry a
                            // BlendPercent attribute, because the indexer throws on a missing key.
                            double? percent = fbDTO.BlendParent.MajorFoodBlend.FoodAttribute[FoodAttributeTypeEnum.BlendPercent].FoodAttribute.Quantity;
                            double? percentFoodBlend = fbDTO.FoodAttribute[FoodAttributeTypeEnum.BlendPercent].FoodAttribute.Quantity;
                            if (percent.Value != 0)
                            {
                                // Ratio of this component's share to the major's, e.g. major 60
                                // and component 30 give 0.5, and the major itself gives 1; a zero
                                // major share or a non-positive ratio leaves the component out.
                                double proportional = percentFoodBlend.Value / percent.Value;
                                if (proportional > 0)
                                {
                                    foodProportional.ProportionalMajorBlend = proportional;
                                    foodProportional.Variable = fbDTO.Variable;
                                    optimizationRestriction.Food.Add(foodProportional.Variable, foodProportional);
                                }
                            }
                        }
                    }
                    // Added even when no component qualified, leaving Food empty.
                    optimizationBlendRestrictionDTO.Add(optimizationRestriction);
                }
            }
            return optimizationBlendRestrictionDTO;
        }
        #endregion

        #region Objective
        /// <summary>
        /// Chooses the cost attribute by formulation: DryMatterValue for Diet, NaturalMatterValue
        /// for Ration and Supplement, Default otherwise; the position of the default label does not
        /// affect matching.
        /// </summary>
        public static OptimizationObjectiveDTO ToOptimizationObjectiveDTO(ObservableCollection<FoodDTO> food, FormulationnEnum formulationn)
        {
            FoodAttributeTypeEnum foodAttributeType = FoodAttributeTypeEnum.Default;
            switch (formulationn)
            {
                case FormulationnEnum.Diet:
                    foodAttributeType = FoodAttributeTypeEnum.DryMatterValue;
                    break;
                case FormulationnEnum.Ration:
                    foodAttributeType = FoodAttributeTypeEnum.NaturalMatterValue;
                    break;
                default:
                    foodAttributeType = FoodAttributeTypeEnum.Default;
                    break;
                case FormulationnEnum.Supplement:
                    foodAttributeType = FoodAttributeTypeEnum.NaturalMatterValue;
                    break;
            }
            OptimizationObjectiveDTO optimizationObjective = new OptimizationObjectiveDTO();
            optimizationObjective.Food = new List<OptimizationFoodDTO>();
            foreach (var fDTO in food)
            {
                if (fDTO != null && fDTO.Food != null && fDTO.Food.IsSelected)
                {
                    if(fDTO.FoodIsBlend && fDTO.FoodBlend != null)
                    {
                        foreach (var f in fDTO.FoodBlend)
                        {
                            AddFoodObjective(f, foodAttributeType, optimizationObjective);
                        }
                    }
                    else if(!fDTO.FoodBelongToBlend())
                    {
                        AddFoodObjective(fDTO, foodAttributeType, optimizationObjective);
                    }
                }
            }
            return optimizationObjective;
        }

        public static void AddFoodObjective(FoodDTO fDTO, FoodAttributeTypeEnum foodAttributeType, OptimizationObjectiveDTO optimizationObjective)
        {
            OptimizationFoodDTO of = new OptimizationFoodDTO();
            of.Variable = fDTO.Variable;
            if (fDTO.Food != null && fDTO.Food.FoodAttribute != null && fDTO.Food.FoodAttribute.ContainsKey(foodAttributeType) && fDTO.Food.IsSelected)
            {
                // Foods without the chosen cost attribute get no objective term; Quantity.Value
                // throws if the attribute exists with no quantity.
                of.Cost = (double)fDTO.Food.FoodAttribute[foodAttributeType].Quantity.Value;
                optimizationObjective.Food.Add(of);
            }
        }
        #endregion

        #region NonLinear
        /// <summary>
        /// Points a non-linear constraint at its coefficients. The dry-matter point gets the
        /// per-variable dry-matter percentages. Any other point gets one child DTO per nutrient
        /// listed in the restriction, each holding that nutrient's per-variable values when some
        /// food supplied them.
        /// </summary>
        public static void BindFoodRestrictionNonLinear(Models.Restriction r, OptimizationRestrictionNutrientNonLinearDTO orn, IDictionary<int, IDictionary<string, double>> foodValue, IDictionary<FoodAttributeTypeEnum, IDictionary<string, double>> foodAttribute)
        {
            if (r.RestrictionNonLinearityPoint == RestrictionNonLinearityPointEnum.DryMatter)
            {
                if (foodAttribute != null && foodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatter))
                {
                    orn.FoodValues = foodAttribute[FoodAttributeTypeEnum.DryMatter];
                }
            }
            else
            {
                if (r.Nutrient != null)
                {
                    orn.Nutrient = new Dictionary<int, OptimizationRestrictionNutrientDTO>();
                    foreach (var n in r.Nutrient)
                    {
                        var nutrient = n.Value;
                        if (nutrient != null)
                        {
                            // Add throws if two listed nutrients share an Id.
                            orn.Nutrient.Add(nutrient.Id, new OptimizationRestrictionNutrientDTO());
                            if (foodValue.ContainsKey(nutrient.Id))
                            {
                                orn.Nutrient[nutrient.Id].FoodValues = foodValue[nutrient.Id];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites bounds on a percentage as bounds on 100 divided by it, swapping them because
        /// the reciprocal reverses order: min 40 and max 60 give Min 100/60 ≈ 1.67 and Max 100/40 =
        /// 2.5. A missing max counts as 100 (Min 1) and a missing min as 0. Zeros become 0.001 to
        /// avoid dividing by zero, so min 0 gives Max 100000.
        /// </summary>
        public static void ConvertNonLinearityDryMatter(OptimizationRestrictionNutrientDTO orn, IDictionary<string, double> dryMatter)
        {
            if (dryMatter != null)
            {
                orn.FoodValues = dryMatter;
            }
            double? min = orn.Min;
            double? max = orn.Max;
            if (max == null)
                max = 100;
            if (min == null)
                min = 0;
            if (max == 0)
            {
                max = 0.001;
            }
            orn.Min = (1 / max) * 100;
            double valueMin = (double)min.Value;
            if (valueMin == 0)
            {
                valueMin = 0.001;
            }
            orn.Max = ((1 / valueMin) * 100);
        }

        public static void ConvertNonLinearityCaPerP(OptimizationRestrictionNutrientDTO orn)
        {
            // Only exact zero bounds change, to 0.001, so the CaPerP bounds become strictly
            // positive; null bounds stay null.
            if (orn.Min != null && orn.Min == 0)
            {
                orn.Min = 0.001;
            }
            if (orn.Max != null && orn.Max == 0)
            {
                orn.Max = 0.001;
            }
        }
        #endregion
    }
}
