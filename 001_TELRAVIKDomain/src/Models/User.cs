/*
 * Holds a user's account and profile data, licenses with the current one, status and deletion
 * flags, the access-attempt count, password metadata and a Backup link. FullName is the only
 * derived value.
 */
using System.Collections.Generic;
using TELRAVIK.Domain.Enums;
using System;

namespace TELRAVIK.Domain.Models
{
    public class User : EntryModel
    {
        public int Id { get; set; }

        public string Username { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Joins FirstName and LastName with one space, and a null part becomes empty, so a missing
        /// LastName leaves a trailing space. Name is stored separately and is not derived from
        /// these two.
        /// </summary>
        public virtual string FullName { get { return string.Format("{0} {1}", FirstName, LastName); } } 

        public string Email { get; set; }

        public string Enterprise { get; set; }

        public string PhoneNumber { get; set; }
        
        public ProfileEnum Profile { get; set; }

        public StatusUserEnum Status { get; set; }

        public string Password { get; set; }

        public bool IsSystemPassword { get; set; }
 
        public ICollection<License> License { get; set; }
        
        public License CurrentLicense { get; set; }

        public int AttemptAccessQuantity { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsBlockedByPassword { get; set; }
        public DateTime PasswordLastUpdate { get; set; }

        public Backup Backup { get; set; }

        /// <summary>
        /// Position of the user in a paged list.
        /// </summary>
        public int Number { get; set; }

    }
}
