namespace Models
{
    /// <summary>
    /// The Asterisk queue strategies; the data service sends the names.
    /// </summary>
    public enum QueueStrategy
    {
        RingAll,
        LeastRecent,
        FewestCalls,
        Random,
        RoundRobin,
        Linear
    }
}
