/*
 * Builds MixerDTO display objects from Mixer models. Each is named with the localized mixer word
 * and its Order, and colored by whether a capacity is set. The collection overload sorts by Order
 * and marks only the last, highest-order mixer as deletable.
 */
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure;
using TELRAVIK.Infrastructure.Enum;
using TELRAVIK.Domain.Enums;
using Resources.Languages;

namespace TELRAVIK.Domain.Parsers
{
    public class MixerDTOParser
    {
        public static MixerDTO Parse(Mixer mixer)
        {
            MixerDTO dto = new MixerDTO(mixer);
            dto.Name = string.Format("{0} {1}", StringsWords.Mixer, mixer.Order);

            // Seta cores do texto de descrição do misturador
            if (dto.Mixer.MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity == null || dto.Mixer.MixerAttribute[MixerAttributeTypeEnum.Capacity].Quantity == 0)
            {
                dto.Foreground = "#FFFFFFFF";
                dto.Background = "#FFFF0000";
            }
            else
            {
                dto.Foreground = "#FF55565A";
                dto.Background = "#FFFFFFFF";
            }

            return dto;
        }

        public static ICollection<MixerDTO> Parse(ICollection<Mixer> list)
        {
            ICollection<MixerDTO> lstDto = new List<MixerDTO>();

            if(list != null)
            {
                foreach (Mixer item in list.OrderBy(m => m.Order))
                {
                    MixerDTO dto = Parse(item);

                    lstDto.Add(dto);
                }
            }

            // An empty or null input list leaves nothing to mark.
            MixerDTO lastDTO = lstDto.LastOrDefault();
            if (lastDTO != null)
            {
                lastDTO.CanDelete = true;
            }

            return lstDto;
        }
    }
}
