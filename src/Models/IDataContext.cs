using System.Collections.Generic;
using Models.Settings;

namespace Models
{
    /// <summary>
    /// The data of one session: what was loaded for the current company and the search state.
    /// </summary>
    public interface IDataContext
    {
        IList<Company> Companies { get; set; }
        Company CurrentCompany { get; set; }
        EmployeeElement SelectedContact { get; set; }
        /// <summary>
        /// While false, changes of the selected contact are not announced.
        /// </summary>
        bool RaiseProperties { get; set; }
        CommunicatorSetting CurrentSettings { get; }

        IEnumerable<EmployeeElement> Employees { get; }
        IEnumerable<IPhoneItem> PhoneItems { get; }
        IEnumerable<IGroupNode> Groups { get; }
        IEnumerable<QueueElement> QueueElements { get; }
        ConfrenceGroup ConferenceGroup { get; }
        IEnumerable<MessageTemplate> MessageTemplates { get; }
        IEnumerable<StateTemplate> StateTemplates { get; }
        IEnumerable<RunProgram> RunPrograms { get; }

        string SearchText { get; set; }
        bool SearchOnMetaData { get; set; }
        bool SearchOnTitle { get; set; }
        bool SearchOnName { get; set; }
        bool SearchOnEmail { get; set; }
        bool SearchOnNumber { get; set; }

        /// <summary>
        /// Setting it tells every listener how far loading has come; 100 is done.
        /// </summary>
        int LoginProgress { get; set; }
    }
}
