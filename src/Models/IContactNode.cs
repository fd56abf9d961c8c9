using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// An employee or contact in the tree; these are the fields a search looks at.
    /// </summary>
    public interface IContactNode
    {
        string Name { get; }
        string Title { get; }
        string Email { get; }
        string MetaData { get; }
        IEnumerable<IPhoneItem> Phones { get; }
    }
}
