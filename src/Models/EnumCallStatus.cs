namespace Models
{
    /// <summary>
    /// The state of a phone or of one call on it.
    /// </summary>
    public enum EnumCallStatus
    {
        available,
        offline,
        lunch_break,
        Ringing,
        Speaking
    }
}
