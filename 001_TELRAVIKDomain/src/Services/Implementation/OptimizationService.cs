/*
 * Turns a feed formulation request into a linear program for Microsoft Solver Foundation, solves
 * it and writes the resulting inclusion percentages back onto the food objects. Optimize is the
 * entry point: it builds the cost objective, one decision variable per food, a sum-to-one total
 * constraint, and nutrient, food and blend constraints, all as string expressions. SimplexOptimize
 * then loads them into the shared SolverContext and solves. When the first solve is not optimal,
 * it adds penalised slack variables and solves twice more. BindDecisions stores each fraction
 * times 100 and a reduced cost. Optimize finally rolls child quantities up into their blend
 * parents.
 */
using Microsoft.SolverFoundation.Services;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Convert;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TELRAVIK.Infrastructure.Culture;

namespace TELRAVIK.Domain.Services.Implementation
{
    /// <summary>
    /// Stateless service: every method works only on its arguments and on the model held by
    /// SolverContext, which SimplexOptimize clears after each run.
    /// </summary>
    public class OptimizationService : ServiceBase, IOptimizationService
    {
        #region Public method
        /// <summary>
        /// Builds the inequality strings for one restriction. Nutrient restrictions go to
        /// PrepareNutrientConstraint. Any other restriction becomes a plain bound on its single
        /// variable, e.g. Min 0.1 and Max 0.3 on x1 give "x1 &gt;= 0.1" and "x1 &lt;= 0.3".
        /// </summary>
        public ICollection<string> PrepareConstraint(OptimizationRestrictionDTO restriction)
        {
            // Created as a List so the cast to List below can use AddRange.
            ICollection<string> constraintResult = new List<string>();
            if (restriction is OptimizationRestrictionNutrientDTO)
            {
                ((List<string>)constraintResult).AddRange(this.PrepareNutrientConstraint((OptimizationRestrictionNutrientDTO)restriction));
            }
            else
            {
                // Each bound is optional: a null Min or Max adds no string, so a restriction with
                // neither returns an empty collection.
                if (restriction.Min != null)
                {
                    constraintResult.Add(string.Format("{0} >= {1}", restriction.Variable, ((double)restriction.Min.Value).ToString(CultureInfoUtil.GetProviderDefault()))); // Define mínimo para a variável.
                }

                if (restriction.Max != null)
                {
                    constraintResult.Add(string.Format("{0} <= {1}", restriction.Variable, ((double)restriction.Max.Value).ToString(CultureInfoUtil.GetProviderDefault()))); // Define máximo para a variável.
                }
            }

            return constraintResult;
        }

        /// <summary>
        /// Builds the cost expression to minimise as a sum of cost times variable, e.g. costs 2.5
        /// and 3 on x1 and x2 give "( 2.5 * x1 ) + ( 3 * x2 )". A null objective or food list
        /// yields an empty string.
        /// </summary>
        public string PrepareObjectiveFunction(OptimizationObjectiveDTO objective)
        {
            StringBuilder objectiveFunction = new StringBuilder();
            int count = 0;
            if (objective != null && objective.Food != null)
            {
                foreach (OptimizationFoodDTO o in objective.Food)
                {
                    // The separator goes before every term except the first, so there is no
                    // leading or trailing " + ".
                    if (count != 0)
                    {
                        objectiveFunction.Append(" + ");
                    }


                    objectiveFunction.Append("( ");
                    objectiveFunction.Append(o.Cost.ToString(CultureInfoUtil.GetProviderDefault()));
                    objectiveFunction.Append(" * ");
                    objectiveFunction.Append(o.Variable);
                    objectiveFunction.Append(" )");
                    count++;
                }
            }

            return objectiveFunction.ToString();
        }

