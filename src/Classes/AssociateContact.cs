/*
 * Holds one contact's name, country code and phone number, email, notes, and whether it is the
 * primary contact.
 */
namespace ElreDor.Classes
{
    public class AssociateContact
    {
        public string Name { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        public bool IsPrimary { get; set; }
    }
}
