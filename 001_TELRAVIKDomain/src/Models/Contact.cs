/*
 * Holds one contact's name, phone, email and sort order, with a link back to its customer.
 */
namespace TELRAVIK.Domain.Models {
    public class Contact : EntryModel {

        public int Id { get; set; }

        public string Name { get; set; }

        public string PhoneNumber { get; set; }

        public string Email { get; set; }

        public int Order { get; set; }

        public Customer Customer { get; set; }
    }
}
