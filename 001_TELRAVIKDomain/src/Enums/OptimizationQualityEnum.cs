/*
 * Solver result qualities with explicit values 0 to 7, with Optimal at zero rather than a default.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum OptimizationQualityEnum
    {
        Optimal = 0,
        Feasible = 1,
        Infeasible = 2,
        Unbounded = 3,
        InfeasibleOrUnbounded = 4,
        Unknown = 5,
        LocalOptimal = 6,
        LocalInfeasible = 7
    }
}
