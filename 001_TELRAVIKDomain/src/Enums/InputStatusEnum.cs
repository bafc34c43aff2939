/*
 * Input validation states; Default is zero and NoError is 3.
 */
namespace TELRAVIK.Domain.Enums
{
    public enum InputStatusEnum
    {
        Default = 0,
        Alert = 1,
        Error = 2,
        NoError = 3
    }
}
