/*
 * Formulation optimization state: zero is not optimized, 1 optimized, 2 error.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum FormulationnStatusTypeEnum
    {
        Not_Optmized = 0,
        Optmized = 1,
        Error = 2
    }
}
