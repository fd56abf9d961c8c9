/*
 * Receives connect and disconnect notices, each naming a server, for the communicator service, the
 * Asterisk service and the Asterisk phone callback, plus a notice once data has loaded.
 */
namespace ViewModels
{
    public interface IStatusConnectionHandler:IHandler
    {
        void OnCommunicatorServiceDisconnected(string server);
        void OnCommunicatorServiceConnected(string server);
        void OnAsteriskServiceConnected(string server);
        void OnAsteriskServiceDisconnected(string server);
        void OnAsteriskPhoneCallBackConnected(string server);
        void OnAsteriskPhoneCallBackDisconnected(string server);
        void DataHasBeenLoaded();
    }

}
