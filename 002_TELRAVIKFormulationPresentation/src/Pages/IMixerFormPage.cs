/*
 * Mixer form contract: set the Formulationn, then add a mixer with a nullable capacity.
 */
using TELRAVIK.Domain.Models;

namespace TELRAVIK.Formulation.Presentation.Pages
{
    public interface IMixerFormPage
    {
        void SetFormulationn(Formulationn formulationn);
        void AddMixer(double? capacity);
    }
}
