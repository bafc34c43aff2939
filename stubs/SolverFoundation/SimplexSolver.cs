// Stand-in for Microsoft Solver Foundation (no package registry serves it). It holds only the
// types and members OptimizationService calls, written from those calls (see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SolverFoundation.Services
{
    /// <summary>
    /// Dense two-phase primal simplex with bounded variables, on a full tableau. Every row
    /// a.x (relation) b becomes a.x + s = b with a slack s in [0, inf) for &lt;=, a surplus
    /// (coefficient -1) for &gt;= and a slack fixed at 0 for ==. Phase 1 starts from one
    /// artificial per row and minimises their sum; phase 2 minimises the goal (negated for
    /// Maximize). Pricing is by largest reduced cost, falling back to Bland's rule after a run of
    /// degenerate steps so the method cannot cycle.
    /// </summary>
    internal sealed class SimplexSolver
    {
        /// <summary>
        /// All arithmetic here is in doubles, checked against these fixed tolerances. Solver
        /// Foundation's own simplex can also work in exact rational arithmetic, which this stub
        /// does not offer.
        /// </summary>
        private const double PivotTolerance = 1e-9;
        private const double FeasibilityTolerance = 1e-8;
        private const double SnapTolerance = 1e-10;
        private const double TieTolerance = 1e-12;
        private const int DegenerateStepsBeforeBland = 50;
        private const int IterationLimit = 50000;

        private readonly int n;
        private readonly int m;
        private readonly double[][] tableau;
        private readonly double[] beta;
        private readonly int[] basis;
        private readonly int[] rowOfColumn;
        private readonly double[] value;
        private readonly double[] lower;
        private readonly double[] upper;
        private readonly double[] goalCost;
        private readonly double[] reducedCost;
        private readonly bool maximize;
        private readonly bool constantRowViolated;

        public SimplexSolver(IList<Decision> decisions, IList<LinearRow> rows, LinearTerm goal, bool maximize)
        {
            this.n = decisions.Count;
            this.maximize = maximize;
            Dictionary<Decision, int> index = new Dictionary<Decision, int>();
            for (int j = 0; j < this.n; j++)
            {
                index.Add(decisions[j], j);
            }

            // Rows with no decision left are checked here and dropped; a false one ("0 >= 0.02")
            // makes the model infeasible. The others are scaled so their largest coefficient is 1.
            List<double[]> coefficients = new List<double[]>();
            List<LinearRow> kept = new List<LinearRow>();
            List<double> rhs = new List<double>();
            foreach (LinearRow row in rows)
            {
                if (row.Coefficients.Count == 0)
                {
                    if ((row.Relation != Relation.GreaterEqual && row.Rhs < -FeasibilityTolerance)
                        || (row.Relation != Relation.LessEqual && row.Rhs > FeasibilityTolerance))
                    {
                        this.constantRowViolated = true;
                    }
                    continue;
                }
                double[] a = new double[this.n];
                foreach (KeyValuePair<Decision, double> c in row.Coefficients)
                {
                    int j;
                    if (!index.TryGetValue(c.Key, out j))
                    {
                        throw new InvalidOperationException(string.Format("Decision '{0}' is not part of the model.", c.Key.Name));
                    }
                    a[j] = c.Value;
                }
                double scale = a.Max(x => Math.Abs(x));
                coefficients.Add(a.Select(x => x / scale).ToArray());
                rhs.Add(row.Rhs / scale);
                kept.Add(row);
            }

            this.m = kept.Count;
            int columns = this.n + 2 * this.m;
            this.tableau = new double[this.m][];
            this.beta = new double[this.m];
            this.basis = new int[this.m];
            this.rowOfColumn = Enumerable.Repeat(-1, columns).ToArray();
            this.value = new double[columns];
            this.lower = new double[columns];
            this.upper = new double[columns];
            this.goalCost = new double[columns];
            this.reducedCost = new double[columns];

            for (int j = 0; j < this.n; j++)
            {
                Decision d = decisions[j];
                this.lower[j] = d.Domain.LowerBound;
                this.upper[j] = d.Domain.UpperBound;
                bool startAtUpper = d.InitialValue != null && !double.IsInfinity(this.upper[j])
                    && d.InitialValue.Value > (this.lower[j] + this.upper[j]) / 2;
                this.value[j] = startAtUpper ? this.upper[j] : this.lower[j];
                double c;
                goal.Coefficients.TryGetValue(d, out c);
                this.goalCost[j] = maximize ? -c : c;
            }
            foreach (Decision d in goal.Coefficients.Keys)
            {
                if (!index.ContainsKey(d))
                {
                    throw new InvalidOperationException(string.Format("Decision '{0}' is not part of the model.", d.Name));
                }
            }

            for (int i = 0; i < this.m; i++)
            {
                int slack = this.n + i;
                int artificial = this.n + this.m + i;
                Relation relation = kept[i].Relation;
                double slackCoefficient = relation == Relation.GreaterEqual ? -1 : 1;
                this.upper[slack] = relation == Relation.Equal ? 0 : double.PositiveInfinity;
                this.upper[artificial] = double.PositiveInfinity;

                double residual = rhs[i];
                for (int j = 0; j < this.n; j++)
                {
                    residual -= coefficients[i][j] * this.value[j];
                }
                double sign = residual >= 0 ? 1 : -1;
                this.tableau[i] = new double[columns];
                for (int j = 0; j < this.n; j++)
                {
                    this.tableau[i][j] = sign * coefficients[i][j];
                }
                this.tableau[i][slack] = sign * slackCoefficient;
                this.tableau[i][artificial] = 1;
                this.beta[i] = Math.Abs(residual);
                this.basis[i] = artificial;
                this.rowOfColumn[artificial] = i;
            }
        }

        private enum Outcome
        {
            Optimal,
            Unbounded,
            IterationLimit
        }

        /// <summary>
        /// Decision values in the order given, set by Solve: the optimum, or the last point
        /// reached when the model is infeasible or unbounded.
        /// </summary>
        public double[] Values { get; private set; }

        public SolverQuality Solve()
        {
            double[] phaseOneCost = new double[this.value.Length];
            for (int i = 0; i < this.m; i++)
            {
                phaseOneCost[this.n + this.m + i] = 1;
            }
            Outcome outcome = this.Run(phaseOneCost);
            SolverQuality quality;
            if (outcome == Outcome.IterationLimit)
            {
                quality = SolverQuality.Unknown;
            }
            else if (this.constantRowViolated || this.ArtificialSum() > FeasibilityTolerance)
            {
                quality = SolverQuality.Infeasible;
            }
            else
            {
                this.RetireArtificials();
                outcome = this.Run(this.goalCost);
                quality = outcome == Outcome.Optimal ? SolverQuality.Optimal
                    : outcome == Outcome.Unbounded ? SolverQuality.Unbounded
                    : SolverQuality.Unknown;
            }

            this.Values = new double[this.n];
            for (int j = 0; j < this.n; j++)
            {
                double x = this.rowOfColumn[j] >= 0 ? this.beta[this.rowOfColumn[j]] : this.value[j];
                if (x < this.lower[j] + SnapTolerance)
                {
                    x = this.lower[j];
                }
                else if (x > this.upper[j] - SnapTolerance)
                {
                    x = this.upper[j];
                }
                this.Values[j] = x;
            }
            return quality;
        }

        /// <summary>
        /// The goal-coefficient range (in the goal's own sense) of decision j over which the
        /// optimal basis found stays optimal. Read only after an optimal Solve. A decision left at
        /// its lower bound gets [c - d, +inf), at its upper bound (-inf, c - d], with d its
        /// reduced cost; a basic decision is limited by the reduced costs of the non-basic columns.
        /// </summary>
        public Tuple<double, double> GetCostRange(int j)
        {
            double c = this.goalCost[j];
            double from;
            double to;
            int row = this.rowOfColumn[j];
            if (row < 0)
            {
                if (this.lower[j] == this.upper[j])
                {
                    from = double.NegativeInfinity;
                    to = double.PositiveInfinity;
                }
                else if (this.value[j] == this.lower[j])
                {
                    from = c - Math.Max(this.reducedCost[j], 0);
                    to = double.PositiveInfinity;
                }
                else
                {
                    from = double.NegativeInfinity;
                    to = c - Math.Min(this.reducedCost[j], 0);
                }
            }
            else
            {
                double deltaMin = double.NegativeInfinity;
                double deltaMax = double.PositiveInfinity;
                for (int k = 0; k < this.value.Length; k++)
                {
                    double alpha = this.tableau[row][k];
                    if (this.rowOfColumn[k] >= 0 || this.lower[k] == this.upper[k] || Math.Abs(alpha) <= PivotTolerance)
                    {
                        continue;
                    }
                    // Moving c by delta moves the reduced cost of k by -delta * alpha; it must keep
                    // its optimal sign (>= 0 at the lower bound, <= 0 at the upper bound).
                    bool atLower = this.value[k] == this.lower[k];
                    double d = atLower ? Math.Max(this.reducedCost[k], 0) : Math.Min(this.reducedCost[k], 0);
                    double limit = d / alpha;
                    if (atLower == alpha > 0)
                    {
                        deltaMax = Math.Min(deltaMax, limit);
                    }
                    else
                    {
                        deltaMin = Math.Max(deltaMin, limit);
                    }
                }
                from = c + deltaMin;
                to = c + deltaMax;
            }
            return this.maximize ? Tuple.Create(-to, -from) : Tuple.Create(from, to);
        }

        private Outcome Run(double[] cost)
        {
            bool bland = false;
            int degenerateSteps = 0;
            for (int iteration = 0; iteration < IterationLimit; iteration++)
            {
                double tolerance = this.ComputeReducedCosts(cost);

                int entering = -1;
                int direction = 0;
                double best = 0;
                for (int k = 0; k < this.n + this.m; k++)
                {
                    if (this.rowOfColumn[k] >= 0 || this.lower[k] == this.upper[k])
                    {
                        continue;
                    }
                    double d = this.reducedCost[k];
                    int dir = d < -tolerance && this.value[k] < this.upper[k] ? 1
                        : d > tolerance && this.value[k] > this.lower[k] ? -1
                        : 0;
                    if (dir != 0 && (Math.Abs(d) > best || bland))
                    {
                        entering = k;
                        direction = dir;
                        best = Math.Abs(d);
                        if (bland)
                        {
                            break;
                        }
                    }
                }
                if (entering < 0)
                {
                    return Outcome.Optimal;
                }

                // Ratio test: how far the entering column can move before it reaches its other
                // bound or a basic column reaches one of its bounds.
                double step = this.upper[entering] - this.lower[entering];
                int leaving = -1;
                bool leavingToUpper = false;
                double leavingAlpha = 0;
                for (int i = 0; i < this.m; i++)
                {
                    double alpha = direction * this.tableau[i][entering];
                    int b = this.basis[i];
                    double limit;
                    bool toUpper;
                    if (alpha > PivotTolerance)
                    {
                        limit = (this.beta[i] - this.lower[b]) / alpha;
                        toUpper = false;
                    }
                    else if (alpha < -PivotTolerance && !double.IsPositiveInfinity(this.upper[b]))
                    {
                        limit = (this.upper[b] - this.beta[i]) / -alpha;
                        toUpper = true;
                    }
                    else
                    {
                        continue;
                    }
                    limit = Math.Max(limit, 0);
                    bool better = limit < step - TieTolerance;
                    if (!better && leaving >= 0 && Math.Abs(limit - step) <= TieTolerance)
                    {
                        better = bland ? b < this.basis[leaving] : Math.Abs(alpha) > Math.Abs(leavingAlpha);
                    }
                    if (better)
                    {
                        step = limit;
                        leaving = i;
                        leavingToUpper = toUpper;
                        leavingAlpha = alpha;
                    }
                }
                if (double.IsPositiveInfinity(step))
                {
                    return Outcome.Unbounded;
                }

                for (int i = 0; i < this.m; i++)
                {
                    this.beta[i] -= direction * this.tableau[i][entering] * step;
                }
                if (leaving < 0)
                {
                    this.value[entering] = direction > 0 ? this.upper[entering] : this.lower[entering];
                }
                else
                {
                    this.value[entering] += direction * step;
                    int b = this.basis[leaving];
                    this.value[b] = leavingToUpper ? this.upper[b] : this.lower[b];
                    this.Pivot(leaving, entering);
                    this.beta[leaving] = this.value[entering];
                }

                if (step <= TieTolerance)
                {
                    degenerateSteps++;
                    bland = bland || degenerateSteps >= DegenerateStepsBeforeBland;
                }
                else
                {
                    degenerateSteps = 0;
                    bland = false;
                }
            }
            return Outcome.IterationLimit;
        }

        /// <summary>
        /// Fills reducedCost for every column and returns the optimality tolerance, relative to
        /// the largest cost (the relaxation puts weights up to 1e9 next to prices near 1).
        /// </summary>
        private double ComputeReducedCosts(double[] cost)
        {
            for (int k = 0; k < this.value.Length; k++)
            {
                double d = cost[k];
                for (int i = 0; i < this.m; i++)
                {
                    double alpha = this.tableau[i][k];
                    if (alpha != 0)
                    {
                        d -= cost[this.basis[i]] * alpha;
                    }
                }
                this.reducedCost[k] = d;
            }
            return 1e-9 * Math.Max(1, cost.Max(x => Math.Abs(x)));
        }

        private double ArtificialSum()
        {
            double sum = 0;
            for (int i = 0; i < this.m; i++)
            {
                if (this.basis[i] >= this.n + this.m)
                {
                    sum += Math.Max(this.beta[i], 0);
                }
            }
            return sum;
        }

        /// <summary>
        /// Fixes every artificial at 0 and pivots the ones still basic out of the basis where the
        /// row allows it; a row where none can leave is redundant and keeps its artificial at 0.
        /// </summary>
        private void RetireArtificials()
        {
            for (int i = 0; i < this.m; i++)
            {
                this.upper[this.n + this.m + i] = 0;
            }
            for (int i = 0; i < this.m; i++)
            {
                int artificial = this.basis[i];
                if (artificial < this.n + this.m)
                {
                    continue;
                }
                int entering = -1;
                for (int k = 0; k < this.n + this.m; k++)
                {
                    if (this.rowOfColumn[k] < 0 && Math.Abs(this.tableau[i][k]) > PivotTolerance
                        && (entering < 0 || Math.Abs(this.tableau[i][k]) > Math.Abs(this.tableau[i][entering])))
                    {
                        entering = k;
                    }
                }
                if (entering >= 0)
                {
                    this.value[artificial] = 0;
                    this.Pivot(i, entering);
                    this.beta[i] = this.value[entering];
                }
                else
                {
                    this.beta[i] = 0;
                }
            }
        }

        private void Pivot(int row, int column)
        {
            double[] pivotRow = this.tableau[row];
            double pivot = pivotRow[column];
            for (int k = 0; k < pivotRow.Length; k++)
            {
                pivotRow[k] /= pivot;
            }
            pivotRow[column] = 1;
            for (int i = 0; i < this.m; i++)
            {
                double factor = this.tableau[i][column];
                if (i == row || factor == 0)
                {
                    continue;
                }
                double[] current = this.tableau[i];
                for (int k = 0; k < current.Length; k++)
                {
                    current[k] -= factor * pivotRow[k];
                }
                current[column] = 0;
            }
            this.rowOfColumn[this.basis[row]] = -1;
            this.basis[row] = column;
            this.rowOfColumn[column] = row;
        }
    }
}