        /// <summary>
        /// Ties each food in a blend to the blend's major food and bounds the blend's total. Each
        /// food variable is held between the major variable times its proportion and that product
        /// with 1e-12 added to the factor, which pins it almost exactly to that ratio. The sum of
        /// all food variables is then bounded by Min and Max.
        /// </summary>
        public ICollection<string> PrepareBlendConstraint(OptimizationBlendRestrictionDTO blendRestriction)
        {
            ICollection<string> constraintResult = new List<string>();
            OptimizationFoodDTO majorFood = blendRestriction.Major;

            StringBuilder sumMajor = new StringBuilder();

            foreach (KeyValuePair<string, OptimizationFoodDTO> fCurrentFood in blendRestriction.Food)
            {
                OptimizationFoodDTO currentFood = fCurrentFood.Value;

                // The upper factor is the truncated proportion plus 1e-12, giving a tiny band
                // rather than an equality. For example, a proportion of 0.4 that truncates to 0.4
                // gives "x >= M * 0.4" and "x <= M * 0.400000000001".
                double realMinBlend = ConvertUtil.Truncate(currentFood.ProportionalMajorBlend, 12) + 0.000000000001;
                double realMaxBlend = ConvertUtil.Truncate(currentFood.ProportionalMajorBlend, 12);
                constraintResult.Add(string.Format("{0} >= {1} * {2}", currentFood.Variable, majorFood.Variable, realMaxBlend.ToString(CultureInfoUtil.GetProviderDefault())));
                constraintResult.Add(string.Format("{0} <= {1} * {2}", currentFood.Variable, majorFood.Variable, realMinBlend.ToString(CultureInfoUtil.GetProviderDefault())));

                // Builds "a + b + c " for the sum constraints below; the first variable gets no
                // leading plus sign.
                if (sumMajor.Length == 0)
                {
                    sumMajor.AppendFormat("{0} ", currentFood.Variable);
                }
                else
                {
                    sumMajor.AppendFormat("+ {0} ", currentFood.Variable);
                }
            }

            // Min and Max are optional and apply to the whole blend sum, not to each food.
            if (blendRestriction.Min != null)
            {
                constraintResult.Add(string.Format("{0} >= {1}", sumMajor.ToString(), ((double)blendRestriction.Min.Value).ToString(CultureInfoUtil.GetProviderDefault()))); // Somatorio da inclusão do ingrediente na mistura.
            }

            if (blendRestriction.Max != null)
            {
                constraintResult.Add(string.Format("{0} <= {1}", sumMajor.ToString(), ((double)blendRestriction.Max.Value).ToString(CultureInfoUtil.GetProviderDefault()))); // Somatorio da inclusão do ingrediente na mistura.
            }

            return constraintResult;
        }

