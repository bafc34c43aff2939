// Stand-in for Microsoft Solver Foundation (no package registry serves it). It holds only the
// types and members OptimizationService calls, written from those calls (see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SolverFoundation.Services
{
    /// <summary>
    /// The process-wide solver entry point. It holds one model at a time: CreateModel fails while a
    /// model exists, and ClearModel lets the next one be created.
    /// </summary>
    public sealed class SolverContext
    {
        private static readonly SolverContext context = new SolverContext();
        private readonly object sync = new object();
        private Model model;

        private SolverContext()
        {
        }

        public static SolverContext GetContext()
        {
            return context;
        }

        public Model CreateModel()
        {
            lock (this.sync)
            {
                if (this.model != null)
                {
                    throw new InvalidOperationException("The context already holds a model: call ClearModel first.");
                }
                this.model = new Model();
                return this.model;
            }
        }

        public void ClearModel()
        {
            lock (this.sync)
            {
                if (this.model != null)
                {
                    this.model.Detach();
                }
                this.model = null;
            }
        }

        /// <summary>
        /// Solves the current model with the bounded primal simplex and stores each decision's
        /// value. The model must have at most one goal; without a goal any feasible point is
        /// returned. Objective-coefficient ranges are kept only when a directive asks for them.
        /// </summary>
        public Solution Solve(params Directive[] directives)
        {
            Model current = this.model;
            if (current == null)
            {
                throw new InvalidOperationException("There is no model to solve: call CreateModel first.");
            }
            Goal[] goals = current.Goals.ToArray();
            if (goals.Length > 1)
            {
                throw new NotSupportedException("This solver takes at most one goal.");
            }
            bool sensitivity = directives != null && directives.OfType<SimplexDirective>().Any(d => d.GetSensitivity);

            List<Decision> decisions = current.Decisions.ToList();
            SimplexSolver solver = new SimplexSolver(
                decisions,
                current.Constraints.Select(c => c.Row).ToList(),
                goals.Length == 1 ? goals[0].Term : LinearTerm.FromConstant(0),
                goals.Length == 1 && goals[0].Kind == GoalKind.Maximize);
            SolverQuality quality = solver.Solve();

            for (int i = 0; i < decisions.Count; i++)
            {
                decisions[i].Value = solver.Values[i];
            }

            Dictionary<Decision, LinearSolverSensitivityRange> ranges = null;
            if (sensitivity && quality == SolverQuality.Optimal)
            {
                ranges = new Dictionary<Decision, LinearSolverSensitivityRange>();
                for (int i = 0; i < decisions.Count; i++)
                {
                    Tuple<double, double> range = solver.GetCostRange(i);
                    ranges.Add(decisions[i], new LinearSolverSensitivityRange(new Rational(range.Item1), new Rational(range.Item2)));
                }
            }

            return new Solution(quality, new LinearReport(ranges));
        }
    }

    /// <summary>
    /// Numbered like OptimizationQualityEnum, which the Domain casts to.
    /// </summary>
    public enum SolverQuality
    {
        Optimal = 0,
        Infeasible = 2,
        Unbounded = 3,
        Unknown = 5
    }

    public class Directive
    {
    }

    public enum SimplexAlgorithm
    {
        Primal
    }

    public enum Arithmetic
    {
        Double
    }

    public enum SimplexPricing
    {
        ReducedCost
    }

    /// <summary>
    /// The solver always runs a primal simplex in double arithmetic, choosing the entering
    /// variable by its reduced cost; GetSensitivity asks for the objective-coefficient ranges.
    /// GetInfeasibility is taken but adds nothing: the report holds no infeasible set, as no
    /// caller reads one.
    /// </summary>
    public class SimplexDirective : Directive
    {
        public SimplexAlgorithm Algorithm { get; set; }

        public Arithmetic Arithmetic { get; set; }

        public SimplexPricing Pricing { get; set; }

        public bool GetInfeasibility { get; set; }

        public bool GetSensitivity { get; set; }
    }

    public sealed class Solution
    {
        private readonly Report report;

        internal Solution(SolverQuality quality, Report report)
        {
            this.Quality = quality;
            this.report = report;
        }

        public SolverQuality Quality { get; private set; }

        public Report GetReport()
        {
            return this.report;
        }
    }

    public abstract class Report
    {
    }

    public sealed class LinearReport : Report
    {
        private readonly Dictionary<Decision, LinearSolverSensitivityRange> ranges;

        internal LinearReport(Dictionary<Decision, LinearSolverSensitivityRange> ranges)
        {
            this.ranges = ranges;
        }

        /// <summary>
        /// The range over which the decision's goal coefficient can move while the solution found
        /// stays optimal. Null when the solve was not optimal or sensitivity was not asked for.
        /// </summary>
        public LinearSolverSensitivityRange? GetGoalCoefficientSensitivity(Decision decision, params object[] indexes)
        {
            if (indexes != null && indexes.Length > 0)
            {
                throw new ArgumentException("Only scalar decisions are supported: no index may be given.", "indexes");
            }
            LinearSolverSensitivityRange range;
            if (this.ranges != null && decision != null && this.ranges.TryGetValue(decision, out range))
            {
                return range;
            }
            return null;
        }
    }

    public struct LinearSolverSensitivityRange
    {
        internal LinearSolverSensitivityRange(Rational lower, Rational upper)
        {
            this.Lower = lower;
            this.Upper = upper;
        }

        public Rational Lower { get; private set; }

        public Rational Upper { get; private set; }
    }
}
