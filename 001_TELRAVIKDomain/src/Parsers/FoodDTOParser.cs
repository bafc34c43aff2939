/*
 * Turns Food models into FoodDTO view objects for a given profile and formulation. The single-item
 * Parse wraps each food attribute in a FoodAttributeDTO and decides which inputs are read-only.
 * For a Blend it recurses into the components, links each one back through BlendParent, and picks
 * the component with the largest BlendPercent as MajorFoodBlend. The collection overloads call it
 * for each item in input order and return an empty list for null input; one of them also stamps a
 * shared consumption value on every result.
 */
using TELRAVIK.Domain.Models;
using System.Collections.Generic;
using TELRAVIK.Domain.DTO;
using Resources.Languages;
using TELRAVIK.Infrastructure;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Parsers
{
    public static class FoodDTOParser
    {
        /// <summary>
        /// isAssociatedToBlend is true only on the recursive calls for blend components. It hides
        /// the checkbox and locks the component's attribute inputs.
        /// </summary>
        public static FoodDTO Parse(Food food, ProfileEnum profileEnum , FormulationnEnum formulationnEnum, bool isAssociatedToBlend = false)
        {
            FoodDTO dto = new FoodDTO();
            dto.Food = food;
            dto.ProfileEnum = profileEnum;
            dto.FormulationnEnum = formulationnEnum;
            dto.FoodAttribute = new Dictionary<FoodAttributeTypeEnum, FoodAttributeDTO>();
            dto.ShowCheckbox = !isAssociatedToBlend;

            //Primeiro carrega os atributos do ingrediente
            foreach (var item in food.FoodAttribute)
            {
                FoodAttribute foodAttribute = item.Value;
                FoodAttributeTypeEnum foodAttributeTypeEnum = item.Key;
                // The attribute DTO receives the parent dto, which at this point already carries
                // the food, profile, formulation and checkbox settings.
                FoodAttributeDTO foodAttributeDto = new FoodAttributeDTO(dto, foodAttribute);
                dto.FoodAttribute.Add(foodAttributeTypeEnum, foodAttributeDto);

                // A Blend's own attributes are locked except the seven listed inclusion and matter
                // limits. For example, a top-level Blend keeps RationPercent editable, while the
                // same attribute on a component (isAssociatedToBlend true) is read-only.
                if (food is Blend && foodAttributeTypeEnum != FoodAttributeTypeEnum.DryMatterFormulationn
                    && foodAttributeTypeEnum != FoodAttributeTypeEnum.SupplementPercent && foodAttributeTypeEnum !=FoodAttributeTypeEnum.RationPercent
                    && foodAttributeTypeEnum != FoodAttributeTypeEnum.DryMatterMin && foodAttributeTypeEnum != FoodAttributeTypeEnum.DryMatterMax
                    && foodAttributeTypeEnum != FoodAttributeTypeEnum.NaturalMatterMax && foodAttributeTypeEnum != FoodAttributeTypeEnum.NaturalMatterMin)
                {
                    foodAttributeDto.InputReadOnly = true;
                }
                else
                { 
                    //Se está associado a um blend, não permite a edição destes valores.
                    foodAttributeDto.InputReadOnly = isAssociatedToBlend;
                }
            }

            // Runs after the loop, so the attribute map is complete when colors are updated.
            dto.UpdateColors();

            //Se for um blend, reserva o espaco na lista
            if (food != null && food is Blend && ((Blend)food).Food != null)
            {
                dto.FoodBlend = new List<FoodDTO>();

                foreach (var foodBlend in ((Blend)food).Food)
                {
                    FoodDTO blendDTO = Parse(foodBlend.Value, profileEnum, formulationnEnum, true);
                    blendDTO.BlendParent = dto;
                    //Verifica se o ingrediente foi associado ao blend
                    if (blendDTO.FoodAttribute != null && blendDTO.FoodAttribute.ContainsKey(FoodAttributeTypeEnum.BlendPercent) &&
                        blendDTO.FoodAttribute[FoodAttributeTypeEnum.BlendPercent].FoodAttribute != null && blendDTO.Food != null)
                    {
                        if (dto.MajorFoodBlend == null)
                        {
                            dto.MajorFoodBlend = blendDTO;
                            blendDTO.IsMajorFoodBlend = true;
                        }
                        else
                        {
                            //Se a quantidade do ingrediente atual for superior ao MajorFoodBlend, troca-se o MajorFoodBlend
                            blendDTO.IsMajorFoodBlend = false;
                            double? majorValue = dto.MajorFoodBlend.FoodAttribute[FoodAttributeTypeEnum.BlendPercent].FoodAttribute.Quantity;
                            double? currentValue = blendDTO.FoodAttribute[FoodAttributeTypeEnum.BlendPercent].FoodAttribute.Quantity;
                            // The largest BlendPercent wins and ties keep the earlier component:
                            // with quantities 30, 50, 20 the major moves from the first to the
                            // second and stays there. A null quantity never wins, and a major with
                            // a null quantity is never replaced, because lifted comparisons with
                            // null are false.
                            if (currentValue > majorValue)
                            {
                                dto.MajorFoodBlend = blendDTO;
                                blendDTO.IsMajorFoodBlend = true;
                            }
                        }
                    }
                    dto.FoodBlend.Add(blendDTO);
                }
            }

            return dto;
        }

        public static ICollection<FoodDTO> Parse(ICollection<Food> food, ProfileEnum profileEnum, FormulationnEnum formulationnEnum)
        {
            ICollection<FoodDTO> lstDto = new List<FoodDTO>();

            if(food != null)
            {
                foreach (Food item in food)
                {
                    lstDto.Add(Parse(item, profileEnum, formulationnEnum));
                }
            }

            return lstDto;
        }

        public static ICollection<FoodDTO> Parse(ICollection<Food> food, ProfileEnum profileEnum, FormulationnEnum formulationnEnum, double? consumption)
        {
            ICollection<FoodDTO> lstDto = new List<FoodDTO>();

            if(food != null)
            {
                foreach (Food item in food)
                {
                    FoodDTO dto = Parse(item, profileEnum, formulationnEnum);
                    if (consumption.HasValue)
                    {
                        // Applied to each DTO after parsing; with a null consumption the DTO's
                        // default is left unchanged.
                        dto.Consumption = (double)consumption.Value;
                    }
                    lstDto.Add(dto);
                }
            }

            return lstDto;
        }

    }
}