        /// <summary>
        /// Runs one full optimisation and mutates the optimization argument. It sets Result when
        /// any decisions exist and updates FoodAttribute quantities on the foods. The order
        /// matters: GetDecision also appends the total constraint, so that constraint comes first
        /// in the list and is named r0 later.
        /// </summary>
        public void Optimize(OptimizationDTO optimization, FormulationnEnum formulationn)
        {
            ICollection<string> restriction = new List<string>();
            IDictionary<string, Decision> decision = new Dictionary<string, Decision>();
            string objectiveFunction = null;

            if (optimization.Objective != null)
            {
                objectiveFunction = this.PrepareObjectiveFunction(optimization.Objective); // Prepara objetivo da restrição.
            }

            // GetDecision writes into restriction, so it must run before the other constraints are
            // appended if the total constraint is to stay first.
            decision = this.GetDecision(optimization, restriction);// Prepara decisão na otimização.

            // Prepara Restrição.
            if (optimization.NutrientRestriction != null)
            {
                foreach (var curRestriction in optimization.NutrientRestriction)
                {
                    ((List<string>)restriction).AddRange(this.PrepareConstraint(curRestriction));
                }
            }

            if (optimization.FoodRestriction != null)
            {
                foreach (var curRestriction in optimization.FoodRestriction)
                {
                    ((List<string>)restriction).AddRange(this.PrepareConstraint(curRestriction));
                }
            }

            if (optimization.BlendRestriction != null)
            {
                foreach (var curBlendRestriction in optimization.BlendRestriction)
                {
                    ((List<string>)restriction).AddRange(this.PrepareBlendConstraint(curBlendRestriction));
                }
            }

            // With no decision variables there is nothing to solve; Result is left as it was, but
            // the blend roll-up below still runs.
            if (decision.Count > 0)
            {
                OptimizationResultDTO result = this.SimplexOptimize(decision, objectiveFunction, restriction, optimization.Decision, formulationn);
                optimization.Result = result;
            }

            // Selects which attribute holds the inclusion value for this formulation, matching
            // what BindDecisions wrote.
            FoodAttributeTypeEnum foodAttributeTypeEnum = this.GetFoodAttributeType(formulationn);

            // First pass: zero every blend parent's quantity that has at least one child in the
            // decisions. This must finish before the second pass, or a parent would be reset after
            // some children were already added.
            foreach (KeyValuePair<string, OptimizationFoodDTO> fCurrentDecision in optimization.Decision)
            {
                OptimizationFoodDTO currentDecision = fCurrentDecision.Value;

                // Only component foods count here: the food has a blend parent and is not itself a
                // blend.
                if (currentDecision != null
                    && currentDecision.FoodDTO != null
                    && currentDecision.FoodDTO.Food != null
                    && currentDecision.FoodDTO.BlendParent != null
                    && !currentDecision.FoodDTO.IsBlend)
                {
                    FoodDTO blendParent = currentDecision.FoodDTO.BlendParent;
                    TELRAVIK.Domain.Models.FoodAttribute blendParentFoodAttribute = null;
                    if (blendParent.Food != null
                        && blendParent.Food.FoodAttribute != null
                        && blendParent.Food.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                    {
                        blendParentFoodAttribute = blendParent.Food.FoodAttribute[foodAttributeTypeEnum];
                    }

                    if (blendParentFoodAttribute != null)
                    {
                        blendParentFoodAttribute.Quantity = 0;
                        blendParentFoodAttribute.UpdateValue();
                    }
                }
            }

            // Second pass: add each selected child's quantity onto its parent. For example,
            // selected children at 10 and 15 give a parent of 25, while unselected children add
            // nothing.
            foreach (KeyValuePair<string, OptimizationFoodDTO> fCurrentDecision in optimization.Decision)
            {
                OptimizationFoodDTO currentDecision = fCurrentDecision.Value;

                if (currentDecision != null
                    && currentDecision.FoodDTO != null
                    && currentDecision.FoodDTO.Food != null
                    && currentDecision.FoodDTO.Food.IsSelected
                    && currentDecision.FoodDTO.BlendParent != null
                    && !currentDecision.FoodDTO.IsBlend)
                {
                    FoodDTO blendParent = currentDecision.FoodDTO.BlendParent;
                    TELRAVIK.Domain.Models.FoodAttribute blendParentFoodAttribute = null;
                    if (blendParent.Food != null
                        && blendParent.Food.FoodAttribute != null
                        && blendParent.Food.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                    {
                        blendParentFoodAttribute = blendParent.Food.FoodAttribute[foodAttributeTypeEnum];
                    }
                    FoodDTO children = currentDecision.FoodDTO;
                    TELRAVIK.Domain.Models.FoodAttribute childrenFoodAttribute = null;
                    if (children.Food != null
                        && children.Food.FoodAttribute != null
                        && children.Food.FoodAttribute.ContainsKey(foodAttributeTypeEnum))
                    {
                        childrenFoodAttribute = children.Food.FoodAttribute[foodAttributeTypeEnum];
                    }

                    if (blendParentFoodAttribute != null && childrenFoodAttribute != null)
                    {
                        // The parent value accumulates across children, which is why the first
                        // pass had to zero it.
                        blendParentFoodAttribute.Quantity = blendParentFoodAttribute.Quantity + childrenFoodAttribute.Quantity;
                        blendParentFoodAttribute.UpdateValue();
                    }
                }
            }
        }
        #endregion

        #region Private method
        /// <summary>
        /// Creates one solver decision per food entry that has a FoodDTO. Each ranges over 0 to 1
        /// as a fraction of the mix, starts at 0 and is keyed by the dictionary key. As a side
        /// effect it appends the total constraint to restriction whenever a Decision dictionary
        /// exists.
        /// </summary>
        private IDictionary<string, Decision> GetDecision(OptimizationDTO optimization, ICollection<string> restriction)
        {
            IDictionary<string, Decision> decision = new Dictionary<string, Decision>();
            if (optimization.Decision != null)
            {
                foreach (KeyValuePair<string, OptimizationFoodDTO> fDecision in optimization.Decision)
                {
                    OptimizationFoodDTO curFood = fDecision.Value;
                    if (curFood.FoodDTO != null)
                    {
                        string key = fDecision.Key;
                        // The solver variable is named by FoodDTO.Variable, while the dictionary
                        // key is what BindDecisions later uses to find the food again.
                        Decision d = new Decision(Microsoft.SolverFoundation.Services.Domain.RealRange(0, 1), curFood.FoodDTO.Variable);
                        object[] parms = new object[] { };
                        d.SetInitialValue(0, parms);
                        decision.Add(key, d);
                    }
                }

                restriction.Add(this.PrepareDecisionTotalConstraint(optimization.Decision));
            }

            return decision;
        }

        /// <summary>
        /// Loads the decisions, constraints and minimising goal into the shared SolverContext and
        /// solves with primal simplex. Sensitivity is requested, which the later coefficient
        /// queries rely on. If the first solution is not optimal, it switches to an elastic model
        /// and resolves before binding values.
        /// </summary>
        private OptimizationResultDTO SimplexOptimize(
            IDictionary<string, Decision> decision,
            string objectiveFunction,
            ICollection<string> restriction,
            IDictionary<string, OptimizationFoodDTO> food,
            FormulationnEnum formulationn)
        {
            OptimizationResultDTO result = new OptimizationResultDTO();
            SolverContext context = SolverContext.GetContext();
            try
            {
                Model model = context.CreateModel();
                // Only the decisions built by GetDecision are added here; slack variables e0, e1,
                // ... are added later and only on the infeasible path.
                model.AddDecisions(decision.Values.ToArray());

                int countRestriction = 0;

                StringBuilder model_lp = new StringBuilder();

                // Constraints are named r0, r1, ... in list order; each is echoed to the console
                // and appended to model_lp, which collects a text form of the model.
                foreach (var curRestriction in restriction)
                {

                    try
                    {
                        model.AddConstraint(string.Format("r{0}", countRestriction), curRestriction);
                        Console.Write(string.Format("r{0} - ", countRestriction));
                        Console.WriteLine(curRestriction);
                        model_lp.AppendLine(curRestriction);
                        countRestriction++;
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                model.AddGoal("objective_function", GoalKind.Minimize, objectiveFunction);

                // GetSensitivity must be on for the goal-coefficient sensitivity used in
                // ChangeInfeasibleModelMaxGoalExtraVariable and BindDecisions.
                SimplexDirective directive = new SimplexDirective { Algorithm = SimplexAlgorithm.Primal, Arithmetic = Arithmetic.Double, Pricing = SimplexPricing.ReducedCost, GetInfeasibility = true, GetSensitivity = true };
                Solution solution = context.Solve(directive);
                // Quality is recorded from this first solve only, so on the infeasible path
                // result.Quality keeps the non-optimal value even after the later solves.
                result.Quality = (OptimizationQualityEnum)solution.Quality;

                LinearReport currentReport = null;
                // Any quality other than Optimal takes the elastic path. Slacks with unit cost are
                // added and solved, then the slack costs are replaced by the upper ends of their
                // sensitivity ranges from that solve, and the model is solved a third time.
                if (solution.Quality != SolverQuality.Optimal)
                {
                    model_lp.AppendLine("Infeasible Model");
                    this.ChangeInfeasibleModelAddExtraVariable(model, model_lp);

                    solution = context.Solve(directive);

                    currentReport = (LinearReport)solution.GetReport();

                    // Starts from the original cost expression, because the goal currently in the
                    // model already contains the unit slack terms.
                    StringBuilder origObjectiveFunction = new StringBuilder();
                    origObjectiveFunction.Append(objectiveFunction);

                    this.ChangeInfeasibleModelMaxGoalExtraVariable(model, origObjectiveFunction, currentReport, model_lp);

                    solution = context.Solve(directive);
                    currentReport = (LinearReport)solution.GetReport();
                }
                else
                {
                    currentReport = (LinearReport)solution.GetReport();
                }

                this.BindDecisions(formulationn, decision, food, solution, currentReport, result);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Clearing the model in finally leaves the shared context empty for the next call,
                // even when solving throws.
                context.ClearModel();
            }

            return result;
        }

        /// <summary>
        /// Replaces constraint c by the same constraint with a nonnegative slack named
        /// e&lt;countExtra&gt; added to its left side using the given sign. It also appends factor
        /// times that slack to the goal text. For "x &lt;= 0.3" with sign "-", the new constraint
        /// is "-(e0) + x &lt;= 0.3", which lets x exceed 0.3 by e0.
        /// </summary>
        private void AddExtraVariable(Model model, StringBuilder sbObjectiveFunction, Constraint c, int countExtra, string signal, double factor, StringBuilder reportFile)
        {
            string nameVariableExtra = string.Format("e{0}", countExtra);
            string newConstraintExpression = string.Format("{0}({1}) + {2}", signal, nameVariableExtra, c.Expression);
            string constraintName = c.Name;

            Decision decisionLinearTransformation = new Decision(Microsoft.SolverFoundation.Services.Domain.RealNonnegative, nameVariableExtra);
            model.AddDecision(decisionLinearTransformation);
            // The original is removed before the relaxed copy is added under the same name, so
            // each constraint name stays unique.
            model.RemoveConstraint(c);
            model.AddConstraint(constraintName, newConstraintExpression);
            sbObjectiveFunction.AppendFormat("+ ({0} * {1})", factor, nameVariableExtra);
            reportFile.AppendLine(newConstraintExpression);
        }

        /// <summary>
        /// Builds the first elastic model. Every constraint containing "&lt;=" gets a subtracted
        /// slack and every one containing "&gt;=" an added slack, each costing 1 in the goal.
        /// Constraints with neither, such as the "== 1" total, stay hard.
        /// </summary>
        private void ChangeInfeasibleModelAddExtraVariable(Model model, StringBuilder reportFile)
        {
            string originalObjectiveFunction = this.GetAndRemoveGoalObjectiveFunction(model);
            StringBuilder newObjectiveFunction = new StringBuilder();
            newObjectiveFunction.Append(originalObjectiveFunction);

            int countExtra = 0;
            // Walks a snapshot, because AddExtraVariable removes and adds constraints during the
            // loop.
            foreach (Constraint c in model.Constraints.ToList())
            {
                string signal = null;
                // "<=" is tested first, so a constraint text containing both operators is treated
                // as an upper bound.
                if (c.Expression.Contains("<="))
                {
                    signal = "-";
                }
                else if (c.Expression.Contains(">="))
                {
                    signal = "+";
                }

                if (signal != null)
                {
                    this.AddExtraVariable(model, newObjectiveFunction, c, countExtra, signal, 1, reportFile);
                    countExtra++;
                    reportFile.AppendLine(c.Expression);
                }
            }

            // The goal is the original cost plus one unit per slack, e.g. "( 2 * x1 ) + (1 * e0)+
            // (1 * e1)".
            model.AddGoal("objective_function", GoalKind.Minimize, newObjectiveFunction.ToString());
            reportFile.AppendLine(newObjectiveFunction.ToString());
        }

        /// <summary>
        /// Replaces the unit slack penalties with weights from the elastic solve. It removes the
        /// current goal and appends, for each decision whose name contains "e", the upper end of
        /// its goal-coefficient sensitivity range. An infinite upper end becomes 1e9. The result is
        /// set as the new minimising goal.
        /// </summary>
        private void ChangeInfeasibleModelMaxGoalExtraVariable(Model model, StringBuilder sbOriginalObjectiveFunction, LinearReport linearReport, StringBuilder reportFile)
        {
            // The returned expression is discarded; only the removal is needed, since the new goal
            // is built from the original cost passed in.
            this.GetAndRemoveGoalObjectiveFunction(model);
            if (model.Decisions != null)
            {
                foreach (Decision d in model.Decisions)
                {
                    // The slacks are named e0, e1, ..., so all of them match this test.
                    if (d.Name.Contains("e"))
                    {
                        LinearSolverSensitivityRange? objCoefLinearSolverSensitivityRange = null;
                        object[] parms = new object[] { };
                        objCoefLinearSolverSensitivityRange = linearReport.GetGoalCoefficientSensitivity(d, parms);

                        // For example, an upper end of 4.2 appends "+ (4.2 * e0)", while an
                        // unbounded upper end appends "+ (1000000000 * e0)".
                        double factor = objCoefLinearSolverSensitivityRange.Value.Upper.ToDouble();
                        if (objCoefLinearSolverSensitivityRange.Value.Upper.IsInfinite)
                        {
                            factor = 1000000000.0;
                        }

                        sbOriginalObjectiveFunction.AppendFormat("+ ({0} * {1})", factor.ToString(CultureInfoUtil.GetProviderDefault()), d.Name);
                    }
                }

                model.AddGoal("objective_function", GoalKind.Minimize, sbOriginalObjectiveFunction.ToString());
                reportFile.AppendLine(sbOriginalObjectiveFunction.ToString());
            }
        }

        /// <summary>
        /// Finds the goal named "objective_function", removes it from the model and returns its
        /// expression text. If several goals have that name, the last one found is the one removed.
        /// Callers remove it first so the goal they add next replaces it rather than sitting beside
        /// it.
        /// </summary>
        private string GetAndRemoveGoalObjectiveFunction(Model model)
        {
            Goal goalObjectiveFunction = null;

            // Iterates a copy of Goals so that removing afterwards does not affect the
            // enumeration.
            foreach (Goal goal in model.Goals.ToList())
            {
                if ("objective_function".Equals(goal.Name))
                {
                    goalObjectiveFunction = goal;
                }
            }

            if (goalObjectiveFunction != null)
            {
                model.RemoveGoal(goalObjectiveFunction);
            }

            return goalObjectiveFunction.Expression;
        }

        /// <summary>
        /// Writes the solution back onto the foods. For each decision whose key has a food with the
        /// formulation's attribute, it stores the fraction as a percentage and resets ReduceCost to
        /// null and hidden. It then fills ReduceCost only when the first solve was optimal and the
        /// food was left out with a positive lower sensitivity bound.
        /// </summary>
        private void BindDecisions(
            FormulationnEnum formulationn,
            IDictionary<string, Decision> decision, 
            IDictionary<string, OptimizationFoodDTO> food, 
            Solution solution, 
            LinearReport linearReport, 
            OptimizationResultDTO result)
        {
            FoodAttributeTypeEnum foodAttributeTypeEnum = this.GetFoodAttributeType(formulationn);

            foreach (KeyValuePair<string, Decision> fDecision in decision)
            {
                Decision d = fDecision.Value;
                string key = fDecision.Key;
                if (
                    food.ContainsKey(key)
                    && food[key].FoodDTO != null
                    && food[key].FoodDTO.Food != null
                    && food[key].FoodDTO.Food.FoodAttribute != null
                    && food[key].FoodDTO.Food.FoodAttribute.ContainsKey(foodAttributeTypeEnum)
                )
                {
                    // Decisions are fractions from 0 to 1, so 0.25 is stored as 25.
                    food[key].FoodDTO.Food.FoodAttribute[foodAttributeTypeEnum].Quantity = d.GetDouble(new object[] { }) * 100;
                    food[key].FoodDTO.Food.FoodAttribute[foodAttributeTypeEnum].UpdateValue();

                    // ReduceCost is created on demand so the reset and later assignment always
                    // have an attribute to write to.
                    if (!food[key].FoodDTO.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.ReduceCost))
                    {
                        food[key].FoodDTO.Food.FoodAttribute.Add(FoodAttributeTypeEnum.ReduceCost, new TELRAVIK.Domain.Models.FoodAttribute());
                    }

                    food[key].FoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity = null;
                    food[key].FoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].UpdateValue();
                    food[key].FoodDTO.VisibilityReduceCost = false;

                    LinearSolverSensitivityRange? objCoefLinearSolverSensitivityRange = null;
                    // Sensitivity is read only when the first solve was optimal; after the elastic
                    // path, result.Quality is not Optimal and ReduceCost stays null.
                    if (result.Quality == OptimizationQualityEnum.Optimal)
                    {
                        object[] parms = new object[] { };
                        objCoefLinearSolverSensitivityRange = linearReport.GetGoalCoefficientSensitivity(d, parms);
                    }

                    if (objCoefLinearSolverSensitivityRange != null)
                    {
                        // A reduced cost is shown only for a food the solver left at exactly 0
                        // whose cost-coefficient lower bound is positive, and only if a dry matter
                        // quantity exists.
                        if (objCoefLinearSolverSensitivityRange.Value.Lower.ToDouble() > 0
                              && d.GetDouble(new object[] { }) == 0
                              && food[key].FoodDTO.Food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.DryMatter)
                              && food[key].FoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity != null)
                        {

                            double factor = 1.0;
                            // For a Diet, the bound is scaled by dry matter as a fraction. For
                            // example, a lower bound of 12.3456 with dry matter 88 gives 12.3456 *
                            // 0.88 = 10.864128, truncated to 3 digits as 10.864. Other
                            // formulations use the bound as is.
                            if (formulationn == FormulationnEnum.Diet)
                            {
                                factor = (double)food[key].FoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.DryMatter].Quantity.Value;
                                factor = factor / 100;
                            }
                            if (solution.Quality == SolverQuality.Optimal)
                            {
                                double value = objCoefLinearSolverSensitivityRange.Value.Lower.ToDouble() * factor;
                                value = ConvertUtil.Truncate(value, 3);
                                food[key].FoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].Quantity = value;
                                food[key].FoodDTO.Food.FoodAttribute[FoodAttributeTypeEnum.ReduceCost].UpdateValue();

                                food[key].FoodDTO.VisibilityReduceCost = true;
                            }
                        }
                    }

                    // Runs for every bound food, whether or not a reduced cost was set above.
                    food[key].FoodDTO.UpdateVisibilityReduceCost();
                }
            }
        }

