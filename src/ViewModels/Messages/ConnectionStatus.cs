namespace ViewModels.Messages
{
    /// <summary>
    /// The current status of a connection
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// Connecting
        /// </summary>
        Connecting,
        /// <summary>
        /// Connected
        /// </summary>
        Connected,
        /// <summary>
        /// Disconnected
        /// </summary>
        Disconnected
    }
}
