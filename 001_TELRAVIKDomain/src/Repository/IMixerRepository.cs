using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Repository
{
    /// <summary>
    /// Loads and persists the mixers belonging to a formulation, keyed by mixer order.
    /// </summary>
    public interface IMixerRepository
    {
        IDictionary<int, Mixer> GetByFormulationnId(Formulationn formulationn);
        void Create(Formulationn formulationn);
    }
}
