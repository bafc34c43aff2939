using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Services
{
    /// <summary>
    /// Contract for managing up to three ordered mixers on a formulation, assigning foods and
    /// blends to them, computing transfers between consecutive mixers, and saving the mixer
    /// results.
    /// </summary>
    public interface IMixerService
    {
        void AddMixer(Formulationn formulationn, double? capacity);

        IDictionary<int, MixerFoodDTO> AddFoodBlend(ICollection<MixerFoodDTO> foodList, Formulationn formulationn);

        void UpdateAllMixer(Formulationn formulationn, bool changeFood = false, bool changeMixerTransfer = false);

        void RemoveFood(Formulationn formulationn, Food food);

        void AddFood(Formulationn formulationn, int order, Food food);

        void GetByFormulationnId(Formulationn formulationn);

        void DeleteMixer(Mixer mixer);

        void CalcMixerTransfer(Formulationn formulationn, bool changeMixerTransfer = false);

        /// <summary>
        /// When adjustFood is true, the formulation's food quantities are rewritten from the
        /// mixer-adjusted values before persisting.
        /// </summary>
        void Save(Formulationn formulationn, bool adjustFood);

        void CalcBlend(Blend blend);
    }
}
