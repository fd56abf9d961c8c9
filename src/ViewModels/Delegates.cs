using Models;
using Models.Enums;

/// <summary>
/// Different modes that the communicator can be in
/// </summary>
public enum CommunicatorMode
{
    /// <summary>
    /// Search and CDR switch the contact view away from the normal tree.
    /// </summary>
    Normal,
    Search,
    CDR
}

namespace ViewModels
{
    #region IContextCenter
    /// <summary>
    /// Raised once an employee's image has loaded, so views bound to that ID can refresh.
    /// </summary>
    public delegate void EmployeeImageLoaded(int employeeID);
    #endregion

    #region CalendarHandler
    public interface ICalendarHandler : IHandler
    {
        string GetUnusedColour(int employeeID);
    }
    #endregion
    #region CommunicatorHandler

    /// <summary>
    /// Raised after the chat service connection changes, so listeners can attach to the new one.
    /// </summary>
    public delegate void ChatServiceChanged();

    #endregion

    #region StatusConnectionHandler
    /// <summary>
    /// The possible results of a login attempt
    /// </summary>
    public enum LoginResult
    {
        /// <summary>
        /// Apart from Success, each value names the reason the login was refused.
        /// </summary>
        Success,
        WrongLoginInfo,
        NoConnectionToServer,
        NoAccess,
        InvalidDateTime
    }
    #endregion

    #region ChatHandler

    /// <summary>
    /// Carries the message after its edit has been applied.
    /// </summary>
    public delegate void EditedMessage(ChatMessage obj);

    /// <summary>
    /// Asks listeners to raise their property-changed notifications again.
    /// </summary>
    public delegate void RaiseProperties();

    public delegate void CloseAllChats();
    #endregion

    #region LightHandler

    // Acts as a Handler for LightChanged events
    public delegate void LightChanged(string oldHex, string newHex);
    #endregion
}
