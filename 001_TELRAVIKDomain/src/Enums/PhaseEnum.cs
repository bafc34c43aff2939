/*
 * Feeding phases in order (adaptation, growth, termination) after a zero Default, each with a
 * Portuguese display description.
 */
using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    public enum PhaseEnum
    {
        [Description("Default")]
        Default = 0,
        [Description("Adaptação")]
        Adaptation,
        [Description("Crescimento")]
        Growth,
        [Description("Terminação")]
        Termination
    }
}
