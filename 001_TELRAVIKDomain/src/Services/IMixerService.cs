using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Models;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Services
{
    /// <summary>
    /// Contract for managing up to three ordered mixers on a formulation, assigning foods and
    /// blends to them, computing transfers between consecutive mixers, and saving the mixer
    /// results.
    /// Mixer planning for formulations.
    /// </summary>
    public interface IMixerService
    {
        /// <summary>
        /// capacity may be null.
        /// </summary>
        void AddMixer(Formulationn formulationn, double? capacity);

        /// <summary>
        /// Results are keyed by int.
        /// </summary>
        IDictionary<int, MixerFoodDTO> AddFoodBlend(ICollection<MixerFoodDTO> foodList, Formulationn formulationn);

        /// <summary>
        /// The flags mark whether the foods or the mixer transfer changed.
        /// </summary>
        void UpdateAllMixer(Formulationn formulationn, bool changeFood = false, bool changeMixerTransfer = false);

        void RemoveFood(Formulationn formulationn, Food food);

        /// <summary>
        /// order sets where the food goes in the mixer.
        /// </summary>
        void AddFood(Formulationn formulationn, int order, Food food);

        void GetByFormulationnId(Formulationn formulationn);

        void DeleteMixer(Mixer mixer);

        void CalcMixerTransfer(Formulationn formulationn, bool changeMixerTransfer = false);

        /// <summary>
        /// When adjustFood is true, the formulation's food quantities are rewritten from the
        /// mixer-adjusted values before persisting.
        /// adjustFood controls whether the foods are adjusted when saving.
        /// </summary>
        void Save(Formulationn formulationn, bool adjustFood);

        void CalcBlend(Blend blend);
    }
}
