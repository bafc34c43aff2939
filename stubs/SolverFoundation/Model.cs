// Stand-in for Microsoft Solver Foundation (no package registry serves it). It holds only the
// types and members OptimizationService calls, written from those calls (see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SolverFoundation.Services
{
    /// <summary>
    /// The set of values a decision may take: a closed real interval.
    /// </summary>
    public sealed class Domain
    {
        private Domain(double lowerBound, double upperBound)
        {
            this.LowerBound = lowerBound;
            this.UpperBound = upperBound;
        }

        internal double LowerBound { get; private set; }

        internal double UpperBound { get; private set; }

        /// <summary>
        /// Real values from 0 up, with no upper end.
        /// </summary>
        public static Domain RealNonnegative
        {
            get { return new Domain(0, double.PositiveInfinity); }
        }

        public static Domain RealRange(Rational lowerBound, Rational upperBound)
        {
            if (lowerBound.IsInfinite || double.IsNaN(lowerBound.ToDouble()) || double.IsNaN(upperBound.ToDouble()) || upperBound.ToDouble() < lowerBound.ToDouble())
            {
                throw new ArgumentException(string.Format("Invalid range [{0}, {1}].", lowerBound.ToDouble(), upperBound.ToDouble()));
            }
            return new Domain(lowerBound.ToDouble(), upperBound.ToDouble());
        }
    }

    /// <summary>
    /// A scalar decision variable. Its value is known after the model it belongs to is solved.
    /// </summary>
    public sealed class Decision
    {
        public Decision(Domain domain, string name)
        {
            if (domain == null)
            {
                throw new ArgumentNullException("domain");
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A decision needs a name.", "name");
            }
            this.Domain = domain;
            this.Name = name;
        }

        public string Name { get; private set; }

        internal Domain Domain { get; private set; }

        internal Model Model { get; set; }

        /// <summary>
        /// A hint: the simplex starts this decision at the bound of its domain nearest to it.
        /// </summary>
        internal double? InitialValue { get; private set; }

        internal double? Value { get; set; }

        public void SetInitialValue(Rational value, params object[] indexes)
        {
            CheckScalar(indexes);
            this.InitialValue = value.ToDouble();
        }

        public double GetDouble(params object[] indexes)
        {
            CheckScalar(indexes);
            if (this.Value == null)
            {
                throw new InvalidOperationException(string.Format("Decision '{0}' has no value: its model has not been solved.", this.Name));
            }
            return this.Value.Value;
        }

        private static void CheckScalar(object[] indexes)
        {
            if (indexes != null && indexes.Length > 0)
            {
                throw new ArgumentException("Only scalar decisions are supported: no index may be given.", "indexes");
            }
        }
    }

    /// <summary>
    /// A linear relation between decisions, kept with the text it was written as.
    /// </summary>
    public sealed class Constraint
    {
        internal Constraint(string name, string expression, LinearRow row)
        {
            this.Name = name;
            this.Expression = expression;
            this.Row = row;
        }

        public string Name { get; private set; }

        public string Expression { get; private set; }

        internal LinearRow Row { get; private set; }
    }

    public enum GoalKind
    {
        Minimize,
        Maximize
    }

    /// <summary>
    /// A linear expression to minimise or maximise, kept with the text it was written as.
    /// </summary>
    public sealed class Goal
    {
        internal Goal(string name, GoalKind kind, string expression, LinearTerm term)
        {
            this.Name = name;
            this.Kind = kind;
            this.Expression = expression;
            this.Term = term;
        }

        public string Name { get; private set; }

        public string Expression { get; private set; }

        internal GoalKind Kind { get; private set; }

        internal LinearTerm Term { get; private set; }
    }

    /// <summary>
    /// Decisions, constraints and goals of one problem. Expressions are parsed when they are added,
    /// so every name they use must already be a decision of this model.
    /// </summary>
    public sealed class Model
    {
        private readonly List<Decision> decisions = new List<Decision>();
        private readonly List<Constraint> constraints = new List<Constraint>();
        private readonly List<Goal> goals = new List<Goal>();

        internal Model()
        {
        }

        public IEnumerable<Decision> Decisions
        {
            get { return this.decisions.AsReadOnly(); }
        }

        public IEnumerable<Constraint> Constraints
        {
            get { return this.constraints.AsReadOnly(); }
        }

        public IEnumerable<Goal> Goals
        {
            get { return this.goals.AsReadOnly(); }
        }

        public void AddDecisions(params Decision[] decisions)
        {
            foreach (Decision decision in decisions)
            {
                this.AddDecision(decision);
            }
        }

        public void AddDecision(Decision decision)
        {
            if (decision == null)
            {
                throw new ArgumentNullException("decision");
            }
            if (decision.Model != null)
            {
                throw new InvalidOperationException(string.Format("Decision '{0}' already belongs to a model.", decision.Name));
            }
            this.CheckNewName(decision.Name);
            decision.Model = this;
            this.decisions.Add(decision);
        }

        public Constraint AddConstraint(string name, string expression)
        {
            this.CheckNewName(name);
            LinearRow row = new LinearExpressionParser(expression, this.decisions).ParseRelation();
            Constraint constraint = new Constraint(name, expression, row);
            this.constraints.Add(constraint);
            return constraint;
        }

        public void RemoveConstraint(Constraint constraint)
        {
            if (!this.constraints.Remove(constraint))
            {
                throw new InvalidOperationException("The constraint is not part of this model.");
            }
        }

        public Goal AddGoal(string name, GoalKind goalKind, string expression)
        {
            this.CheckNewName(name);
            LinearTerm term = new LinearExpressionParser(expression, this.decisions).ParseTerm();
            Goal goal = new Goal(name, goalKind, expression, term);
            this.goals.Add(goal);
            return goal;
        }

        public void RemoveGoal(Goal goal)
        {
            if (!this.goals.Remove(goal))
            {
                throw new InvalidOperationException("The goal is not part of this model.");
            }
        }

        internal void Detach()
        {
            foreach (Decision decision in this.decisions)
            {
                decision.Model = null;
            }
        }

        private void CheckNewName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("A model element needs a name.", "name");
            }
            if (this.decisions.Any(d => d.Name == name) || this.constraints.Any(c => c.Name == name) || this.goals.Any(g => g.Name == name))
            {
                throw new InvalidOperationException(string.Format("The model already has an element named '{0}'.", name));
            }
        }
    }
}