        /// <summary>
        /// Maps the formulation kind to the food attribute that holds its inclusion value: Diet to
        /// DryMatterFormulationn, Ration to RationPercent, Supplement to SupplementPercent, and
        /// anything else to Default.
        /// </summary>
        public FoodAttributeTypeEnum GetFoodAttributeType(FormulationnEnum formulationn)
        {
            FoodAttributeTypeEnum foodAttributeTypeEnum = FoodAttributeTypeEnum.Default;

            switch (formulationn)
            {
                default:
                    foodAttributeTypeEnum = FoodAttributeTypeEnum.Default;
                    break;
                case FormulationnEnum.Diet:
                    foodAttributeTypeEnum = FoodAttributeTypeEnum.DryMatterFormulationn;
                    break;
                case FormulationnEnum.Ration:
                    foodAttributeTypeEnum = FoodAttributeTypeEnum.RationPercent;
                    break;
                case FormulationnEnum.Supplement:
                    foodAttributeTypeEnum = FoodAttributeTypeEnum.SupplementPercent;
                    break;
            }
            return foodAttributeTypeEnum;
        }

        /// <summary>
        /// Dispatches nutrient restrictions: the non-linear subtype goes to the non-linear
        /// builders, any other non-null one to the linear builder, and null yields an empty
        /// collection.
        /// </summary>
        private ICollection<string> PrepareNutrientConstraint(OptimizationRestrictionNutrientDTO restriction)
        {
            ICollection<string> constraintResult = new List<string>();

            if (restriction is OptimizationRestrictionNutrientNonLinearDTO)
            {
                constraintResult = this.PrepareNutrientNonLinearConstraint((OptimizationRestrictionNutrientNonLinearDTO)restriction);
            }
            else if (restriction != null)
            {
                constraintResult = this.PrepareNutrientLinearConstraint(restriction);
            }

            return constraintResult;
        }

