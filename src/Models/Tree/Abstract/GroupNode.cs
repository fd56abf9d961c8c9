/*
 * Base for groups in the tree. Members are kept in a list that can be changed while it is
 * enumerated. The visible members are those that pass the data context's Matches filter, worked
 * out again on each read.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;

namespace Models.Tree.Abstract
{
    public abstract class GroupNode : ObservableObject, IGroupNode
    {
        private readonly DataContext _dataContext;

        protected GroupNode(DataContext dataContext, string settingID, string name, int order, IGroupNode parent)
        {
            _dataContext = dataContext;
            SettingID = settingID;
            Name = name;
            Order = order;
            Parent = parent;
        }

        public string SettingID { get; }
        public string Name { get; }
        public int Order { get; }
        public IGroupNode Parent { get; }
        public bool IsHidden { get; set; }

        public ThreadSafeList<object> AllMembers { get; } = new ThreadSafeList<object>();

        /// <summary>
        /// Filters a copy of AllMembers and turns it into a list. Callers get a snapshot that later
        /// adds or removes do not change. Derived groups can override the filter.
        /// </summary>
        public virtual IEnumerable<object> Members => AllMembers.Where(_dataContext.Matches).ToList();

        /// <summary>
        /// False for an empty group, and also when every member fails the filter.
        /// </summary>
        public bool ContainText() => Members.Any();
    }
}
