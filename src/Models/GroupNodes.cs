using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;
using Models.Tree.Abstract;

namespace Models
{
    /// <summary>
    /// A location of the company; its members are the employees placed there.
    /// </summary>
    public class CompanyLocationNode : GroupNode
    {
        public CompanyLocationNode(DataContext dataContext, LocationDTO dto, IGroupNode parent)
            : base(dataContext, dto.ID.ToString(), dto.Name, dto.Order, parent)
        {
            ID = dto.ID;
        }

        public int ID { get; }
    }

    public class ContactGroupNode : GroupNode
    {
        public ContactGroupNode(DataContext dataContext, ContactGroupDTO dto)
            : base(dataContext, dto.GroupKey, dto.Name, dto.Order, null)
        {
            DTO = dto;
        }

        public ContactGroupDTO DTO { get; }
    }

    /// <summary>
    /// Holds the company's queues in the tree.
    /// </summary>
    public class QueueGroup : GroupNode
    {
        public QueueGroup(DataContext dataContext, int order) : base(dataContext, "Queues", "Queues", order, null)
        {
        }
    }

    public class ConfrenceGroup : GroupNode
    {
        public ConfrenceGroup(DataContext dataContext, int order) : base(dataContext, "Conferences", "Conferences", order, null)
        {
        }
    }

    /// <summary>
    /// The agents of one queue. They are not contacts, so the contact search leaves them all.
    /// </summary>
    public class QueueAgentsGroup : GroupNode
    {
        public QueueAgentsGroup(DataContext dataContext, QueueElement queue) : base(dataContext, queue.Name, queue.Name, 0, null)
        {
        }

        public override IEnumerable<object> Members => AllMembers.ToList();
    }
}