        /// <summary>
        /// Joins every decision key as "(key)" with " + " between them. For example, keys a and b
        /// give "(a) + (b) == 1", forcing the fractions to sum to one. The " == 1" is appended only
        /// when there are two or more keys, so one key yields just "(a)" and none yields an empty
        /// string.
        /// </summary>
        private string PrepareDecisionTotalConstraint(IDictionary<string, OptimizationFoodDTO> decision)
        {
            StringBuilder unitaryTransfomation = new StringBuilder();

            int count = 0;
            foreach (KeyValuePair<string, OptimizationFoodDTO> fDecision in decision)
            {
                string key = fDecision.Key;
                unitaryTransfomation.Append("(");
                unitaryTransfomation.Append(key);
                unitaryTransfomation.Append(")");
                count++;
                // A separator is added after every key except the last.
                if (count + 1 <= decision.Count)
                {
                    unitaryTransfomation.Append(" + ");
                }
            }

            if (decision.Count > 1)
            {
                unitaryTransfomation.Append(" == 1");
            }

            return unitaryTransfomation.ToString();
        }

        /// <summary>
        /// Builds a linear nutrient constraint: the sum of variable times nutrient content, bounded
        /// by Min and Max as given. For example, values 0.2 on x1 and 0.5 on x2 with Min 0.3 give
        /// "(x1 * 0.2) + (x2 * 0.5) &gt;= 0.3".
        /// </summary>
        private ICollection<string> PrepareNutrientLinearConstraint(OptimizationRestrictionNutrientDTO restriction)
        {
            ICollection<string> constraintResult = new List<string>();

            StringBuilder leftExpression = new StringBuilder();
            if (restriction.FoodValues != null)
            {
                this.AppendLeftExpression(restriction.FoodValues, leftExpression, "*");
            }
            else
            {
                // Without food values, the left side is the constant 0, so the bounds become
                // checks on 0 alone.
                leftExpression.Append("0");
            }

            StringBuilder constraint = new StringBuilder();
            if (restriction.Min != null)
            {
                constraint = new StringBuilder();
                constraint.Append(leftExpression.ToString());
                constraint.Append(" >= ");
                constraint.Append(((double)restriction.Min.Value).ToString(CultureInfoUtil.GetProviderDefault()));
                constraintResult.Add(constraint.ToString());
            }

            if (restriction.Max != null)
            {
                constraint = new StringBuilder();
                constraint.Append(leftExpression.ToString());
                constraint.Append(" <= ");
                constraint.Append(((double)restriction.Max.Value).ToString(CultureInfoUtil.GetProviderDefault()));
                constraintResult.Add(constraint.ToString());
            }

            return constraintResult;
        }

