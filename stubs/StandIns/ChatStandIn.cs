// Stand-in for the maker's chat service (not available here). The project only connects to it.
using Chat.Services.Contracts;

namespace Stubs
{
    public class ChatStandIn : IDuplexChatService
    {
    }
}
