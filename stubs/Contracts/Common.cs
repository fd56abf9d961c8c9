// Stand-ins for small outside contracts the project uses: the shared response DTO, the interface
// other programs dial through, the chat service contract and the backend's WCF client contract
// and enums. None of them is available here.
namespace CommonDTO
{
    public class ResponseDTO
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}

namespace CommonInterface
{
    /// <summary>
    /// Other programs on this computer dial through this interface over .NET remoting.
    /// </summary>
    public interface ICommunicator
    {
        void onDial(string number);
    }
}

namespace Chat.Services.Contracts
{
    /// <summary>
    /// The chat service; the project only connects to it.
    /// </summary>
    public interface IDuplexChatService
    {
    }
}

namespace Chat.Services.Contracts.Callback
{
    public interface IChatCallback
    {
    }
}

namespace Chat.Services.DTO
{
    public class ChatMember
    {
        public enum StateEnum
        {
            Online,
            Away,
            Busy,
            Offline
        }
    }
}

namespace BackendService.Contracts.Enums.RunProgramSettings
{
    public enum ScopeType
    {
        Company,
        Location,
        Employee
    }

    public enum WebRequestMethodType
    {
        Get,
        Post,
        Put,
        Delete
    }
}
