namespace TELRAVIK.Domain.Services
{
    using TELRAVIK.Domain.DTO;
    using TELRAVIK.Domain.Models;
    using System.Collections.Generic;

    /// <summary>
    /// Mixer planning for formulations.
    /// </summary>
    public interface IMixerService
    {
        /// <summary>
        /// capacity may be null.
        /// </summary>
        void AddMixer(Formulationn formulationn, double? capacity);

        /// <summary>
        /// order sets where the food goes in the mixer.
        /// </summary>
        void AddFood(Formulationn formulationn, int order, Food food);

        void RemoveFood(Formulationn formulationn, Food food);

        /// <summary>
        /// The flags mark whether the foods or the mixer transfer changed.
        /// </summary>
        void UpdateAllMixer(Formulationn formulationn, bool changeFood = false, bool changeMixerTransfer = false);

        /// <summary>
        /// adjustFood controls whether the foods are adjusted when saving.
        /// </summary>
        void Save(Formulationn formulationn, bool adjustFood);

        void GetByFormulationnId(Formulationn formulationn);

        void DeleteMixer(Mixer mixer);

        /// <summary>
        /// Results are keyed by int.
        /// </summary>
        IDictionary<int, MixerFoodDTO> AddFoodBlend(ICollection<MixerFoodDTO> foodList, Formulationn formulationn);

        void CalcBlend(Blend blend);
    }
}
