/*
 * Holds a customer's identity, code, representative, active flag, notes and last update time,
 * along with its contacts keyed by integer, one address, its farms and a user.
 */
using System;
using System.Collections.Generic;

namespace TELRAVIK.Domain.Models {

    public class Customer : EntryModel {

        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public string Representative { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// True when the customer has formulations, so it cannot be deleted.
        /// </summary>
        public bool Locked { get; set; }

        public string Observation { get; set; }

        public DateTime LastUpdate { get; set; }

        public IDictionary<int, Contact> Contact { get; set; }

        public Address Address { get; set; }

        public ICollection<Farm> Farm { get; set; }

        public User User { get; set; }
    }
}
