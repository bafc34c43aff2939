using System;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Models
{
    /// <summary>
    /// Farm of a customer with its formulations of each kind.
    /// </summary>
    public class Farm : EntryModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// True when the farm has formulations, so it cannot be deleted.
        /// </summary>
        public bool Locked { get; set; }

        public Address Address { get; set; }

        public Customer Customer { get; set; }

        public ICollection<DietFormulationn> DietFormulationn { get; set; }

        public ICollection<RationFormulationn> RationFormulationn { get; set; }

        public ICollection<SupplementFormulationn> SupplementFormulationn { get; set; }
    }
}
