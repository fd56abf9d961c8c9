// Stand-in for the maker's communicator data service and the SMS service behind it (servers not
// available here): answers from the seed data and keeps in memory what it is given. Queue members
// and phone registration it reads from the PBX stand-in, as the real service reads the PBX.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonDTO;
using Communicator.Services.Contracts;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class DataServiceStandIn : ICommunicatorDataService
    {
        public class Account
        {
            public int EmployeeID { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public List<int> Functions { get; set; } = new List<int>();
            public JObject Settings { get; set; } = new JObject();
            public string RightClickExtension { get; set; }
        }

        public class SentSms
        {
            public string From { get; set; }
            public List<string> To { get; set; }
            public string Message { get; set; }
        }

        public class LogEvent
        {
            public string Level { get; set; }
            public string Message { get; set; }
            public string Exception { get; set; }
        }

        private readonly object _lock = new object();
        private readonly AsteriskStandIn _pbx;
        private List<CompanyDTO> _companies;
        private List<Account> _accounts;
        private List<Employee> _employees;
        private List<LocationDTO> _locations;
        private List<QueueDTO> _queues;
        private List<TranslationLine> _translations;
        private List<Softphone> _softphones;
        private List<SpeedDial> _speedDials;
        private List<CalendarDTO> _calendars;
        private Dictionary<Type, List<BaseSaveDTO>> _saved;
        private int _lastID = 1000;

        public DataServiceStandIn(JObject seed, AsteriskStandIn pbx)
        {
            _pbx = pbx;
            Load(seed);
        }

        public List<SentSms> Sms { get; } = new List<SentSms>();
        public List<LogEvent> LogEvents { get; } = new List<LogEvent>();
        public List<MessageLog> MessageLogs { get; } = new List<MessageLog>();
        public List<CallHistoryEntry> CallHistory { get; } = new List<CallHistoryEntry>();
        public List<EmployeeStateEntry> StateHistory { get; } = new List<EmployeeStateEntry>();

        public void Load(JObject seed)
        {
            lock (_lock)
            {
                _companies = Seed.List<CompanyDTO>(seed, "companies");
                _accounts = Seed.List<Account>(seed, "accounts");
                _employees = Seed.List<Employee>(seed, "employees");
                _locations = Seed.List<LocationDTO>(seed, "locations");
                _queues = Seed.List<QueueDTO>(seed, "queues");
                _translations = Seed.List<TranslationLine>(seed, "translations");
                _softphones = Seed.List<Softphone>(seed, "softphones");
                _speedDials = Seed.List<SpeedDial>(seed, "speedDials");
                _calendars = Seed.List<CalendarDTO>(seed, "calendars");
                _saved = new Dictionary<Type, List<BaseSaveDTO>>
                {
                    [typeof(ContactGroupDTO)] = Seed.List<ContactGroupDTO>(seed, "contactGroups").ToList<BaseSaveDTO>(),
                    [typeof(Contact)] = Seed.List<Contact>(seed, "contacts").ToList<BaseSaveDTO>(),
                    [typeof(MessageTemplateDTO)] = Seed.List<MessageTemplateDTO>(seed, "messageTemplates").ToList<BaseSaveDTO>(),
                    [typeof(StateTemplateDTO)] = Seed.List<StateTemplateDTO>(seed, "stateTemplates").ToList<BaseSaveDTO>(),
                    [typeof(RunProgramDTO)] = Seed.List<RunProgramDTO>(seed, "runPrograms").ToList<BaseSaveDTO>(),
                    [typeof(EmployeeStateSchedule)] = Seed.List<EmployeeStateSchedule>(seed, "stateSchedules").ToList<BaseSaveDTO>()
                };
                Sms.Clear();
                LogEvents.Clear();
                MessageLogs.Clear();
                CallHistory.Clear();
                StateHistory.Clear();
                StateHistory.AddRange(Seed.List<EmployeeStateEntry>(seed, "stateHistory"));
            }
        }

        private List<T> Saved<T>() where T : BaseSaveDTO
        {
            lock (_lock) return _saved.TryGetValue(typeof(T), out var items) ? items.Cast<T>().ToList() : new List<T>();
        }

        private Account AccountOf(int employeeID)
        {
            lock (_lock) return _accounts.FirstOrDefault(a => a.EmployeeID == employeeID) ?? new Account();
        }

        private Employee EmployeeOf(int employeeID)
        {
            lock (_lock) return _employees.FirstOrDefault(e => e.ID == employeeID);
        }

        public Employee Login(string username, string password)
        {
            Account account;
            lock (_lock) account = _accounts.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase) && a.Password == password);
            return account == null ? null : EmployeeOf(account.EmployeeID);
        }

        public List<Function> GetFunctions(int employeeID)
        {
            return AccountOf(employeeID).Functions.Select(id => new Function { ID = id }).ToList();
        }

        public List<CompanyDTO> GetCompanies(int employeeID)
        {
            var employee = EmployeeOf(employeeID);
            lock (_lock) return _companies.Where(c => c.ID == employee?.CompanyID).ToList();
        }

        public SettingGroup GetSettings(int employeeID)
        {
            var settings = AccountOf(employeeID).Settings;
            return new SettingGroup
            {
                CompanySettings = settings["CompanySettings"]?.ToString(),
                EmployeeSettings = settings["EmployeeSettings"]?.ToString()
            };
        }

        public List<Employee> GetEmployees(int companyID)
        {
            lock (_lock)
            {
                var employees = _employees.Where(e => e.CompanyID == companyID).ToList();
                employees.SelectMany(e => e.Phones).ToList().ForEach(p => p.IsRegistered = _pbx.IsRegistered(p.Extension) ?? p.IsRegistered);
                return employees;
            }
        }

        public List<LocationDTO> GetLocations(int companyID)
        {
            lock (_lock) return _locations.ToList();
        }

        public List<ContactGroupDTO> GetContactGroups(int companyID, int employeeID)
        {
            var contacts = Saved<Contact>();
            var groups = Saved<ContactGroupDTO>().Where(g => g.IsGlobal || g.OwnerID == employeeID).ToList();
            groups.ForEach(g => g.Contacts = contacts.Where(c => c.GroupKey == g.GroupKey).ToList());
            return groups;
        }

        public List<QueueDTO> GetQueues(int companyID)
        {
            lock (_lock)
            {
                _queues.ForEach(q => q.Members = _pbx.MembersOf(q.Name));
                return _queues.ToList();
            }
        }

        /// <summary>
        /// The company's templates, of the private ones only the employee's own.
        /// </summary>
        public List<MessageTemplateDTO> GetMessageTemplates(int companyID, int employeeID)
        {
            return Saved<MessageTemplateDTO>().Where(t => !t.IsPrivate || t.OwnerID == employeeID).ToList();
        }

        public List<StateTemplateDTO> GetStateTemplates(int companyID, int employeeID)
        {
            return Saved<StateTemplateDTO>().Where(t => t.IsGlobal || t.OwnerID == employeeID).ToList();
        }

        public List<RunProgramDTO> GetRunPrograms(int companyID)
        {
            return Saved<RunProgramDTO>();
        }

        public List<TranslationLine> GetTranslations(string language)
        {
            lock (_lock) return _translations.Where(t => t.Language == language).ToList();
        }

        public Softphone GetSoftphone(string extension)
        {
            lock (_lock) return _softphones.FirstOrDefault(s => s.Extension == extension);
        }

        public bool SetDefaultExtension(int companyID, int employeeID, string extension)
        {
            var employee = EmployeeOf(employeeID);
            if (employee == null) return false;
            employee.DefaultExtension = extension;
            return true;
        }

        /// <summary>
        /// Stores the DTO, replacing the one with its ID; a new one (ID 0) gets an ID.
        /// </summary>
        public BaseSaveDTO SaveDTO(BaseSaveDTO dto)
        {
            lock (_lock)
            {
                if (!_saved.TryGetValue(dto.GetType(), out var items))
                {
                    _saved[dto.GetType()] = items = new List<BaseSaveDTO>();
                }
                if (dto.ID == 0) dto.ID = ++_lastID;
                items.RemoveAll(d => d.ID == dto.ID);
                items.Add(dto);
                return dto;
            }
        }

        public void RemoveDTO(BaseSaveDTO dto)
        {
            lock (_lock)
            {
                if (_saved.TryGetValue(dto.GetType(), out var items)) items.RemoveAll(d => d.ID == dto.ID);
            }
        }

        public ResponseDTO SendSms(string from, List<string> to, string message)
        {
            lock (_lock)
            {
                Sms.Add(new SentSms { From = from, To = to, Message = message });
                MessageLogs.Add(new MessageLog { Type = "SMS", From = from, To = string.Join(",", to), Text = message, Time = DateTime.UtcNow });
            }
            return new ResponseDTO { Success = true, Message = "Sent to " + to.Count };
        }

        public bool SendEmail(string subject, string message, string from, string to)
        {
            lock (_lock) MessageLogs.Add(new MessageLog { Type = "Email", From = from, To = to, Subject = subject, Text = message, Time = DateTime.UtcNow });
            return true;
        }

        public List<MessageLog> GetMessageLogs(int companyID)
        {
            lock (_lock) return MessageLogs.ToList();
        }

        public string GetDefaultExtension(int employeeID)
        {
            return EmployeeOf(employeeID)?.DefaultExtension;
        }

        public string GetDefaultMobile(int employeeID)
        {
            return EmployeeOf(employeeID)?.Phones.FirstOrDefault(p => p.IsMobile)?.Mobile;
        }

        /// <summary>
        /// The account's own choice, else the default extension.
        /// </summary>
        public string GetDefaultExtensionForRightClickCall(int employeeID)
        {
            return AccountOf(employeeID).RightClickExtension ?? GetDefaultExtension(employeeID);
        }

        public List<SpeedDial> GetSpeedDials(int employeeID)
        {
            lock (_lock) return _speedDials.Where(d => d.EmployeeID == employeeID).ToList();
        }

        public List<CalendarDTO> GetCalendars(int companyID)
        {
            lock (_lock) return _calendars.ToList();
        }

        public void AddCallHistory(CallHistoryEntry entry)
        {
            lock (_lock) CallHistory.Add(entry);
        }

        public List<CallHistoryEntry> GetCallHistory(string extension, int take, int skip)
        {
            lock (_lock) return Enumerable.Reverse(CallHistory).Where(c => c.Extension == extension).Skip(skip).Take(take).ToList();
        }

        /// <summary>
        /// The entry that has not ended; a postponed one ends in the future.
        /// </summary>
        private EmployeeStateEntry CurrentState(int employeeID, DateTime now)
        {
            return StateHistory.LastOrDefault(e => e.EmployeeID == employeeID && (e.To == null || e.To > now));
        }

        public bool SetEmployeeState(int employeeID, int stateID)
        {
            if (!Saved<StateTemplateDTO>().Any(t => t.ID == stateID)) return false;
            var now = DateTime.UtcNow;
            lock (_lock)
            {
                var current = CurrentState(employeeID, now);
                if (current != null) current.To = now;
                StateHistory.Add(new EmployeeStateEntry { EmployeeID = employeeID, StateID = stateID, From = now });
                foreach (var schedule in _saved[typeof(EmployeeStateSchedule)].Cast<EmployeeStateSchedule>().Where(s => s.EmployeeID == employeeID && s.StateID == stateID))
                {
                    schedule.ActiveTo = now;
                }
            }
            return true;
        }

        public void PostponeState(int employeeID, int stateID, DateTime newEndTime)
        {
            lock (_lock)
            {
                var current = CurrentState(employeeID, DateTime.UtcNow);
                if (current?.StateID == stateID) current.To = newEndTime;
            }
        }

        public List<EmployeeStateSchedule> GetEmployeeStateSchedules(int employeeID)
        {
            return Saved<EmployeeStateSchedule>().Where(s => s.EmployeeID == employeeID).ToList();
        }

        public List<EmployeeStateEntry> GetStateHistory(List<int> employeeIDs, DateTime? from, DateTime? to)
        {
            lock (_lock)
            {
                return StateHistory.Where(e => employeeIDs.Contains(e.EmployeeID) && (from == null || e.From >= from) && (to == null || e.From <= to)).ToList();
            }
        }

        public void Log(string level, string message, string exception)
        {
            lock (_lock) LogEvents.Add(new LogEvent { Level = level, Message = message, Exception = exception });
        }
    }
}
