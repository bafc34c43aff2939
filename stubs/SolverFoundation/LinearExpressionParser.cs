// Stand-in for Microsoft Solver Foundation (no package registry serves it). It holds only the
// types and members OptimizationService calls, written from those calls (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SolverFoundation.Services
{
    /// <summary>
    /// A linear expression: a coefficient per decision plus a constant.
    /// </summary>
    internal sealed class LinearTerm
    {
        public LinearTerm()
        {
            this.Coefficients = new Dictionary<Decision, double>();
        }

        public Dictionary<Decision, double> Coefficients { get; private set; }

        public double Constant { get; set; }

        public bool IsConstant
        {
            get { return this.Coefficients.Values.All(c => c == 0); }
        }

        public static LinearTerm FromConstant(double value)
        {
            return new LinearTerm { Constant = value };
        }

        public static LinearTerm FromDecision(Decision decision)
        {
            LinearTerm term = new LinearTerm();
            term.Coefficients.Add(decision, 1);
            return term;
        }

        /// <summary>
        /// this + factor * other.
        /// </summary>
        public LinearTerm AddScaled(LinearTerm other, double factor)
        {
            LinearTerm result = this.Scale(1);
            foreach (KeyValuePair<Decision, double> coefficient in other.Coefficients)
            {
                double current;
                result.Coefficients.TryGetValue(coefficient.Key, out current);
                result.Coefficients[coefficient.Key] = current + factor * coefficient.Value;
            }
            result.Constant += factor * other.Constant;
            return result;
        }

        public LinearTerm Scale(double factor)
        {
            LinearTerm result = new LinearTerm { Constant = this.Constant * factor };
            foreach (KeyValuePair<Decision, double> coefficient in this.Coefficients)
            {
                result.Coefficients.Add(coefficient.Key, coefficient.Value * factor);
            }
            return result;
        }
    }

    internal enum Relation
    {
        LessEqual,
        GreaterEqual,
        Equal
    }

    /// <summary>
    /// sum(coefficient * decision) relation Rhs, with every decision moved to the left side.
    /// </summary>
    internal sealed class LinearRow
    {
        public LinearRow(LinearTerm left, Relation relation, LinearTerm right)
        {
            LinearTerm difference = left.AddScaled(right, -1);
            this.Coefficients = difference.Coefficients.Where(c => c.Value != 0).ToDictionary(c => c.Key, c => c.Value);
            this.Relation = relation;
            this.Rhs = -difference.Constant;
        }

        public Dictionary<Decision, double> Coefficients { get; private set; }

        public Relation Relation { get; private set; }

        public double Rhs { get; private set; }
    }

    /// <summary>
    /// Reads the model text: numbers (invariant format, exponent allowed), decision names, unary
    /// and binary + - * /, parentheses and at most one relation (&gt;=, &lt;=, ==). A product or
    /// quotient must have a constant on one side (on the right for a quotient), so the result
    /// stays linear.
    /// </summary>
    internal sealed class LinearExpressionParser
    {
        private readonly string text;
        private readonly Dictionary<string, Decision> decisions;
        private int position;

        public LinearExpressionParser(string text, IEnumerable<Decision> decisions)
        {
            this.text = text ?? string.Empty;
            this.decisions = decisions.ToDictionary(d => d.Name);
        }

        /// <summary>
        /// An empty text is the constant 0 (a goal with no terms).
        /// </summary>
        public LinearTerm ParseTerm()
        {
            this.SkipSpaces();
            if (this.AtEnd())
            {
                return LinearTerm.FromConstant(0);
            }
            LinearTerm term = this.ParseSum();
            this.ExpectEnd();
            return term;
        }

        public LinearRow ParseRelation()
        {
            LinearTerm left = this.ParseSum();
            Relation? relation = this.ReadRelation();
            if (relation == null)
            {
                throw this.Error("a relation (>=, <= or ==) was expected");
            }
            LinearTerm right = this.ParseSum();
            this.ExpectEnd();
            return new LinearRow(left, relation.Value, right);
        }

        private LinearTerm ParseSum()
        {
            LinearTerm result = this.ParseProduct();
            while (true)
            {
                this.SkipSpaces();
                if (this.Peek() == '+' || this.Peek() == '-')
                {
                    double sign = this.text[this.position++] == '+' ? 1 : -1;
                    result = result.AddScaled(this.ParseProduct(), sign);
                }
                else
                {
                    return result;
                }
            }
        }

        private LinearTerm ParseProduct()
        {
            LinearTerm result = this.ParseUnary();
            while (true)
            {
                this.SkipSpaces();
                char op = this.Peek();
                if (op != '*' && op != '/')
                {
                    return result;
                }
                this.position++;
                LinearTerm operand = this.ParseUnary();
                if (op == '/')
                {
                    if (!operand.IsConstant || operand.Constant == 0)
                    {
                        throw this.Error("a division needs a non-zero constant divisor");
                    }
                    result = result.Scale(1 / operand.Constant);
                }
                else if (operand.IsConstant)
                {
                    result = result.Scale(operand.Constant);
                }
                else if (result.IsConstant)
                {
                    result = operand.Scale(result.Constant);
                }
                else
                {
                    // Solver Foundation itself can build a product of two decisions as a quadratic
                    // or nonlinear term. This stub reads only linear text, so such a product ends
                    // here in a FormatException instead.
                    throw this.Error("a product of two decisions is not linear");
                }
            }
        }

        private LinearTerm ParseUnary()
        {
            this.SkipSpaces();
            if (this.Peek() == '+')
            {
                this.position++;
                return this.ParseUnary();
            }
            if (this.Peek() == '-')
            {
                this.position++;
                return this.ParseUnary().Scale(-1);
            }
            return this.ParsePrimary();
        }

        private LinearTerm ParsePrimary()
        {
            this.SkipSpaces();
            char c = this.Peek();
            if (c == '(')
            {
                this.position++;
                LinearTerm inner = this.ParseSum();
                this.SkipSpaces();
                if (this.Peek() != ')')
                {
                    throw this.Error("')' was expected");
                }
                this.position++;
                return inner;
            }
            if (char.IsDigit(c) || c == '.')
            {
                return LinearTerm.FromConstant(this.ReadNumber());
            }
            if (char.IsLetter(c) || c == '_')
            {
                int start = this.position;
                while (!this.AtEnd() && (char.IsLetterOrDigit(this.Peek()) || this.Peek() == '_'))
                {
                    this.position++;
                }
                string name = this.text.Substring(start, this.position - start);
                Decision decision;
                if (!this.decisions.TryGetValue(name, out decision))
                {
                    throw this.Error(string.Format("'{0}' is not a decision of the model", name));
                }
                return LinearTerm.FromDecision(decision);
            }
            throw this.Error(this.AtEnd() ? "the expression ends too early" : string.Format("unexpected '{0}'", c));
        }

        private double ReadNumber()
        {
            int start = this.position;
            while (!this.AtEnd() && (char.IsDigit(this.Peek()) || this.Peek() == '.'))
            {
                this.position++;
            }
            if (this.Peek() == 'e' || this.Peek() == 'E')
            {
                int exponent = this.position + 1;
                if (exponent < this.text.Length && (this.text[exponent] == '+' || this.text[exponent] == '-'))
                {
                    exponent++;
                }
                if (exponent < this.text.Length && char.IsDigit(this.text[exponent]))
                {
                    this.position = exponent;
                    while (!this.AtEnd() && char.IsDigit(this.Peek()))
                    {
                        this.position++;
                    }
                }
            }
            string number = this.text.Substring(start, this.position - start);
            double value;
            if (!double.TryParse(number, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out value))
            {
                throw this.Error(string.Format("'{0}' is not a number", number));
            }
            return value;
        }

        private Relation? ReadRelation()
        {
            this.SkipSpaces();
            if (this.position + 1 < this.text.Length && this.text[this.position + 1] == '=')
            {
                switch (this.text[this.position])
                {
                    case '>':
                        this.position += 2;
                        return Relation.GreaterEqual;
                    case '<':
                        this.position += 2;
                        return Relation.LessEqual;
                    case '=':
                        this.position += 2;
                        return Relation.Equal;
                }
            }
            return null;
        }

        private void ExpectEnd()
        {
            this.SkipSpaces();
            if (!this.AtEnd())
            {
                throw this.Error(string.Format("unexpected '{0}'", this.Peek()));
            }
        }

        private void SkipSpaces()
        {
            while (!this.AtEnd() && char.IsWhiteSpace(this.Peek()))
            {
                this.position++;
            }
        }

        private bool AtEnd()
        {
            return this.position >= this.text.Length;
        }

        private char Peek()
        {
            return this.AtEnd() ? '\0' : this.text[this.position];
        }

        private FormatException Error(string reason)
        {
            return new FormatException(string.Format("Cannot read \"{0}\" at position {1}: {2}.", this.text, this.position, reason));
        }
    }
}
