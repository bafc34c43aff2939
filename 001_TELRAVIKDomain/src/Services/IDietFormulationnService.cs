/*
 * Declares diet formulation management: create, update, delete by id, search, Formulate with
 * clearMixer and isValidated flags, and GetPotentialAverageGain returning a double.
 */
namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.Models;
    using System;
    using System.Collections.Generic;
    public interface IDietFormulationnService
    {
        void Create(DietFormulationn dietFormulationn);

        void Update(DietFormulationn dietFormulationn);

        void Delete(int id);

        ICollection<DietFormulationn> List(String search);

        void Formulate(DietFormulationn dietFormulationn, bool clearMixer, bool isValidated);

        double GetPotentialAverageGain(DietFormulationn dietFormulationn);
    }
}
