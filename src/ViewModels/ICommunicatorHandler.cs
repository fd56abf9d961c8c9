using System;
using AsteriskService.Services.DTO.Events;
using Communicator.Services.DTO;
using Models;
using Models.Enums;
using Models.Tree.Contacts;
using Models.Tree.Interfaces;
using AsteriskService.Services.Contracts.Callback;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ViewModels
{
    /// <summary>
    /// Owns the connections to the phone, data and chat services, and the calls made through them.
    /// </summary>
    public interface ICommunicatorHandler : IHandler
    {
        event ChatServiceChanged ChatServiceChangedEvent;
        event EventHandler StateTemplateUpdated;
        /// <summary>
        /// Each service has an address and machine name for the connection status shown to the
        /// user.
        /// </summary>
        string AsteriskConnectedAddress { get; }
        string AsteriskConnectedMachineName { get; }
        string CommunicatorConnectedAddress { get; }
        string CommunicatorConnectedMachineName { get; }
        string ChatConnectedAddress { get; }
        string ChatConnectedMachineName { get; }

        /// <summary>
        /// Handles the connection to the chat service
        /// </summary>
        IChatServiceHandler ChatServiceHandler { get; }

        /// <summary>
        /// Receives the call events pushed by the phone service.
        /// </summary>
        BaseAsteriskCallback AsteriskCallbackService { get; }
        AsteriskServiceHandler AsteriskServiceHandler { get; set; }

        /// <summary>
        /// Most calls below need a successful login first.
        /// </summary>
        bool LoggedIn { get; set; }
        /// <summary>
        /// When set, refresh work is skipped.
        /// </summary>
        bool StopRefresh { get; set; }

        /// <summary>
        /// Starts other services that are dependent on login
        /// </summary>
        /// <param name="company"></param>
        /// <param name="isRefresh"></param>
        void Start(Company company, bool isRefresh);
        /// <summary>
        /// Returns false when the services could not be created; companyID may be null.
        /// </summary>
        bool CreateServices(string accessToken, int? companyID);
        void OpenLogStream();
        /// <summary>
        /// Returns whether the SMS was sent.
        /// </summary>
        Task<bool> SendSMS(string from, string[] to, string message);
        bool SendEmail(string subject, string message, string from, string to);
        void StopUpdateThreads();
        /// <summary>
        /// Stores the call under the caller's number together with the way it was taken.
        /// </summary>
        Task SetCallerHistory(string callerNumber, ITalkItem talkItem, SpeakingEnum callType);
        ContactPhone CreatePhoneItem(ContactElement contact, ContactDetails details);
        ContactElement CreateContactElement(IGroupNode group, string name);
        /// <summary>
        /// Gets the default extension of the employee
        /// </summary>
        /// <param name="employeeID">The employee to get the extension for</param>
        /// <returns>The extension of the user</returns>
        Task<String> GetDefaultExtensionAsync(int employeeID);

        /// <summary>
        /// Returns the employee's default mobile number.
        /// </summary>
        Task<String> GetDefaultMobileAsync(int employeeID);

        /// <summary>
        /// Returns the extension used when calling from the right-click menu.
        /// </summary>
        Task<String> GetDefaultExtensionForRightClickCallAsync(int employeeID);


        IList<TranslationLine> GetTranslations(string language);
        /// <summary>
        /// Deletes the stored record behind the given DTO.
        /// </summary>
        void RemoveDTO(BaseSaveDTO dto);

        void RemoveDTO(List<BaseSaveDTO> dto);

        void RemoveCustomContact(object custom);

        /// <summary>
        /// Returns the saved DTO as the server sends it back.
        /// </summary>
        BaseSaveDTO SaveDTO(BaseSaveDTO dto);

        /// <summary>
        /// take and skip page the history; for example take 20, skip 40 returns entries 41 to 60.
        /// </summary>
        IList<CallHistoryItem> GetCallHistory(string extension, int take, int skip);

        /// <summary>
        /// Local history uses the same paging.
        /// </summary>
        IList<CallHistoryItem> GetLocalCallHistory(string extension, int take, int skip);

        IList<Models.EmployeeStateSchedule> GetEmployeeStateSchedules(int employeeID);

        Communicator.Services.DTO.Softphone GetSoftphoneData(string extension);
        /// <summary>
        /// Reloads the speed dials from the server.
        /// </summary>
        void UpdateSpeedDails();

        /// <summary>
        /// Sends a request to the server that sets the employee to the specified state
        /// If the state is part of a schedule, that schedule will be stopped.
        /// </summary>
        /// <param name="employeeID"></param>
        /// <param name="stateID"></param>
        /// <returns></returns>
        bool SetEmployeeState(int employeeID, int stateID);
        /// <summary>
        /// Reloads custom contacts from the server.
        /// </summary>
        void RefreshCustomContacts();


        /// <summary>
        /// Sends a message to the server that postpones the next state schedule change
        /// </summary>
        /// <param name="stateID">The ID of the stateTemplate that you want to postpone the end time of</param>        
        void PostponeState(int stateID, DateTime newEndTime);

        /// <summary>
        /// Sends an updated employee state schedule to the server
        /// </summary>
        /// <param name="employeeStateSchedule"></param>
        void SaveEmployeeStateSchedule(Communicator.Services.DTO.EmployeeStateSchedule employeeStateSchedule);

        /// <summary>
        /// Creates a <see cref="ContactGroupNode"/> and adds it to the tree
        /// </summary>
        /// <param name="name">The groupname</param>
        /// <param name="groupKey">The groupkey</param>
        /// <param name="isGlobal">True if the group should be seen by everyone in the workspace</param>
        /// <returns></returns>
        ContactGroupNode CreateContactGroup(String name, string groupKey, bool isGlobal);

        /// <summary>
        /// The callback runs when loading has finished.
        /// </summary>
        Task GetCustomContacts(Action callback);

        /// <summary>
        /// Adds the contact to its group on the server.
        /// </summary>
        Task AddContactToContactGroup(Contact contact);

        /// <summary>
        /// Login to receive access to the rest of the communicator service interface
        /// </summary>
        /// <returns></returns>
        Employee Login();

        /// <summary>
        /// Retrieves a list of calendars from the server for the employees who share a workspace
        /// </summary>
        Task<bool> GetCalendars();

        /// <summary>
        /// Loads data from the server into the shared state; raise the matching properties
        /// afterwards.
        /// </summary>
        Task GetStateTemplates();
        Task GetRunPrograms();

        Task GetMessageTemplates();

        /// <summary>
        /// Loads the SMS history.
        /// </summary>
        void GetSMSLog();

        /// <summary>
        /// The overload without dates returns the full history, and the others are limited to the
        /// from-to range.
        /// </summary>
        List<EmployeeStateEntry> GetStateHistory(int employeeID);
        List<EmployeeStateEntry> GetStateHistory(int employeeID, DateTime from, DateTime to);
        List<EmployeeStateEntry> GetStateHistory(List<int> employeeID, DateTime from, DateTime to);

        /// <summary>
        /// Stores the extension that calls from this employee go through.
        /// </summary>
        void SetDefaultExtension(int companyID, int employeeID, string defaultExtension);

        /// <summary>
        /// Returns the server paths configured for a service type.
        /// </summary>
        List<string> GetServicePaths(ServiceTypeEnum type);

        /// <summary>
        /// Drops the service connections and opens them again.
        /// </summary>
        void ReconnectToServices();

        /// <summary>
        /// Closes the service connections.
        /// </summary>
        void DisconnectServices();

        /// <summary>
        /// Returns the SMS and e-mail log.
        /// </summary>
        List<MessageLog> GetMessageLogs();
        /// <summary>
        /// Reads the service path from the file at fullPath.
        /// </summary>
        string ReadServicePath(string fullPath);
    }
}
