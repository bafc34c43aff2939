// Stand-in for Microsoft Solver Foundation (no package registry serves it). It holds only the
// types and members OptimizationService calls, written from those calls (see README).
using System;

namespace Microsoft.SolverFoundation.Services
{
    /// <summary>
    /// A number passed to or returned by the solver. This stand-in keeps it as a double; an
    /// infinite value marks an open end of a sensitivity range.
    /// </summary>
    public struct Rational
    {
        private readonly double value;

        internal Rational(double value)
        {
            this.value = value;
        }

        public bool IsInfinite
        {
            get { return double.IsInfinity(this.value); }
        }

        public double ToDouble()
        {
            return this.value;
        }

        public static implicit operator Rational(int value)
        {
            return new Rational(value);
        }
    }
}