        /// <summary>
        /// Chooses the builder by RestrictionNonLinearityPoint. When the point matches none of the
        /// three cases, an empty collection is returned and no constraint is added.
        /// </summary>
        private ICollection<string> PrepareNutrientNonLinearConstraint(OptimizationRestrictionNutrientNonLinearDTO restriction)
        {
            ICollection<string> constraintResult = new List<string>();

            if (restriction.RestrictionNonLinearityPoint == RestrictionNonLinearityPointEnum.DryMatter)
            {
                constraintResult = this.PrepareNunutrientNonLinearDryMatterConstraint(restriction); // Restrição específica de percentual de MS.
            }

            if (restriction.RestrictionNonLinearityPoint == RestrictionNonLinearityPointEnum.CaPerP)
            {
                constraintResult = this.PrepareNunutrientNonLinearCaPerPConstraint(restriction); // Restrição específica de relação Ca/P.
            }

            if (restriction.RestrictionNonLinearityPoint == RestrictionNonLinearityPointEnum.PDRPerMCP)
            {
                constraintResult = this.PrepareNunutrientNonLinearPDRPerMCPConstraint(restriction); // Restrição específica de relação PDRN/Mcal de ENL.
            }
            return constraintResult;
        }

        /// <summary>
        /// Builds the dry matter constraint with each variable divided by its value instead of
        /// multiplied. Min and Max are percentages converted to fractions, e.g. Min 35 gives "...
        /// &gt;= 0.35".
        /// </summary>
        private ICollection<string> PrepareNunutrientNonLinearDryMatterConstraint(OptimizationRestrictionNutrientNonLinearDTO restriction)
        {
            ICollection<string> constraintResult = new List<string>();

            StringBuilder leftExpression = new StringBuilder();
            if (restriction.FoodValues != null)
            {
                this.AppendLeftExpression(restriction.FoodValues, leftExpression, "/");
            }
            else
            {
                leftExpression.Append("0");
            }

            StringBuilder constraint = new StringBuilder();
            if (restriction.Min != null)
            {
                constraint = new StringBuilder();
                constraint.Append(leftExpression.ToString());
                constraint.Append(" >= ");
                constraint.Append(((double)restriction.Min.Value / 100).ToString(CultureInfoUtil.GetProviderDefault()));
                constraintResult.Add(constraint.ToString());
            }

            if (restriction.Max != null)
            {
                constraint = new StringBuilder();
                constraint.Append(leftExpression.ToString());
                constraint.Append(" <= ");
                constraint.Append(((double)restriction.Max.Value / 100).ToString(CultureInfoUtil.GetProviderDefault()));
                constraintResult.Add(constraint.ToString());
            }

            return constraintResult;
        }

