namespace ViewModels.Messages
{
    /// <summary>
    /// Different types of services
    /// </summary>
    public enum ServiceType
    {
        /// <summary>
        /// Asterisk services
        /// </summary>
        Asterisk,
        /// <summary>
        /// Communicatordata services
        /// </summary>
        CommunicatorData,
        /// <summary>
        /// Chatservices
        /// </summary>
        Chat
    }
}
