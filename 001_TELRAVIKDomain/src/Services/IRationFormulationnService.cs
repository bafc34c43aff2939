/*
 * Declares ration formulation management: create, update, delete by id, search, and Formulate with
 * clearMixer and isValidated flags, like the diet service without GetPotentialAverageGain.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;
    public interface IRationFormulationnService
    {
        void Create(RationFormulationn rationFormulationn);

        void Update(RationFormulationn rationFormulationn);

        void Delete(int id);

        ICollection<RationFormulationn> List(string search);

        void Formulate(RationFormulationn rationFormulationn, bool clearMixer, bool isValidated);
    }
}
