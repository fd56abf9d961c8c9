using System;

namespace ViewModels
{
    /// <summary>
    /// Values are powers of two, so combinations such as Control | Shift = 6 can be stored in one
    /// value.
    /// </summary>
    [Flags]
    public enum ModifierKeys : uint
    {
        /// <summary>
        /// No ModifierKey
        /// </summary>
        None = 0,

        /// <summary>
        /// Alt ModifierKey
        /// </summary>
        Alt = 1,

        /// <summary>
        /// Ctrl ModifierKey
        /// </summary>
        Control = 2,

        /// <summary>
        /// Shift ModifierKey
        /// </summary>
        Shift = 4
    }
}
