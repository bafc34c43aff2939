using System.ComponentModel;

namespace TELRAVIK.Domain.Enums
{
    /// <summary>
    /// Descriptions hold ARGB hex colours, not labels. Mixer_1 to Mixer_3 are implicitly numbered 1
    /// to 3.
    /// </summary>
    public enum MixerColorEnum
    {
        /// <summary>
        /// No Mixer
        /// </summary>
        [Description("#FF878787")]
        No_Mixer = 0,
        /// <summary>
        /// Mixer 1
        /// </summary>
        [Description("#FF37B6D6")]
        Mixer_1,
        /// <summary>
        /// Mixer 2
        /// </summary>
        [Description("#FFE18226")]
        Mixer_2,
        /// <summary>
        /// Mixer 3
        /// </summary>
        [Description("#FFB0208F")]
        Mixer_3
    }
}
