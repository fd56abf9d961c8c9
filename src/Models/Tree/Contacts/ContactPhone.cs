using Communicator.Services.DTO;

namespace Models.Tree.Contacts
{
    /// <summary>
    /// A phone of a contact.
    /// </summary>
    public class ContactPhone : PhoneItem
    {
        public ContactPhone(PhoneDTO dto) : base(dto)
        {
        }
    }
}
