/*
 * Entity for a postal-style address: street, neighborhood, complement, city, state and country
 * text, an Order number, and references to a Customer and a Farm, plus EntryModel's inherited
 * members.
 */
using TELRAVIK.Domain.Enums;

namespace TELRAVIK.Domain.Models
{
    public class Address : EntryModel
    {
        public int Id { get; set; }

        public string Street { get; set; }

        public string Neighborhood { get; set; }

        public string Complement { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Country { get; set; }

        public int Order { get; set; }

        public Customer Customer { get; set; }

        public Farm Farm { get; set; }
    }
}
