namespace Models
{
    // Named only by interfaces that no class of this program implements (chat, watch list, phone
    // book import, queue windows); they have no members because nothing reads one.
    public class Chat
    {
    }

    public class ChatMessage
    {
    }

    public class WatchEmployee
    {
    }

    public class PhonebookContact
    {
    }

    public class WindowPosition
    {
    }
}
