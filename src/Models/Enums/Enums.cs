namespace Models.Enums
{
    /// <summary>
    /// How a call in the caller history was taken.
    /// </summary>
    public enum SpeakingEnum
    {
        Incoming,
        Outgoing,
        Missed
    }

    /// <summary>
    /// The services whose addresses are listed in the service path files.
    /// </summary>
    public enum ServiceTypeEnum
    {
        Asterisk,
        Communicator,
        Chat
    }
}
