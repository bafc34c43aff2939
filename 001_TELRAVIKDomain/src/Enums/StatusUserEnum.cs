/*
 * User activity states with Portuguese display descriptions and Default at zero.
 */
using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    public enum StatusUserEnum
    {
        [Description("Default")]
        Default = 0,
        [Description("Ativo")]
        Active,
        [Description("Inativo")]
        Inactive
    }
}
