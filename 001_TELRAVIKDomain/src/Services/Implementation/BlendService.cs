/*
 * Saves and deletes blends, which belong to a formulation. Create validates the blend, converts it
 * with ToFood, strips mixer data from each food and clears the formulation's MixerIsOnReport flag
 * before storing it. Repository failures become ServiceException.
 */
using TELRAVIK.Domain.Exceptions;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Repository;
using Resources.Languages;
using System.Linq;
using TELRAVIK.Domain.Enums;
using System.Collections.Generic;
using System;

namespace TELRAVIK.Domain.Services.Implementation
{
	public class BlendService : ServiceBase, IBlendService
	{
		private readonly IBlendRepository _blendRepository;
        public BlendService(IBlendRepository blendRepository)
		{
			_blendRepository = blendRepository;
		}

		public void Create(Blend blend)
		{
			ValidateSave(blend);
			// ToFood runs after validation, so Food holds at least one entry; the loop drops the
			// mixer link and four mixer-related attributes from every food.
			blend.ToFood();
			foreach (var item in blend.Food.Values)
			{
				item.Mixer = null;
				item.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerPercent);
				item.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerMN);
				item.FoodAttribute.Remove(FoodAttributeTypeEnum.MixerAdjust);
				item.FoodAttribute.Remove(FoodAttributeTypeEnum.FormulationnAdjustMN);
			}
			blend.Formulationn.MixerIsOnReport = false;
			try
			{
				_blendRepository.Create(blend);
			}
			catch (RepositoryException e)
			{
				throw new ServiceException(e.Message, e);
			}
		}

        public void Delete(Blend blend)
        {
            try
            {
                // The model's own Delete runs before the repository delete; only repository
                // failures are wrapped.
                blend.Delete();
                _blendRepository.Delete(blend);
            }
            catch (RepositoryException e)
            {
                throw new ServiceException(e.Message, e);
            }
        }

        private void ValidateSave(Blend blend)
		{
			if (blend == null || blend.Food == null || blend.Food.Count == 0)
			{
				throw new ValidationException(StringsWords.RequiredBlendFood);
			}

			if (blend.Formulationn == null)
			{
				throw new ValidationException(StringsWords.RequiredBlendFormualation);
			}

			if (string.IsNullOrWhiteSpace(blend.Name))
			{
				throw new ValidationException(StringsWords.RequiredBlendName);
			}

			// The trimmed name is written back before the length and uniqueness checks, so " Mix "
			// is stored and compared as "Mix".
			blend.Name = blend.Name.Trim();

			if (blend.Name.Length > 50)
			{
				throw new ValidationException(StringsWords.ValidSizeName, "blend.Name");
			}

			// Names must be unique within the formulation, ignoring case: "Mix" clashes with an
			// existing "MIX".
			if (_blendRepository.GetAllByFormulationnId(blend.Formulationn.Id).Where(f => f.Name.ToLower() == blend.Name.ToLower()).SingleOrDefault() != null)
			{
				throw new ValidationException(StringsWords.BlendNameUsed);
			}

 		}
	}
}
