using TELRAVIK.Domain.Models;
using System.ComponentModel;

namespace TELRAVIK.Domain.DTO
{
    /// <summary>
    /// Grid row of one mixer. Foreground and Background are ARGB colour texts set by the parser
    /// and the mixer page; UpdateColor tells the grid they changed.
    /// </summary>
    public class MixerDTO : INotifyPropertyChanged
    {
        public MixerDTO(Mixer mixer)
        {
            Mixer = mixer;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Mixer Mixer { get; }
        public string Name { get; set; }
        public string Foreground { get; set; }
        public string Background { get; set; }

        /// <summary>
        /// Only the last mixer can be deleted.
        /// </summary>
        public bool CanDelete { get; set; }

        public void UpdateColor()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Foreground)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Background)));
        }
    }
}
