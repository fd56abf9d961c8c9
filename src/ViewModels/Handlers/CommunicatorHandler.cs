/*
 * Holds the client connections to the phone, data and chat services, and passes the session's
 * requests and events through them. CreateServices connects each service from the address files,
 * then gives the data client to the settings handler and to an SMS client. Most other methods call
 * DataService directly, so they need the data service connected. Phone events from the callback
 * object update the matching phones and their employees in the data context. The Get methods
 * reload lists of the data context on pool threads. Connection changes are reported to a status
 * handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AsteriskService.Services.Contracts;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO.Events;
using BackendService.WCF.DataService.Contracts;
using Chat.Services.Contracts;
using Chat.Services.Contracts.Callback;
using Communicator.Services.Contracts;
using Communicator.Services.Contracts.CallBack;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.Enums;
using Models.Tree.Abstract;
using Models.Tree.Contacts;
using Models.Tree.Interfaces;
using Serilog;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels.Handlers
{
    /// <summary>
    /// Connects to the Asterisk, data and chat services at the addresses in the service path
    /// files beside the program, and makes the calls of the session through them.
    /// </summary>
    public class CommunicatorHandler : ICommunicatorHandler, IChatCallback
    {
        private readonly ContextCenter _context;
        private readonly DataContext _dataContext;
        /// <summary>
        /// Receives each connect and disconnect together with the host name, and DataHasBeenLoaded
        /// once a company is started.
        /// </summary>
        private readonly IStatusConnectionHandler _status = new StatusConnectionHandler();
        private IWCFClient<IAsteriskService, BaseAsteriskCallback> _asteriskClient;
        private IWCFClient<ICommunicatorDataService, CommunicatorCallback> _dataClient;
        private IWCFClient<IDuplexChatService, IChatCallback> _chatClient;
        private ISmsClient _smsClient;
        /// <summary>
        /// Calls recorded by this process only, newest last. It is locked on itself wherever it is
        /// read or added to.
        /// </summary>
        private readonly List<CallHistoryEntry> _localCallHistory = new List<CallHistoryEntry>();

        public CommunicatorHandler(ContextCenter context, DataContext dataContext)
        {
            _context = context;
            _dataContext = dataContext;
            // The callback object lives as long as this handler, and CreateServices gives the same
            // object to each new phone client. These subscriptions are made once and still work
            // after a reconnect.
            AsteriskCallbackService.CallEventReceived += OnCallEvent;
            AsteriskCallbackService.EndEventReceived += OnEndEvent;
            AsteriskCallbackService.PhoneStateEventReceived += OnPhoneStateEvent;
        }

        public event ChatServiceChanged ChatServiceChangedEvent;
        public event EventHandler StateTemplateUpdated;

        public string AsteriskConnectedAddress => _asteriskClient?.Address;
        /// <summary>
        /// Null while not connected, since HostOf returns a null address unchanged.
        /// </summary>
        public string AsteriskConnectedMachineName => HostOf(AsteriskConnectedAddress);
        public string CommunicatorConnectedAddress => _dataClient?.Address;
        public string CommunicatorConnectedMachineName => HostOf(CommunicatorConnectedAddress);
        public string ChatConnectedAddress => _chatClient?.Address;
        public string ChatConnectedMachineName => HostOf(ChatConnectedAddress);

        public IChatServiceHandler ChatServiceHandler { get; }
        public BaseAsteriskCallback AsteriskCallbackService { get; } = new BaseAsteriskCallback();
        public AsteriskServiceHandler AsteriskServiceHandler { get; set; }
        public bool LoggedIn { get; set; }
        public bool StopRefresh { get; set; }

        /// <summary>
        /// The data service while connected, else null.
        /// </summary>
        public ICommunicatorDataService DataService => _dataClient?.Service;

        /// <summary>
        /// Read from the data context's current company on each use, so it follows a change of
        /// company.
        /// </summary>
        private int CompanyID => _dataContext.CurrentCompany.Id;
        private int EmployeeID => _context.GlobalProperty.Employee.ID;

        private static string HostOf(string address)
        {
            return Uri.TryCreate(address, UriKind.Absolute, out Uri uri) ? uri.Host : address;
        }

        #region Connections

        public bool CreateServices(string accessToken, int? companyID)
        {
            // The status handler is started before any attempt to connect, so the failures that
            // Connect reports reach it.
            _status.Start();
            // Each service is tried on its own. A service that fails leaves its client null while
            // the others still connect, and the method returns true only when all three are up.
            _asteriskClient = Connect<IAsteriskService, BaseAsteriskCallback>(ServiceTypeEnum.Asterisk, AsteriskCallbackService, _status.OnAsteriskServiceDisconnected);
            if (_asteriskClient != null)
            {
                _status.OnAsteriskServiceConnected(AsteriskConnectedMachineName);
                // The phone service and its callback are reported connected together, since the
                // callback object is passed in with this client.
                _status.OnAsteriskPhoneCallBackConnected(AsteriskConnectedMachineName);
                AsteriskServiceHandler = new AsteriskServiceHandler(_asteriskClient.Service);
                // A null companyID leaves the new phone handler without a company until Start sets
                // one.
                if (companyID.HasValue) AsteriskServiceHandler.CompanyID = companyID.Value;
            }
            _dataClient = Connect<ICommunicatorDataService, CommunicatorCallback>(ServiceTypeEnum.Communicator, new CommunicatorCallback(), _status.OnCommunicatorServiceDisconnected);
            if (_dataClient != null)
            {
                _status.OnCommunicatorServiceConnected(CommunicatorConnectedMachineName);
                // The settings handler talks to the data service through this same client, so it
                // is handed the new client on every connect.
                _context.SettingsHandler.Service = _dataClient;
                _smsClient = new SmsClient(_dataClient.Service);
            }
            // The chat client uses this object as its callback. No disconnect action is passed, so
            // chat failures are only logged.
            _chatClient = Connect<IDuplexChatService, IChatCallback>(ServiceTypeEnum.Chat, this, null);
            if (_chatClient != null) ChatServiceChangedEvent?.Invoke();
            return _asteriskClient != null && _dataClient != null && _chatClient != null;
        }

        /// <summary>
        /// Tries the addresses of the service in turn and returns the first client that connects,
        /// or null.
        /// </summary>
        private IWCFClient<TService, TCallback> Connect<TService, TCallback>(ServiceTypeEnum type, TCallback callback, Action<string> disconnected)
        {
            // Addresses are tried in the order of GetServicePaths. A failed address is logged and
            // reported as a disconnect of its host before the next one is tried.
            foreach (string address in GetServicePaths(type))
            {
                try
                {
                    // A constructor that throws counts as a failed connection. The first client
                    // that is built is returned, so later addresses are not tried.
                    return new WCFClient<TService, TCallback>(address, callback);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Could not connect to " + type + " service at " + address);
                    disconnected?.Invoke(HostOf(address));
                }
            }
            return null;
        }

        /// <summary>
        /// The addresses in the files named after the service beside the program, e.g.
        /// Asterisk.path, then Asterisk.2.path, in name order.
        /// </summary>
        public List<string> GetServicePaths(ServiceTypeEnum type)
        {
            // Any file whose name starts with the service name and ends in .path matches. Full
            // paths are sorted as strings, so Asterisk.2.path comes before Asterisk.path because 2
            // sorts before p. Files that are empty, or contain only white space, are skipped.
            return Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, type + "*.path")
                .OrderBy(f => f)
                .Select(ReadServicePath)
                .Where(a => !string.IsNullOrEmpty(a))
                .ToList();
        }

        public string ReadServicePath(string fullPath)
        {
            // Null for a missing file. The content is trimmed, so a trailing line break in the
            // file does not become part of the address.
            return File.Exists(fullPath) ? File.ReadAllText(fullPath).Trim() : null;
        }

        public void DisconnectServices()
        {
            if (_asteriskClient != null)
            {
                // The machine name is taken before the client is set to null, because it is worked
                // out from the client's address.
                string machine = AsteriskConnectedMachineName;
                _asteriskClient.Close();
                _asteriskClient = null;
                _status.OnAsteriskPhoneCallBackDisconnected(machine);
                _status.OnAsteriskServiceDisconnected(machine);
            }
            if (_dataClient != null)
            {
                string machine = CommunicatorConnectedMachineName;
                _dataClient.Close();
                _dataClient = null;
                _status.OnCommunicatorServiceDisconnected(machine);
            }
            // The chat service has no status entry, so it is closed without any report.
            _chatClient?.Close();
            _chatClient = null;
        }

        /// <summary>
        /// Unless StopRefresh is set, the context of the current company is loaded again once the
        /// services are back.
        /// </summary>
        public void ReconnectToServices()
        {
            // The company is read before disconnecting and its ID is passed on to the new phone
            // handler.
            var company = _dataContext.CurrentCompany;
            DisconnectServices();
            // The context is loaded again only when all three services are back, refresh has not
            // been stopped, and a company was current. LoadContext then calls Start on the new
            // phone handler.
            if (CreateServices(null, company?.Id) && !StopRefresh && company != null)
            {
                _context.LoadContext(company, true);
            }
        }

        #endregion

        #region Session

        /// <summary>
        /// Logs the user of GlobalProperty in; the functions granted are sent on with
        /// FunctionLoadFunctionsMessage. Null when the user name or password is wrong.
        /// </summary>
        public Employee Login()
        {
            // Needs the data service connected. LoggedIn is updated on every attempt, including
            // failed ones.
            var employee = DataService.Login(_context.GlobalProperty.Username, _context.GlobalProperty.Password);
            LoggedIn = employee != null;
            if (employee == null) return null;

            _context.GlobalProperty.Employee = employee;
            // Only the ID of each company is carried over into the data context.
            _dataContext.Companies = DataService.GetCompanies(employee.ID).Select(c => new Company { Id = c.ID }).ToList();
            // The functions are sent through the MVVM Light messenger to every recipient
            // registered for this message type.
            Messenger.Default.Send(new FunctionLoadFunctionsMessage { Functions = DataService.GetFunctions(employee.ID) });
            return employee;
        }

        public void Start()
        {
            // Uses the data context's current company and marks the start as not a refresh.
            Start(_dataContext.CurrentCompany, false);
        }

        /// <summary>
        /// Points the phone service at the company once its data is loaded.
        /// </summary>
        public void Start(Company company, bool isRefresh)
        {
            // Needs the phone client connected, since AsteriskServiceHandler is created only when
            // it connects.
            AsteriskServiceHandler.CompanyID = company.Id;
            _status.DataHasBeenLoaded();
        }

        /// <summary>
        /// Registers a logger whose events go to the data service and makes Logger use it, once
        /// per process: a later login keeps it.
        /// </summary>
        public void OpenLogStream()
        {
            // A registered ILogger in the shared container means a logger already exists, so a
            // second call returns at once.
            if (SimpleIoc.Default.IsRegistered<ILogger>()) return;
            // Each log event goes through the data client that is current when the event is
            // written.
            ILogger logger = new LoggerConfiguration().WriteTo.Sink(new DataServiceSink(this)).CreateLogger();
            SimpleIoc.Default.Register(() => logger);
            Logger.CreateLogger();
        }

        private class DataServiceSink : Serilog.Core.ILogEventSink
        {
            private readonly CommunicatorHandler _handler;

            public DataServiceSink(CommunicatorHandler handler)
            {
                _handler = handler;
            }

            public void Emit(Serilog.Events.LogEvent logEvent)
            {
                // While the data service is disconnected the event is dropped. A missing exception
                // is sent as null.
                _handler.DataService?.Log(logEvent.Level.ToString(), logEvent.RenderMessage(), logEvent.Exception?.ToString());
            }
        }

        public void Dispose()
        {
            DisconnectServices();
        }

        #endregion

        #region Phone events

        private void OnCallEvent(CallEvent callEvent)
        {
            var talkItem = new TalkItem
            {
                Channel = callEvent.Channel,
                OtherChannel = callEvent.OtherChannel,
                Number = callEvent.Number,
                OtherNumber = callEvent.OtherNumber,
                OtherName = callEvent.OtherName,
                CallStatus = callEvent.State == CallState.Speaking ? EnumCallStatus.Speaking : EnumCallStatus.Ringing
            };
            // Any state other than Speaking counts as Ringing. Every phone with the event's
            // extension gets this same call object.
            UpdatePhones(callEvent.Extension, phone => phone.SetTalkItem(talkItem));
        }

        private void OnEndEvent(EndEvent endEvent)
        {
            // Removes the call by the channel given in the end event, which is matched against the
            // calls that OnCallEvent set.
            UpdatePhones(endEvent.Extension, phone => phone.RemoveTalkItem(endEvent.Channel));
        }

        private void OnPhoneStateEvent(PhoneStateEvent stateEvent)
        {
            UpdatePhones(stateEvent.Extension, phone =>
            {
                phone.Dnd = stateEvent.Dnd;
                phone.Pause = stateEvent.Pause;
                phone.IsRegistered = stateEvent.IsRegistered;
            });
        }

        /// <summary>
        /// Applies the change to the phones with the extension; an employee whose default phone
        /// it is takes on its call status.
        /// </summary>
        private void UpdatePhones(string extension, Action<PhoneItem> update)
        {
            // Enumerates a copy of Employees, so a reload during the event does not disturb the
            // loop. An extension shared by several employees updates all their phones, and an
            // unknown extension changes nothing.
            foreach (var employee in _dataContext.Employees)
            {
                foreach (var phone in employee.Phones.OfType<PhoneItem>().Where(p => p.Extension == extension))
                {
                    update(phone);
                    // Compares references, so only the phone object chosen as default, not another
                    // with the same extension, passes its status to the employee.
                    if (employee.DefaultExtension == phone) employee.CallStatus = phone.CallStatus;
                }
            }
        }

        #endregion

        #region Data service

        public async Task<bool> SendSMS(string from, string[] to, string message)
        {
            // The array is copied into a list and the request runs on a pool thread. Only the
            // Success flag of the response is returned.
            var response = await _smsClient.SendSms(from, to.ToList(), message);
            return response.Success;
        }

        public void SetDefaultExtension(int companyID, int employeeID, string defaultExtension)
        {
            DataService.SetDefaultExtension(companyID, employeeID, defaultExtension);
        }

        public BaseSaveDTO SaveDTO(BaseSaveDTO dto)
        {
            return DataService.SaveDTO(dto);
        }

        public IList<TranslationLine> GetTranslations(string language)
        {
            return DataService.GetTranslations(language);
        }

        public Softphone GetSoftphoneData(string extension)
        {
            return DataService.GetSoftphone(extension);
        }

        /// <summary>
        /// Loads the state templates into the data context, then raises StateTemplateUpdated.
        /// </summary>
        public Task GetStateTemplates()
        {
            // Runs on a pool thread. StateTemplateUpdated is raised there, after the new list is
            // in place.
            return Task.Run(() =>
            {
                _dataContext.StateTemplates.Reset(DataService.GetStateTemplates(CompanyID, EmployeeID).Select(t => new StateTemplate(t)));
                StateTemplateUpdated?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Loads the message templates with the employees and locations they are shared with.
        /// </summary>
        public Task GetMessageTemplates()
        {
            return Task.Run(() =>
            {
                // Needs Employees and Locations loaded first. Each template gets those loaded
                // employees and locations whose IDs it lists, and IDs that were not loaded are
                // dropped.
                _dataContext.MessageTemplates.Reset(DataService.GetMessageTemplates(CompanyID, EmployeeID)
                    .Select(t => new MessageTemplate(t, EmployeesOf(t.EmployeeIDs), _dataContext.Locations.Where(l => t.LocationIDs.Contains(l.ID)).ToList())));
                // Raised after the Reset, so listeners read the new templates.
                _context.GlobalProperty.RaisePropertyChangedMessageTemplate();
            });
        }

        public Task GetRunPrograms()
        {
            return Task.Run(() =>
            {
                _dataContext.RunPrograms.Reset(DataService.GetRunPrograms(CompanyID).Select(p => new RunProgram(p, EmployeesOf(p.EmployeeIDs))));
            });
        }

        private List<Employee> EmployeesOf(List<int> employeeIDs)
        {
            // Returns the DTO of each matching employee. The order follows Employees, not the
            // order of the IDs.
            return _dataContext.Employees.Where(e => employeeIDs.Contains(e.ID)).Select(e => e.DTO).ToList();
        }

        #endregion

        #region Contacts

        public ContactElement CreateContactElement(IGroupNode group, string name)
        {
            // The contact saved by the server is cast back and wrapped. Only groups derived from
            // GroupNode get the element added to their members.
            var element = new ContactElement((Contact)DataService.SaveDTO(new Contact { GroupKey = group.SettingID, Name = name }));
            (group as GroupNode)?.AllMembers.Add(element);
            return element;
        }

        /// <summary>
        /// Adds the phone to the contact and stores the contact.
        /// </summary>
        public ContactPhone CreatePhoneItem(ContactElement contact, ContactDetails details)
        {
            // The number serves as the extension and, for a mobile phone, also as the mobile
            // number. New phones are marked registered.
            var dto = new PhoneDTO { Name = details.Name, Extension = details.Number, Mobile = details.IsMobile ? details.Number : null, IsMobile = details.IsMobile, IsRegistered = true };
            // The phone is added to the DTO before the save, so the server stores the contact with
            // it. The element is added to the local phone list only after the save returns.
            contact.DTO.Phones.Add(dto);
            DataService.SaveDTO(contact.DTO);
            var phone = new ContactPhone(dto);
            contact.Phones.Add(phone);
            return phone;
        }

        /// <summary>
        /// Takes a ContactElement or its Contact out of the tree and off the server.
        /// </summary>
        public void RemoveCustomContact(object custom)
        {
            // Accepts a ContactElement or a Contact; any other object makes the cast throw.
            var contact = (custom as ContactElement)?.DTO ?? (Contact)custom;
            DataService.RemoveDTO(contact);
            // The contact is deleted on the server first, then from every contact group holding an
            // element with its ID. Removing inside the loop works because AllMembers enumerates a
            // copy.
            foreach (var group in _dataContext.Groups.OfType<ContactGroupNode>())
            {
                foreach (var element in group.AllMembers.OfType<ContactElement>().Where(e => e.DTO.ID == contact.ID))
                {
                    group.AllMembers.Remove(element);
                }
            }
        }

        public ContactGroupNode CreateContactGroup(string name, string groupKey, bool isGlobal)
        {
            // A global group has no owner; otherwise the logged in employee owns it.
            var dto = (ContactGroupDTO)DataService.SaveDTO(new ContactGroupDTO { Name = name, GroupKey = groupKey, IsGlobal = isGlobal, OwnerID = isGlobal ? (int?)null : EmployeeID });
            var group = new ContactGroupNode(_dataContext, dto);
            // Appended without a reload. The next GetCustomContacts replaces it, together with all
            // other contact groups, by the server's copies.
            _dataContext.Groups.Add(group);
            return group;
        }

        /// <summary>
        /// Replaces the contact groups of the tree with those on the server.
        /// </summary>
        public Task GetCustomContacts(Action callback)
        {
            return Task.Run(() =>
            {
                var groups = DataService.GetContactGroups(CompanyID, EmployeeID).Select(dto =>
                {
                    var group = new ContactGroupNode(_dataContext, dto);
                    dto.Contacts.ForEach(c => group.AllMembers.Add(new ContactElement(c)));
                    return group;
                }).ToList();
                // Keeps every group that is not a contact group, such as locations and the queue
                // group, and appends the new contact groups in a single Reset.
                _dataContext.Groups.Reset(_dataContext.Groups.Where(g => !(g is ContactGroupNode)).Concat(groups));
                // Called on the pool thread, after the swap.
                callback?.Invoke();
            });
        }

        public void RefreshCustomContacts()
        {
            // Blocks the caller until the reload is done.
            GetCustomContacts(null).Wait();
        }

        public Task AddContactToContactGroup(Contact contact)
        {
            return Task.Run(() => DataService.SaveDTO(contact));
        }

        #endregion

        #region Employees and states

        public Task<string> GetDefaultExtensionAsync(int employeeID) => Task.Run(() => DataService.GetDefaultExtension(employeeID));
        public Task<string> GetDefaultMobileAsync(int employeeID) => Task.Run(() => DataService.GetDefaultMobile(employeeID));
        public Task<string> GetDefaultExtensionForRightClickCallAsync(int employeeID) => Task.Run(() => DataService.GetDefaultExtensionForRightClickCall(employeeID));

        public void UpdateSpeedDails()
        {
            // Replaces the speed dials with those of the logged in employee.
            _dataContext.SpeedDials.Reset(DataService.GetSpeedDials(EmployeeID));
        }

        public Task<bool> GetCalendars()
        {
            return Task.Run(() =>
            {
                _dataContext.Calendars.Reset(DataService.GetCalendars(CompanyID));
                return true;
            });
        }

        public bool SetEmployeeState(int employeeID, int stateID)
        {
            return DataService.SetEmployeeState(employeeID, stateID);
        }

        public void PostponeState(int stateID, DateTime newEndTime)
        {
            // The new end time is sent to the server in UTC.
            DataService.PostponeState(EmployeeID, stateID, newEndTime.ToUniversalTime());
        }

        public void SaveEmployeeStateSchedule(Communicator.Services.DTO.EmployeeStateSchedule employeeStateSchedule)
        {
            DataService.SaveDTO(employeeStateSchedule);
        }

        /// <summary>
        /// The schedules with their times and dates in local time.
        /// </summary>
        public IList<Models.EmployeeStateSchedule> GetEmployeeStateSchedules(int employeeID)
        {
            // Adds the stored time of day to today's UTC date and converts the result. For
            // example, 07:00 UTC in a zone at UTC+2 gives 09:00, and 23:00 UTC gives 01:00 with
            // the day dropped. The offset used is the one in force today.
            TimeSpan Local(TimeSpan utc) => (DateTime.UtcNow.Date + utc).ToLocalTime().TimeOfDay;
            // Each day flag is true when the schedule's Days list holds that day.
            return DataService.GetEmployeeStateSchedules(employeeID).Select(s => new Models.EmployeeStateSchedule
            {
                Recurrence = new Recurrence
                {
                    LocalStartTime = Local(s.StartTime),
                    LocalEndTime = Local(s.EndTime),
                    Monday = s.Days.Contains(DayOfWeek.Monday),
                    Tuesday = s.Days.Contains(DayOfWeek.Tuesday),
                    Wednesday = s.Days.Contains(DayOfWeek.Wednesday),
                    Thursday = s.Days.Contains(DayOfWeek.Thursday),
                    Friday = s.Days.Contains(DayOfWeek.Friday),
                    Saturday = s.Days.Contains(DayOfWeek.Saturday),
                    Sunday = s.Days.Contains(DayOfWeek.Sunday),
                    LocalActiveFromDate = s.ActiveFrom.ToLocalTime(),
                    LocalActiveToDate = s.ActiveTo?.ToLocalTime()
                }
            }).ToList();
        }

        /// <summary>
        /// Passing null for both dates requests the history with no time bounds.
        /// </summary>
        public List<EmployeeStateEntry> GetStateHistory(int employeeID) => DataService.GetStateHistory(new List<int> { employeeID }, null, null);
        public List<EmployeeStateEntry> GetStateHistory(int employeeID, DateTime from, DateTime to) => DataService.GetStateHistory(new List<int> { employeeID }, from, to);
        public List<EmployeeStateEntry> GetStateHistory(List<int> employeeID, DateTime from, DateTime to) => DataService.GetStateHistory(employeeID, from, to);

        #endregion

        #region Calls and messages

        /// <summary>
        /// Kept here as well, as the history of this computer.
        /// </summary>
        public Task SetCallerHistory(string callerNumber, ITalkItem talkItem, SpeakingEnum callType)
        {
            // The time is stored in UTC and turned into local time when read back through
            // ToCallHistoryItem. CallType is stored as the enum's name.
            var entry = new CallHistoryEntry { Extension = talkItem.Number, Number = callerNumber, Name = talkItem.OtherName, CallType = callType.ToString(), Time = DateTime.UtcNow };
            // Added to the local list at once, while the copy for the server is sent on a pool
            // thread.
            lock (_localCallHistory) _localCallHistory.Add(entry);
            return Task.Run(() => DataService.AddCallHistory(entry));
        }

        public IList<CallHistoryItem> GetCallHistory(string extension, int take, int skip)
        {
            return DataService.GetCallHistory(extension, take, skip).Select(ToCallHistoryItem).ToList();
        }

        public IList<CallHistoryItem> GetLocalCallHistory(string extension, int take, int skip)
        {
            lock (_localCallHistory)
            {
                // Newest first: the list is reversed and filtered by extension before paging. So
                // skip 10 and take 5 give the 11th to 15th newest calls of that extension.
                return Enumerable.Reverse(_localCallHistory).Where(c => c.Extension == extension).Skip(skip).Take(take).Select(ToCallHistoryItem).ToList();
            }
        }

        private static CallHistoryItem ToCallHistoryItem(CallHistoryEntry entry)
        {
            // The stored name is parsed back into SpeakingEnum, and the UTC time is shown as local
            // time.
            return new CallHistoryItem { Number = entry.Number, Name = entry.Name, CallType = (SpeakingEnum)Enum.Parse(typeof(SpeakingEnum), entry.CallType), Time = entry.Time.ToLocalTime() };
        }

        public bool SendEmail(string subject, string message, string from, string to)
        {
            return DataService.SendEmail(subject, message, from, to);
        }

        public List<MessageLog> GetMessageLogs()
        {
            return DataService.GetMessageLogs(CompanyID);
        }

        public void GetSMSLog()
        {
            // Keeps only the message logs of the company whose type string is SMS.
            _dataContext.SmsLog.Reset(DataService.GetMessageLogs(CompanyID).Where(m => m.Type == "SMS"));
        }

        public void RemoveDTO(BaseSaveDTO dto)
        {
            DataService.RemoveDTO(dto);
        }

        public void RemoveDTO(List<BaseSaveDTO> dto)
        {
            // Removes the DTOs one by one. An exception stops the rest.
            dto.ForEach(RemoveDTO);
        }

        /// <summary>
        /// Stops the refresh of the session: after a reconnect the context is not loaded again.
        /// </summary>
        public void StopUpdateThreads()
        {
            // ReconnectToServices reads this flag, so a later reconnect does not load the context
            // again.
            StopRefresh = true;
        }

        #endregion
    }
}
