using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// A group in the contact tree: a location, a contact group, the queues or the conferences.
    /// </summary>
    public interface IGroupNode
    {
        string Name { get; }
        int Order { get; }
        IGroupNode Parent { get; }
        string SettingID { get; }
        bool IsHidden { get; }
        /// <summary>
        /// The members matching the current search text, all of them when there is none.
        /// </summary>
        IEnumerable<object> Members { get; }
        /// <summary>
        /// Whether any member matches the current search text.
        /// </summary>
        bool ContainText();
    }
}
