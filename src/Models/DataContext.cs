/*
 * Holds what was loaded for the current company, together with the search state used by the
 * contact tree. Settings are read through a delegate on every access, so CurrentSettings always
 * reflects what the delegate returns at that moment. Setting LoginProgress broadcasts a
 * ContextLoadingProgressMessage through the MVVM Light Messenger. Matches is the search filter: it
 * defers to ContainText for groups and compares contacts' fields with SearchText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Models.Settings;
using ViewModels.Messages;

namespace Models
{
    public class DataContext : ObservableObject, IDataContext
    {
        /// <summary>
        /// A delegate rather than a value, so settings replaced later are still seen.
        /// </summary>
        private readonly Func<CommunicatorSetting> _currentSettings;
        private int _loginProgress;

        public DataContext(Func<CommunicatorSetting> currentSettings)
        {
            _currentSettings = currentSettings;
        }

        public IList<Company> Companies { get; set; } = new List<Company>();
        public Company CurrentCompany { get; set; }
        public EmployeeElement SelectedContact { get; set; }
        public bool RaiseProperties { get; set; } = true;
        public CommunicatorSetting CurrentSettings => _currentSettings();

        public ThreadSafeList<EmployeeElement> Employees { get; } = new ThreadSafeList<EmployeeElement>();
        /// <summary>
        /// Recomputed on each enumeration and covers only employees' phones, not those of outside
        /// contacts.
        /// </summary>
        public IEnumerable<IPhoneItem> PhoneItems => Employees.SelectMany(e => e.Phones);
        public ThreadSafeList<CompanyLocationNode> Locations { get; } = new ThreadSafeList<CompanyLocationNode>();
        public ThreadSafeList<IGroupNode> Groups { get; } = new ThreadSafeList<IGroupNode>();
        public ThreadSafeList<QueueElement> QueueElements { get; } = new ThreadSafeList<QueueElement>();
        public ConfrenceGroup ConferenceGroup { get; set; }
        public ThreadSafeList<MessageTemplate> MessageTemplates { get; } = new ThreadSafeList<MessageTemplate>();
        public ThreadSafeList<StateTemplate> StateTemplates { get; } = new ThreadSafeList<StateTemplate>();
        public ThreadSafeList<RunProgram> RunPrograms { get; } = new ThreadSafeList<RunProgram>();
        public ThreadSafeList<SpeedDial> SpeedDials { get; } = new ThreadSafeList<SpeedDial>();
        public ThreadSafeList<CalendarDTO> Calendars { get; } = new ThreadSafeList<CalendarDTO>();
        public ThreadSafeList<MessageLog> SmsLog { get; } = new ThreadSafeList<MessageLog>();

        /// <summary>
        /// These explicit members expose the same lists as read-only enumerations.
        /// </summary>
        IEnumerable<EmployeeElement> IDataContext.Employees => Employees;
        IEnumerable<IGroupNode> IDataContext.Groups => Groups;
        IEnumerable<QueueElement> IDataContext.QueueElements => QueueElements;
        IEnumerable<MessageTemplate> IDataContext.MessageTemplates => MessageTemplates;
        IEnumerable<StateTemplate> IDataContext.StateTemplates => StateTemplates;
        IEnumerable<RunProgram> IDataContext.RunPrograms => RunPrograms;

        public string SearchText { get; set; }
        public bool SearchOnMetaData { get; set; }
        public bool SearchOnTitle { get; set; }
        public bool SearchOnName { get; set; }
        public bool SearchOnEmail { get; set; }
        public bool SearchOnNumber { get; set; }

        public int LoginProgress
        {
            get => _loginProgress;
            set
            {
                _loginProgress = value;
                // The message is sent on every assignment, even an unchanged one: setting 40 twice
                // sends two messages.
                Messenger.Default.Send(new ContextLoadingProgressMessage { Loaded = value });
            }
        }

        /// <summary>
        /// Whether a group member matches SearchText, ignoring case: a contact on the fields whose
        /// SearchOn flag is set, on all of them when none is, and a group when it holds a match.
        /// Anything matches an empty text.
        /// </summary>
        public bool Matches(object member)
        {
            // Checked first, so groups and non-contacts also match when there is no search text.
            if (string.IsNullOrEmpty(SearchText)) return true;
            if (member is IGroupNode group) return group.ContainText();
            // Members that are neither groups nor contacts never match a non-empty text.
            if (!(member is IContactNode contact)) return false;

            // With no flag set every field is searched. With only SearchOnEmail set, just the
            // email is.
            bool all = !(SearchOnName || SearchOnTitle || SearchOnEmail || SearchOnNumber || SearchOnMetaData);
            var fields = new List<string>();
            if (all || SearchOnName) fields.Add(contact.Name);
            if (all || SearchOnTitle) fields.Add(contact.Title);
            if (all || SearchOnEmail) fields.Add(contact.Email);
            // Each phone adds both its extension and its mobile. Null entries are skipped in the
            // final check.
            if (all || SearchOnNumber) fields.AddRange(contact.Phones.SelectMany(p => new[] { p.Extension, p.Mobile }));
            if (all || SearchOnMetaData) fields.Add(contact.MetaData);
            // A substring match ignoring case, so "ann" matches "Joanna".
            return fields.Any(f => f != null && f.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
