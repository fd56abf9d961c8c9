/*
 * Every connection event goes through Send, which writes a log line and puts a
 * ConnectionStatusMessage on the default Messenger. Start gives both services an initial
 * Connecting state before any event arrives. The server name is only logged, and DataHasBeenLoaded
 * sends nothing.
 */
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using ViewModels.Messages;

namespace ViewModels.Handlers
{
    /// <summary>
    /// Tells the status display, through ConnectionStatusMessage, how each service connection
    /// stands; the phone callback counts as the Asterisk connection.
    /// </summary>
    public class StatusConnectionHandler : IStatusConnectionHandler
    {
        public void Start()
        {
            // A call to Start after a connect event would send Connecting after Connected, so it
            // belongs before the connections open.
            Send(ServiceType.Asterisk, ConnectionStatus.Connecting, null);
            Send(ServiceType.CommunicatorData, ConnectionStatus.Connecting, null);
        }

        public void OnCommunicatorServiceConnected(string server) => Send(ServiceType.CommunicatorData, ConnectionStatus.Connected, server);
        public void OnCommunicatorServiceDisconnected(string server) => Send(ServiceType.CommunicatorData, ConnectionStatus.Disconnected, server);
        public void OnAsteriskServiceConnected(string server) => Send(ServiceType.Asterisk, ConnectionStatus.Connected, server);
        public void OnAsteriskServiceDisconnected(string server) => Send(ServiceType.Asterisk, ConnectionStatus.Disconnected, server);
        /// <summary>
        /// The service and its callback both report as Asterisk, so whichever event comes last
        /// decides what is shown; service Connected followed by callback Disconnected leaves
        /// Asterisk Disconnected.
        /// </summary>
        public void OnAsteriskPhoneCallBackConnected(string server) => Send(ServiceType.Asterisk, ConnectionStatus.Connected, server);
        public void OnAsteriskPhoneCallBackDisconnected(string server) => Send(ServiceType.Asterisk, ConnectionStatus.Disconnected, server);

        public void DataHasBeenLoaded()
        {
            // Only logged, so the status display does not hear of it.
            Logger.LogInfo("Connection status: data has been loaded");
        }

        private static void Send(ServiceType serviceType, ConnectionStatus status, string server)
        {
            Logger.LogInfo("Connection status: " + serviceType + " " + status + " " + server);
            // The server is left out of the message, so receivers learn only the service and its
            // status.
            Messenger.Default.Send(new ConnectionStatusMessage { ServiceType = serviceType, ConnectionStatus = status });
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