        /// <summary>
        /// Builds the Ca/P ratio bounds in linear form from the first and second entries of
        /// Nutrient in enumeration order. "(Ca sum / Min) &gt;= P sum" is the same as Ca &gt;= Min
        /// * P, and "(Ca sum / Max) &lt;= P sum" is the same as Ca &lt;= Max * P. Fewer than two
        /// nutrients, or first-entry food values of null, yield nothing.
        /// </summary>
        private ICollection<string> PrepareNunutrientNonLinearCaPerPConstraint(OptimizationRestrictionNutrientNonLinearDTO restriction)
        {
            ICollection<string> constraintResult = new List<string>();
            StringBuilder sb = new StringBuilder();

            if (restriction.Nutrient != null && restriction.Nutrient.Count > 1)
            {
                OptimizationRestrictionNutrientDTO ca = restriction.Nutrient.ElementAt(0).Value;

                if (ca.FoodValues != null)
                {
                    // A bound of zero is skipped, since it would be a divisor in the expression
                    // below.
                    if (restriction.Min != null && restriction.Min != 0)
                    {
                        sb.Append("((");
                        this.AppendLeftExpression(restriction.Nutrient.ElementAt(0).Value.FoodValues, sb, "*");
                        sb.Append(")");
                        // For example, Min 1.5 gives "((Ca terms) / 1.5)  >= P terms", that is, a
                        // Ca to P ratio of at least 1.5.
                        sb.Append(string.Format(" / {0}) ", ((double)restriction.Min.Value).ToString(CultureInfoUtil.GetProviderDefault())));
                        sb.Append(" >= ");
                        this.AppendLeftExpression(restriction.Nutrient.ElementAt(1).Value.FoodValues, sb, "*");

                        constraintResult.Add(sb.ToString());
                    }

                    if (restriction.Max != null && restriction.Max != 0)
                    {
                        // A fresh builder is needed because the Min branch may already have filled
                        // sb.
                        sb = new StringBuilder();
                        sb.Append("((");
                        this.AppendLeftExpression(restriction.Nutrient.ElementAt(0).Value.FoodValues, sb, "*");
                        sb.Append(")");
                        sb.Append(string.Format(" / {0}) ", ((double)restriction.Max.Value).ToString(CultureInfoUtil.GetProviderDefault())));
                        sb.Append(" <= ");
                        this.AppendLeftExpression(restriction.Nutrient.ElementAt(1).Value.FoodValues, sb, "*");

                        constraintResult.Add(sb.ToString());
                    }
                }
            }

            return constraintResult;
        }

