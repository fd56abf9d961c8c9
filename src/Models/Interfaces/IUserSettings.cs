namespace Models.Interfaces
{
    /// <summary>
    /// What is remembered for the user between runs; Password holds the encrypted text.
    /// </summary>
    public interface IUserSettings
    {
        string Username { get; set; }
        string Password { get; set; }
        bool Autologin { get; set; }
    }
}
