using System.ComponentModel;

namespace ViewModels.Messages
{
    /// <summary>
    /// The different settings tab names
    /// </summary>
    public enum Tab
    {
        /// <summary>
        /// Advanced tab
        /// </summary>
        [Description("Advanced")]
        Advanced,
        /// <summary>
        /// BusyLight tab
        /// </summary>
        [Description("Busy light")]
        BusyLight,
        /// <summary>
        /// Chat tab
        /// </summary>
        [Description("Chat")]
        Chat,
        /// <summary>
        /// Clickfunction tab
        /// </summary>
        [Description("Click Function")]
        ClickFunction,
        /// <summary>
        /// General tab
        /// </summary>
        [Description("General")]
        General,
        /// <summary>
        /// Messages tab
        /// </summary>
        [Description("Messages")]
        Messages,
        /// <summary>
        /// Programs tab
        /// </summary>
        [Description("Programs")]
        RunProgram,
        /// <summary>
        /// ShowOrHide tab
        /// </summary>
        [Description("Show or hide")]
        ShowOrHide,
        /// <summary>
        /// Softphone tab
        /// </summary>
        [Description("Softphone")]
        Softphone,
        /// <summary>
        /// State1 tab
        /// </summary>
        [Description("State1")]
        State,
        /// <summary>
        /// Visual tab
        /// </summary>
        [Description("Visual")]
        Visual,
        /// <summary>
        /// Watch tab
        /// </summary>
        [Description("Notification")]
        Watch,
        /// <summary>
        /// Hotkeys tab
        /// </summary>
        [Description("Hotkeys")]
        Hotkeys
    }
}
