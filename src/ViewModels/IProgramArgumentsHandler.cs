/*
 * Handler that runs program arguments and reports the communicator, Asterisk and chat paths.
 */
namespace ViewModels
{
    public interface IProgramArgumentsHandler : IHandler
    {
        void RunArguments();

        string GetCommunicatorPath();
        string GetAsteriskPath();
        string GetChatPath();
    }
}
