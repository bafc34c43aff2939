/*
 * Wraps Nutrient models in NutrientDTO objects that carry the profile and formulation. For an
 * optimized formulation it snaps a result that overshoots a bound by at most 0.00001 back onto
 * that bound, writing to the nutrient model itself rather than the DTO. The collection overload
 * does this for each item and returns an empty list for null.
 */
using System;
using System.Collections.Generic;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Models;
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Parsers
{
    public static class NutrientDTOParser
    {
        public static NutrientDTO Parse(Nutrient nutrient, ProfileEnum profileEnum, Formulationn formulationn)
        {
            NutrientDTO dto = new NutrientDTO();
            dto.Nutrient = nutrient;
            dto.ProfileEnum = profileEnum;
            // formulationn must not be null, because it is dereferenced here and below.
            dto.FormulationnEnum = formulationn.GetFormulationnTypeEnum();
            dto.Formulationn = formulationn;

            //Corrige problema de arrendondamento em nutrientes com valor minimo exigencia e maximo exigencia sao iguais
            //e nutriente resultante deve recebe exigencia minima ou maxima em casos onde antendimento do nutriente for > minimo ou <maximo
            if (formulationn.FormulationnStatusType == FormulationnStatusTypeEnum.Optmized)
            {
                // When Min equals Max, including when both are null, no snapping takes place.
                if (nutrient.Min != nutrient.Max)
                {
                    if (nutrient.Max != null)
                    {
                        // With Max 2.5, a Result of 2.500004 becomes 2.5, while 2.6 stays as it
                        // is; the Min branch mirrors this from below.
                        if (nutrient.Result > nutrient.Max && Math.Abs(nutrient.Max.Value - nutrient.Result) <= 0.00001)
                        {
                            nutrient.Result = nutrient.Max.Value;
                        }
                    }

                    if (nutrient.Min != null)
                    {
                        if (nutrient.Result < nutrient.Min && Math.Abs(nutrient.Min.Value - nutrient.Result) <= 0.00001)
                        {
                            nutrient.Result = nutrient.Min.Value;
                        }
                    }
                }
            }

            return dto;
        }

        public static ICollection<NutrientDTO> Parse(ICollection<Nutrient> list, ProfileEnum profileEnum, Formulationn formulationn)
        {
            ICollection<NutrientDTO> lstDto = new List<NutrientDTO>();

            if (list != null)
            {
                foreach (Nutrient item in list)
                {
                    NutrientDTO dto = Parse(item, profileEnum, formulationn);
                    lstDto.Add(dto);
                }
            }

            return lstDto;
        }
    }
}
