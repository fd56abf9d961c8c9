namespace Models.Tree.Interfaces
{
    /// <summary>
    /// One call on a phone. Channel is this phone's side, OtherChannel the other party's.
    /// </summary>
    public interface ITalkItem
    {
        string Channel { get; }
        string OtherChannel { get; }
        string Number { get; }
        string OtherNumber { get; }
        string OtherName { get; }
        EnumCallStatus CallStatus { get; }
    }
}
