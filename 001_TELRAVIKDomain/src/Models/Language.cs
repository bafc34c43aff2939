/*
 * Language entry mapping culture-name strings to integers, starting empty.
 */
using System.Collections.Generic;

namespace TELRAVIK.Domain.Models
{
    public class Language : EntryModel
    {
        public Dictionary<string, int> CulturesNames = new Dictionary<string, int>();
    }
}
