/*
 * Builds a queue from its DTO. It parses the strategy name into QueueStrategy and puts one
 * QueueAgent for each member into the queue's agents group, which is the queue's only member in
 * the tree.
 */
using System.Collections.Generic;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using Models.Tree.Interfaces;

namespace Models
{
    /// <summary>
    /// A queue of the PBX; its one member in the tree is the group of its agents.
    /// </summary>
    public class QueueElement : ObservableObject
    {
        public QueueElement(DataContext dataContext, QueueDTO dto)
        {
            Name = dto.Name;
            // Parsing ignores case, so "ringall" gives RingAll. An unknown or null name throws,
            // and the queue is not built.
            Strategy = (QueueStrategy)System.Enum.Parse(typeof(QueueStrategy), dto.Strategy, true);
            IsNoShow = dto.IsNoShow;
            // The group is created before the agents are added, and each agent keeps a reference
            // back to this queue.
            QueueAgentsGroup = new QueueAgentsGroup(dataContext, this);
            foreach (var member in dto.Members)
            {
                QueueAgentsGroup.AllMembers.Add(new QueueAgent(this, member.Iface, member.Name));
            }
        }

        public string Name { get; }
        public QueueStrategy Strategy { get; }
        public bool IsNoShow { get; }
        public QueueAgentsGroup QueueAgentsGroup { get; }
        /// <summary>
        /// A new one-element array is made on each read.
        /// </summary>
        public IEnumerable<object> Members => new object[] { QueueAgentsGroup };
    }

    public class QueueAgent : IQueueAgent
    {
        public QueueAgent(QueueElement queue, string iface, string name)
        {
            Queue = queue;
            Iface = iface;
            Name = name;
        }

        public QueueElement Queue { get; }
        public string Iface { get; }
        public string Name { get; }
    }
}
