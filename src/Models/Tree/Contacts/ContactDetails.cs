namespace Models.Tree.Contacts
{
    /// <summary>
    /// What is entered for a new phone of a contact.
    /// </summary>
    public class ContactDetails
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public bool IsMobile { get; set; }
    }
}
