namespace ViewModels.Handlers
{
    /// <summary>
    /// The different connection states
    /// </summary>
    public enum ConnectionStates
    {
        /// <summary>
        /// A connection with the asterisk service
        /// </summary>
        AsteriskServiceConnection,
        /// <summary>
        /// A connection with the communicator service
        /// </summary>
        CommunicatorServiceConnection,
        /// <summary>
        /// A connection with an asterisk callback
        /// </summary>
        AsteriskCallBackConnection
    }
}
