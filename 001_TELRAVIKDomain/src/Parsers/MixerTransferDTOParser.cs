/*
 * Lists the transfers between consecutive mixers of a formulation, keyed by mixer number in
 * formulationn.Mixer. There is one entry from mixer 1 to 2 and one from 2 to 3, each only when
 * both keys exist, so mixers 1 and 3 alone give an empty list and mixers 1 to 3 give two entries.
 * Colors come from the MixerColorEnum descriptions for the keys, while names use each mixer's
 * Order.
 */
using System.Collections.Generic;
using TELRAVIK.Domain.DTO;
using TELRAVIK.Domain.Models;
using TELRAVIK.Infrastructure.Enum;
using TELRAVIK.Domain.Enums;
using Resources.Languages;

namespace TELRAVIK.Domain.Parsers
{
    public class MixerTransferDTOParser
    {
        public static ICollection<MixerTransferDTO> Parse(Formulationn formulationn)
        {
            ICollection<MixerTransferDTO> lstDto = new List<MixerTransferDTO>();

            // A null formulation or mixer map yields an empty list rather than an error.
            if (formulationn != null && formulationn.Mixer != null)
            {
                if (formulationn.Mixer.ContainsKey(1) && formulationn.Mixer.ContainsKey(2))
                {
                    MixerTransferDTO dto1 = new MixerTransferDTO(formulationn.Mixer[1], formulationn.Mixer[2]);
                    dto1.ColorFrom = EnumUtil.GetDescription(MixerColorEnum.Mixer_1);
                    dto1.NameFrom = string.Format("{0} {1}", StringsWords.Mixer, formulationn.Mixer[1].Order);
                    dto1.ColorTo = EnumUtil.GetDescription(MixerColorEnum.Mixer_2);
                    dto1.NameTo = string.Format("{0} {1}", StringsWords.Mixer, formulationn.Mixer[2].Order);
                    lstDto.Add(dto1);
                }
                // Checked independently of the first pair, so mixers 2 and 3 without mixer 1 still
                // give the 2-to-3 entry.
                if (formulationn.Mixer.ContainsKey(2) && formulationn.Mixer.ContainsKey(3))
                {
                    MixerTransferDTO dto1 = new MixerTransferDTO(formulationn.Mixer[2], formulationn.Mixer[3]);
                    dto1.ColorFrom = EnumUtil.GetDescription(MixerColorEnum.Mixer_2);
                    dto1.NameFrom = string.Format("{0} {1}", StringsWords.Mixer, formulationn.Mixer[2].Order);
                    dto1.ColorTo = EnumUtil.GetDescription(MixerColorEnum.Mixer_3);
                    dto1.NameTo = string.Format("{0} {1}", StringsWords.Mixer, formulationn.Mixer[3].Order);
                    lstDto.Add(dto1);
                }

            }

            return lstDto;
        }
    }
}
