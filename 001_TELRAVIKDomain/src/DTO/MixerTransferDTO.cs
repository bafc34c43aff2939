using TELRAVIK.Domain.Models;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Transfer of material from one mixer to the next (1 to 2, 2 to 3).
    /// </summary>
    public class MixerTransferDTO
    {
        public MixerTransferDTO(Mixer mixerFrom, Mixer mixerTo)
        {
            MixerFrom = mixerFrom;
            MixerTo = mixerTo;
        }

        public Mixer MixerFrom { get; }
        public Mixer MixerTo { get; }
        public string NameFrom { get; set; }
        public string NameTo { get; set; }
        public string ColorFrom { get; set; }
        public string ColorTo { get; set; }
    }
}
