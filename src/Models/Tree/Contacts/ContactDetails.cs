namespace Models.Tree.Contacts
{
    public class ContactDetails
    {
    }
}