        /// <summary>
        /// Builds ratio bounds between the first and second Nutrient entries, in enumeration order,
        /// as linear inequalities. Min gives "(second * Min) &lt;= first * 10", meaning first * 10
        /// / second &gt;= Min. Max gives the same with "&gt;=". With Min 2, ten times the first sum
        /// must be at least twice the second sum. It needs at least two nutrients; zero bounds are
        /// not skipped here.
        /// </summary>
        private ICollection<string> PrepareNunutrientNonLinearPDRPerMCPConstraint(OptimizationRestrictionNutrientNonLinearDTO restriction)
        {
            ICollection<string> constraintResult = new List<string>();
            StringBuilder sb = new StringBuilder();

            if (restriction.Nutrient != null && restriction.Nutrient.Count > 1)
            {
                if (restriction.Min != null)
                {
                    sb = new StringBuilder();
                    sb.Append("((");
                    this.AppendLeftExpression(restriction.Nutrient.ElementAt(1).Value.FoodValues, sb, "*");
                    sb.Append(")");
                    sb.Append(string.Format(" * {0}) ", ((double)restriction.Min.Value).ToString(CultureInfoUtil.GetProviderDefault())));
                    sb.Append(" <= ");
                    sb.Append("(");
                    this.AppendLeftExpression(restriction.Nutrient.ElementAt(0).Value.FoodValues, sb, "*");
                    sb.Append(") * 10 ");

                    constraintResult.Add(sb.ToString());
                }

                if (restriction.Max != null)
                {
                    sb = new StringBuilder();
                    sb.Append("((");
                    this.AppendLeftExpression(restriction.Nutrient.ElementAt(1).Value.FoodValues, sb, "*");
                    sb.Append(")");
                    sb.Append(string.Format(" * {0}) ", ((double)restriction.Max.Value).ToString(CultureInfoUtil.GetProviderDefault())));
                    sb.Append(" >= ");
                    sb.Append("(");
                    this.AppendLeftExpression(restriction.Nutrient.ElementAt(0).Value.FoodValues, sb, "*");
                    sb.Append(") * 10 ");

                    constraintResult.Add(sb.ToString());
                }
            }

            return constraintResult;
        }

        /// <summary>
        /// Appends "(variable op value)" terms joined by " + ", e.g. "(x1 * 0.2) + (x2 * 0.5)". A
        /// null dictionary appends "0", while an empty one appends nothing.
        /// </summary>
        private void AppendLeftExpression(IDictionary<string, double> foodValues, StringBuilder sb, string strOperator)
        {
            int count = 0;
            if (foodValues != null)
            {
                foreach (KeyValuePair<string, double> fCurrenteFoodValues in foodValues)
                {
                    string variable = fCurrenteFoodValues.Key;
                    double value = fCurrenteFoodValues.Value;

                    sb.Append("(");
                    sb.Append(variable);
                    sb.Append(string.Format(" {0} ", strOperator));
                    sb.Append(value.ToString(CultureInfoUtil.GetProviderDefault()));
                    sb.Append(")");
                    count++;
                    // The count check puts the separator after every term except the last.
                    if (count + 1 <= foodValues.Count)
                    {
                        sb.Append(" + ");
                    }
                }
            }
            else
            {
                sb.Append("0");
            }
        }
        #endregion
    }
}
