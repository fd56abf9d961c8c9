namespace Models.Tree.Interfaces
{
    /// <summary>
    /// A member of a queue, known to the PBX by its interface name.
    /// </summary>
    public interface IQueueAgent
    {
        QueueElement Queue { get; }
        string Iface { get; }
    }
}
