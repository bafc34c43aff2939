/*
 * Names SQL Server error number 2627, primary key constraint violation, for comparison.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum SQLServerErrorEnum
    {
        ViolationOfPrimaryKeyConstraint = 2627
    }
}
