/*
 * Builds MixerFoodDTO rows that show which mixer a food goes into and its quantity for the given
 * formulation. ParseBlend reuses Parse for a food inside a blend, then locks the row and ties it
 * to the blend. The collection overload parses each food in order and returns an empty list for
 * null.
 */
using System.Collections.Generic;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Enums;
using TELRAVIK.Infrastructure.Enum;

namespace TELRAVIK.Domain.Parsers
{
    public class MixerFoodDTOParser
    {
        public static MixerFoodDTO Parse(Food food, Formulationn formulationn)
        {
            MixerFoodDTO dto = new MixerFoodDTO(food);

            if (food.Mixer == null)
            {
                dto.MixerColor = EnumUtil.GetDescription<MixerColorEnum>(MixerColorEnum.No_Mixer);
                dto.CanDelete = false;
            }
            else if (food.Mixer.Order >= 1 && food.Mixer.Order <= 3)
            {
                dto.MixerColor = EnumUtil.GetDescription<MixerColorEnum>((MixerColorEnum)food.Mixer.Order);
                dto.CanDelete = true;
            }

            // This writes an empty MixerAdjust attribute into the food model itself, so parsing
            // changes the model.
            if (!food.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.MixerAdjust))
            {
                food.FoodAttribute[FoodAttributeTypeEnum.MixerAdjust] = new FoodAttribute();
            }
            // Which attribute is read depends on the formulation, through
            // Mixer.GetFoodAttributeTypeEnum.
            dto.NaturalMatterText = food.FoodAttribute[Mixer.GetFoodAttributeTypeEnum(formulationn)].QuantityText;
            dto.CanAddMixer = true;
            dto.IsReadOnly = false;

            return dto;
        }

        public static ICollection<MixerFoodDTO> Parse(ICollection<Food> list, Formulationn formulationn)
        {
            ICollection<MixerFoodDTO> lstDto = new List<MixerFoodDTO>();

            if (list != null)
            {
                foreach (Food item in list)
                {
                    MixerFoodDTO dto = Parse(item, formulationn);

                    lstDto.Add(dto);
                }
            }

            return lstDto;
        }

        public static MixerFoodDTO ParseBlend(Blend blend, Food food, Formulationn formulationn)
        {
            MixerFoodDTO dto = Parse(food, formulationn);

            dto.CanDelete = false;
            dto.CanAddMixer = false;
            dto.Blend = blend;
            dto.IsReadOnly = true;

            return dto;
        }
    }
}
