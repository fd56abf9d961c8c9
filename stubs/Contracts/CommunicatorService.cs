// Stand-in for the contract of the maker's communicator data service (a WCF service that is not
// available here): the operations and DTOs the project calls, and no more.
using System;
using System.Collections.Generic;
using CommonDTO;
using Communicator.Services.DTO;
using Communicator.Services.DTO.RunProgramDTOs;

namespace Communicator.Services.DTO
{
    /// <summary>
    /// Base of every DTO the client saves; ID 0 means not stored yet.
    /// </summary>
    public class BaseSaveDTO
    {
        public int ID { get; set; }
    }

    public class Function
    {
        public int ID { get; set; }
    }

    public class CompanyDTO
    {
        public int ID { get; set; }
    }

    public class PhoneDTO
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public string Mobile { get; set; }
        public bool IsMobile { get; set; }
        public string Email { get; set; }
        public string PhoneModel { get; set; }
        public bool IsRegistered { get; set; }
        public List<string> DDINumbers { get; set; } = new List<string>();
    }

    public class Employee
    {
        public int ID { get; set; }
        public int CompanyID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public string MetaData { get; set; }
        public string DefaultExtension { get; set; }
        public List<int> LocationIDs { get; set; } = new List<int>();
        public List<PhoneDTO> Phones { get; set; } = new List<PhoneDTO>();
    }

    /// <summary>
    /// Company and employee settings as JSON, applied over the local settings.
    /// </summary>
    public class SettingGroup
    {
        public string CompanySettings { get; set; }
        public string EmployeeSettings { get; set; }
    }

    public class LocationDTO
    {
        public int ID { get; set; }
        public int? ParentID { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
    }

    public class Contact : BaseSaveDTO
    {
        public string GroupKey { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public string MetaData { get; set; }
        public List<PhoneDTO> Phones { get; set; } = new List<PhoneDTO>();
    }

    public class ContactGroupDTO : BaseSaveDTO
    {
        public string Name { get; set; }
        public string GroupKey { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// A group that is not global is seen by its owner only.
        /// </summary>
        public bool IsGlobal { get; set; }
        public int? OwnerID { get; set; }
        public List<Contact> Contacts { get; set; } = new List<Contact>();
    }

    public class QueueMemberDTO
    {
        public string Name { get; set; }
        public string Iface { get; set; }
    }

    public class QueueDTO
    {
        public string Name { get; set; }
        public string Strategy { get; set; }
        public bool IsNoShow { get; set; }
        public List<QueueMemberDTO> Members { get; set; } = new List<QueueMemberDTO>();
    }

    public class MessageTemplateDTO : BaseSaveDTO
    {
        public string Subject { get; set; }
        public string Text { get; set; }
        public bool IsDefault { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsGlobal { get; set; }
        public int? OwnerID { get; set; }
        public List<int> EmployeeIDs { get; set; } = new List<int>();
        public List<int> LocationIDs { get; set; } = new List<int>();
    }

    public class StateTemplateDTO : BaseSaveDTO
    {
        public string Name { get; set; }
        public bool IsGlobal { get; set; }
        public int Order { get; set; }
        public int? OwnerID { get; set; }
    }

    public class TranslationLine
    {
        public string Language { get; set; }
        public string Key { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A state set on the days given from StartTime to EndTime (UTC), between ActiveFrom and
    /// ActiveTo.
    /// </summary>
    public class EmployeeStateSchedule : BaseSaveDTO
    {
        public int EmployeeID { get; set; }
        public int StateID { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public List<DayOfWeek> Days { get; set; } = new List<DayOfWeek>();
        public DateTime ActiveFrom { get; set; }
        public DateTime? ActiveTo { get; set; }
    }

    /// <summary>
    /// A state an employee was in, from From until To (UTC; none while it lasts).
    /// </summary>
    public class EmployeeStateEntry
    {
        public int EmployeeID { get; set; }
        public int StateID { get; set; }
        public DateTime From { get; set; }
        public DateTime? To { get; set; }
    }

    /// <summary>
    /// An SMS or e-mail that was sent.
    /// </summary>
    public class MessageLog
    {
        public string Type { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// A call of an extension with the other party's number, and how it was taken.
    /// </summary>
    public class CallHistoryEntry
    {
        public string Extension { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string CallType { get; set; }
        public DateTime Time { get; set; }
    }

    public class SpeedDial
    {
        public int EmployeeID { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
    }

    public class CalendarDTO
    {
        public int EmployeeID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The SIP account of one extension's softphone.
    /// </summary>
    public class Softphone
    {
        public string Extension { get; set; }
        public string Server { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}

namespace Communicator.Services.DTO.RunProgramDTOs
{
    public class RunProgramLocationDTO
    {
        public int LocationID { get; set; }
    }

    public class RunProgramDTO : BaseSaveDTO
    {
        public string Name { get; set; }
        public BackendService.Contracts.Enums.RunProgramSettings.ScopeType ScopeType { get; set; }
        public List<int> EmployeeIDs { get; set; } = new List<int>();
        public List<RunProgramLocationDTO> Locations { get; set; } = new List<RunProgramLocationDTO>();
    }
}

namespace Communicator.Services.Contracts.CallBack
{
    /// <summary>
    /// The client side of the data service's duplex contract; the service pushes nothing the
    /// project listens to.
    /// </summary>
    public class CommunicatorCallback
    {
    }
}

namespace Communicator.Services.Contracts
{
    public interface ICommunicatorDataService
    {
        /// <summary>
        /// Null when the user name or password is wrong.
        /// </summary>
        Employee Login(string username, string password);
        List<Function> GetFunctions(int employeeID);
        List<CompanyDTO> GetCompanies(int employeeID);
        SettingGroup GetSettings(int employeeID);
        List<Employee> GetEmployees(int companyID);
        List<LocationDTO> GetLocations(int companyID);
        /// <summary>
        /// The global groups and the employee's own, each with its contacts.
        /// </summary>
        List<ContactGroupDTO> GetContactGroups(int companyID, int employeeID);
        List<QueueDTO> GetQueues(int companyID);
        List<MessageTemplateDTO> GetMessageTemplates(int companyID, int employeeID);
        List<StateTemplateDTO> GetStateTemplates(int companyID, int employeeID);
        List<RunProgramDTO> GetRunPrograms(int companyID);
        List<TranslationLine> GetTranslations(string language);
        Softphone GetSoftphone(string extension);
        bool SetDefaultExtension(int companyID, int employeeID, string extension);
        BaseSaveDTO SaveDTO(BaseSaveDTO dto);
        void RemoveDTO(BaseSaveDTO dto);
        ResponseDTO SendSms(string from, List<string> to, string message);
        bool SendEmail(string subject, string message, string from, string to);
        List<MessageLog> GetMessageLogs(int companyID);
        void Log(string level, string message, string exception);

        string GetDefaultExtension(int employeeID);
        string GetDefaultMobile(int employeeID);
        string GetDefaultExtensionForRightClickCall(int employeeID);
        List<SpeedDial> GetSpeedDials(int employeeID);
        List<CalendarDTO> GetCalendars(int companyID);

        void AddCallHistory(CallHistoryEntry entry);
        /// <summary>
        /// Newest first, leaving out skip entries and returning at most take.
        /// </summary>
        List<CallHistoryEntry> GetCallHistory(string extension, int take, int skip);

        /// <summary>
        /// Ends the employee's current state and any schedule of the new state.
        /// </summary>
        bool SetEmployeeState(int employeeID, int stateID);
        /// <summary>
        /// The current state, if it is stateID, is planned to end at newEndTime.
        /// </summary>
        void PostponeState(int employeeID, int stateID, DateTime newEndTime);
        List<EmployeeStateSchedule> GetEmployeeStateSchedules(int employeeID);
        /// <summary>
        /// The entries of the employees; with dates only those that began in the range.
        /// </summary>
        List<EmployeeStateEntry> GetStateHistory(List<int> employeeIDs, DateTime? from, DateTime? to);
    }
}
