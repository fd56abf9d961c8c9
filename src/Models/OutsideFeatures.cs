namespace Models
{
    // Named by features whose windows and handlers are not part of this code (chat, watch list,
    // phone book import, queue windows); they have no members because nothing here reads one.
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
