/*
 * Lists the rights an employee can hold, each with the fixed numeric ID the data service uses.
 */
namespace Models
{
    /// <summary>
    /// Rights granted to an employee. The numbers are the Function IDs the data service sends.
    /// </summary>
    public enum Functions
    {
        /// <summary>
        /// Changing a number would change which right a service ID maps to. Casting an ID that no
        /// member has gives an unnamed value rather than an error.
        /// </summary>
        AddAnyNumberToQueue = 1,
        AutoSyncOutlookAccess = 2,
        BlindTakeQueueCall = 3,
        Busylightaccess = 4,
        Busylightsettings = 5,
        CalendarAccess = 6,
        CallerHistoryAccess = 7,
        ChatAccess = 8,
        ChatMessageThreads = 9,
        CommunicatorDebugAccess = 10,
        ConfigurationCanSetPausereasonSettings = 11,
        ConfigurationCanSetSMSSettings = 12,
        Developer = 13,
        EmployeeGroupsListView = 14,
        Employeestatesaccess = 15,
        EnableNameLookup = 16,
        HandleAllTransfersOnBackend = 17,
        Hotkeysaccess = 18,
        MyGroupsListView = 19,
        PROCOMMUNICATORACCESS = 20,
        ProtocolHandlerAccess = 21,
        QueueGroupsListView = 22,
        RightClickUser = 23,
        Runprogramsaccess = 24,
        SMSOutlookNumberOrContactNumber = 25,
        SeeAllTalk = 26,
        ServiceCallAccess = 27,
        Softphone = 28,
        StateHistory = 29,
        SwitchboardView = 30,
        UserManagementView = 31,
        Watchaccess = 32
    }
}
