/*
 * Shared view-model state handed out through the messenger: the selected contact and company, the
 * phone command center, search settings, credentials, access rights and filling of <%Name%> text
 * tags. Setting SearchTxt arms one reusable one-shot timer. Its handler copies the search settings
 * into CurrentContext.DataContext and raises Elements, which filters and orders the groups
 * according to Mode. SetDefaultPhoneItem calls CheckPhoneType, which assigns CommandCenter from a
 * background task, and each new CommandCenter drops the cached PhoneConnectionIdentifier.
 * CurrentContext is built lazily and most reads and writes pass through it. Dispose stops the
 * timer and unregisters both messenger handlers.
 */
using Communicator.Commands;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Models;
using Models.ExtensionClasses;
using Models.Interfaces;
using Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using Helpers;
using System.Collections.ObjectModel;
using System.Diagnostics;
using ViewModels.Handlers;
using ViewModels.Messages;
using ViewModels.Handlers.PhoneIdentifyingStrategy;
using System.ComponentModel;
using System.Threading;
using System.Net.Http;
using ViewModels.Interfaces;
using Helpers.CyrptoService;
using System.Threading.Tasks;
using System.Security;
using System.Security.Cryptography;
using ViewModels.ExtensionMethods;
using Chat.Services.DTO;

namespace ViewModels.Globals
{
    /// <summary>
    /// This instance writes itself into every GlobalPropertyMessage it receives, so each sender
    /// gets this object and shares its selection, search and phone state.
    /// </summary>
    public class GlobalProperty : ObservableObject, IDisposable, IGlobalProperty
    {
        private readonly IUserSettings _userSettings;
        private readonly HttpCommunicator _httpCommunicator;
        /// <summary>
        /// Encrypts the stored password and can delete its key; TrySetPassword and TryGetPassword
        /// are its only users here.
        /// </summary>
        private readonly ICryptoService _cryptoService;

        private EmployeeElement _selectedContact;
        /// <summary>
        /// While true, UpdateElements returns without raising anything.
        /// </summary>
        public bool isRefreshInProgress { get; set; }
        private IPhoneCommandCenter _commandCenter;
        private Employee _employee;
        private IContextCenter _currentContext;
        private IPhoneConnectionIdentifier _phoneConnectionIdentifier;
        /// <summary>
        /// One timer serves both search and normal updates; the two start methods swap which
        /// Elapsed handler is attached.
        /// </summary>
        private System.Timers.Timer Timer;
        private CommunicatorMode _mode;
        private bool _searchOnMetaData;
        private bool _searchOnTitle;
        private bool _searchOnName;
        private bool _searchOnEmail;
        private bool _searchOnNumber;
        /// <summary>
        /// Starts as an empty string, so the timer handlers can call Trim on it before any text has
        /// been typed.
        /// </summary>
        private string _searchTxt = "";
        /// <summary>
        /// Name-to-value pairs for &lt;%Name%&gt; tags; ReplaceTagsWithSetVariables matches the
        /// names ignoring case and spaces inside the tag.
        /// </summary>
        public Dictionary<string, string> SetVariables { get; set; }

        #region INITIALIZE

        /// <summary>
        /// Registers both handlers on Messenger.Default with this instance as recipient;
        /// Dispose(true) unregisters them again.
        /// </summary>
        public GlobalProperty(IUserSettings userSettings, HttpCommunicator httpCommunicator, ICryptoService cryptoService)
        {
            _userSettings = userSettings;
            _httpCommunicator = httpCommunicator;
            _cryptoService = cryptoService;

            Messenger.Default.Register<GlobalPropertyMessage>(this, OnGlobalPropertyMessageReceived);
            Messenger.Default.Register<ContextLoadingProgressMessage>(this, OnContextLoadingProgressMessageReceived);
        }

        /// <summary>
        /// Answers a request: the sender reads obj.GlobalProperty after sending and gets this
        /// shared instance.
        /// </summary>
        private void OnGlobalPropertyMessageReceived(GlobalPropertyMessage obj)
        {
            obj.GlobalProperty = this;
        }

        #endregion INITIALIZE

        #region SELECTED CONTACT

        public EmployeeElement SelectedContact
        {
            get
            {
                return _selectedContact;
            }
            set
            {
                // Everything inside runs only when the contact actually changes; the CanMakeACall
                // notification at the end runs on every assignment, the same value included.
                if (_selectedContact != value)
                {
                    // The hidden flag moves from the previous contact to the new one: the old
                    // contact is shown again before the field is replaced.
                    if (_selectedContact != null)
                    {
                        _selectedContact.IsHidden = false;
                    }
                    _selectedContact = value;
                    // DataContext.SelectedContact is kept in step with this property, also when
                    // the new value is null.
                    CurrentContext.DataContext.SelectedContact = SelectedContact;
                    if (_selectedContact != null)
                    {
                        _selectedContact.IsHidden = true;
                        // isSnomPhone is true when the command center is a SnomCommandCenter,
                        // either directly or as the inner CommandCenter of a LoggingCommandCenter,
                        // which is how CheckPhoneType creates it. With no command center the flag
                        // keeps its previous value.
                        if (CommandCenter != null)
                        { _selectedContact.isSnomPhone = (CommandCenter as LoggingCommandCenter)?.CommandCenter is SnomCommandCenter || CommandCenter is SnomCommandCenter; }
                    }
                    // Also runs for null, which clears the stored employee and both stored
                    // extensions.
                    SaveContactInSettings(_selectedContact);

                    // The SelectedContact notification is sent only when
                    // DataContext.RaiseProperties allows it.
                    if (CurrentContext.DataContext.RaiseProperties)
                    {
                        RaisePropertyChanged(() => SelectedContact);
                    }
                }
                RaisePropertyChanged(() => CanMakeACall);
            }
        }

        /// <summary>
		/// UpdateConnectionMethod() startet den Prozess um den default extension zu identifizieren
		/// </summary>
		/// <param name="phone">PhoneItem</param>
		/// <param name="commandCenter">Commandcenter</param>
		public void UpdateConnectionMethod() { UpdateConnectionMethod(SelectedContact.DefaultExtension, CommandCenter); }
        /// <summary>
        /// Only phone is passed on. The identifier is made with the current CommandCenter.
        /// </summary>
        public void UpdateConnectionMethod(IPhoneItem phone, IPhoneCommandCenter commandCenter) => PhoneConnectionIdentifier.IdentifyConnectionMethod(phone);

        private void SaveContactInSettings(EmployeeElement selectedContact)
        {
            // Nothing is stored when the settings have no current company.
            var currentCompany = CurrentContext.CurrentSettings.CurrentCompany;
            if (currentCompany != null)
            {
                if (selectedContact != null)
                {
                    // For a non-null contact, each extension field is overwritten only when its
                    // source exists. A contact without a default extension or SMS mobile leaves
                    // the earlier stored number in place.
                    currentCompany.EmployeeID = selectedContact.DTO.ID;
                    if (selectedContact.DefaultExtension != null)
                    {
                        currentCompany.Extension = selectedContact.DefaultExtension.ExtensionInt;
                    }
                    if (selectedContact.MobileForSMS != null)
                    {
                        currentCompany.SMSExtension = selectedContact.MobileForSMS.ExtensionInt;
                    }
                }
                else
                {
                    currentCompany.EmployeeID = null;
                    currentCompany.Extension = null;
                    currentCompany.SMSExtension = null;
                }

            }
        }

        #endregion SELECTED CONTACT

        #region CURRENT COMPANY

        public Company CurrentCompany
        {
            get
            {
                return CurrentContext.DataContext.CurrentCompany;
            }
            set
            {

                // Runs only on a real change, so assigning the current company again has no
                // effect.
                if (CurrentContext.DataContext.CurrentCompany != value)
                {
                    CurrentContext.DataContext.CurrentCompany = value;
                    // Clearing the search text starts the normal-update timer, so the group list
                    // returns to normal mode for the new company.
                    SearchTxt = "";
                    RaisePropertyChanged(() => CurrentCompany);
                    if(SelectedContact != null) RaisePropertyChanged(() => SelectedContact);
                    Messenger.Default.Send(new ChangeCurrentCompanyMessage());
                    // The employee's company ID is written only when none is stored yet; a later
                    // company switch does not replace it here.
                    if (!CurrentContext.CurrentSettings.EmployeeSetting.CurrentCompanyID.HasValue)
                        CurrentContext.CurrentSettings.EmployeeSetting.CurrentCompanyID = value.Id;
                    // When the current company's overview is not set to open on startup, the
                    // overview is cleared and closed on each switch; a null OpenOnStartup counts
                    // as false.
                    if (!CurrentContext.CurrentSettings.CurrentCompany.Overview.OpenOnStartup.GetValueOrDefault())
                    {
                        Messenger.Default.Send(new OverviewClearAllMessage());
                        Messenger.Default.Send(new OverviewCloseMessage());
                    }
                        
                }
            }
        }

        #endregion CURRENT COMPANY

        public IPhoneCommandCenter CommandCenter
        {
            get
            {
                return _commandCenter;
            }
            set
            {
                // Assigning the same instance does nothing, so the existing identifier is kept.
                if (_commandCenter != value)
                {
                    _commandCenter = value;
                    // Dropping the identifier makes the next read of PhoneConnectionIdentifier
                    // build one with the new command center.
                    _phoneConnectionIdentifier = null;
                    // When alternative phone control is on, the connection method is identified at
                    // once. The parameterless overload reads SelectedContact.DefaultExtension, so
                    // a contact must be selected on this path.
                    if (CurrentContext.CurrentSettings.EmployeeSetting.AlternativePhoneControl.GetValueOrDefault())
                    {
                        UpdateConnectionMethod();
                    }
                    RaisePropertyChanged(() => CommandCenter);
                }
            }
        }

        public Employee Employee
        {
            get
            {
                return _employee;
            }
            set
            {
                _employee = value;
            }
        }

        public IContextCenter CurrentContext
        {
            get
            {
                // Created on first read and then kept; the ContextCenter receives this instance as
                // well as the user settings.
                if (_currentContext == null)
                {
                    _currentContext = new ContextCenter(_userSettings, this);

                }
                return _currentContext;
            }
        }
        public IPhoneConnectionIdentifier PhoneConnectionIdentifier
        {
            get
            {
                if (_phoneConnectionIdentifier == null)
                {
                    // The identifier receives the command center current at first access. A new
                    // CommandCenter drops it, so it is made again with that one.
                    _phoneConnectionIdentifier = new PhoneConnectionIdentifier(CurrentContext, CommandCenter);
                }
                return _phoneConnectionIdentifier;
            }
        }

        public IDataContext DataContext
        {
            get
            {
                // Shortcut to CurrentContext.DataContext, which builds the context on first use.
                return CurrentContext.DataContext;
            }
        }

        public bool AlternativePhoneControl
        {
            get
            {
                // False when no employee setting is loaded; a null setting value also counts as
                // false.
                return CurrentContext.CurrentSettings.EmployeeSetting != null ? CurrentContext.CurrentSettings.EmployeeSetting.AlternativePhoneControl.GetValueOrDefault() : false;
            }
        }

        public bool HandleAllTransfersOnBackend
        {
            get
            {
                // && binds before ?:, so the setting is read only when the
                // HandleAllTransfersOnBackend function is granted and an employee setting exists.
                // In every other case the result is false.
                return HaveAccess(Functions.HandleAllTransfersOnBackend) && CurrentContext.CurrentSettings.EmployeeSetting != null ? CurrentContext.CurrentSettings.EmployeeSetting.HandleAllTransfersOnBackend.GetValueOrDefault() : false;
            }
        }

        public CommunicatorMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                // No change notification is raised here; Elements raises Mode each time it is
                // read.
                if (_mode != value)
                {
                    _mode = value;
                }
            }
        }

        public bool SearchOnMetaData
        {
            get
            {
                return _searchOnMetaData;
            }
            set
            {
                // In search mode, reassigning SearchTxt to its own value restarts the search timer
                // when the text is longer than one character, so results are recomputed with the
                // new flag. The other four flag setters work the same way.
                if (_searchOnMetaData != value)
                {
                    _searchOnMetaData = value;
                    RaisePropertyChanged(() => SearchOnMetaData);
                    if (Mode == CommunicatorMode.Search)
                    {
                        SearchTxt = _searchTxt;
                        RaisePropertyChanged(() => SearchTxt);
                    }
                }
            }
        }
        public bool SearchOnTitle
        {
            get
            {
                return _searchOnTitle;
            }
            set
            {
                if (_searchOnTitle != value)
                {
                    _searchOnTitle = value;
                    RaisePropertyChanged(() => SearchOnTitle);
                    if (Mode == CommunicatorMode.Search)
                    {
                        SearchTxt = _searchTxt;
                        RaisePropertyChanged(() => SearchTxt);
                    }
                }
            }
        }
        public bool SearchOnName
        {
            get
            {
                return _searchOnName;
            }
            set
            {
                if (_searchOnName != value)
                {
                    _searchOnName = value;
                    RaisePropertyChanged(() => SearchOnName);
                    if (Mode == CommunicatorMode.Search)
                    {
                        SearchTxt = _searchTxt;
                        RaisePropertyChanged(() => SearchTxt);
                    }
                }
            }
        }
        public bool SearchOnEmail
        {
            get
            {
                return _searchOnEmail;
            }
            set
            {
                if (_searchOnEmail != value)
                {
                    _searchOnEmail = value;
                    RaisePropertyChanged(() => SearchOnEmail);
                    if (Mode == CommunicatorMode.Search)
                    {
                        SearchTxt = _searchTxt;
                        RaisePropertyChanged(() => SearchTxt);
                    }
                }
            }
        }
        public bool SearchOnNumber
        {
            get
            {
                return _searchOnNumber;
            }
            set
            {
                if (_searchOnNumber != value)
                {
                    _searchOnNumber = value;
                    RaisePropertyChanged(() => SearchOnNumber);
                    if (Mode == CommunicatorMode.Search)
                    {
                        SearchTxt = _searchTxt;
                        RaisePropertyChanged(() => SearchTxt);
                    }
                }
            }
        }
        public string SearchTxt
        {
            get
            {
                return _searchTxt;
            }
            set
            {

                // There is no equality check: assigning the same text raises the notification
                // again and restarts the timer.
                _searchTxt = value;
                RaisePropertyChanged(() => SearchTxt);


                // Empty or whitespace text schedules a normal update. The length test counts
                // spaces, so " a" (length 2) starts a search for the trimmed "a". A single
                // character stops any pending update and leaves Mode unchanged.
                if (String.IsNullOrWhiteSpace(SearchTxt))
                {
                    startNormalTimer();

                }
                else if (SearchTxt.Length > 1)
                {
                    startSearchTimer();


                }
                else
                {
                    if (Timer != null)
                    {

                        Timer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// True only while the last progress message reported exactly 100.
        /// </summary>
        private bool ContextLoaded { get; set; } = false;
        private void OnContextLoadingProgressMessageReceived(ContextLoadingProgressMessage obj)
        {
            if (obj.Loaded == 100)
            { ContextLoaded = true; }
            else
            { ContextLoaded = false; }
        }

        /// <summary>
        /// Lazy query over all groups, child groups included; Elements materializes it once with
        /// ToList.
        /// </summary>
        private IEnumerable<IGroupNode> GetFilteredSearchGroups()
        {
            return CurrentContext.DataContext.Groups.Where(GroupNodeSearchFilterFunc);
        }

        /// <summary>
        /// Groups that are not ContactGroupNode leave group null, so both key comparisons are false
        /// and only ContainText decides. Contact groups with either switchboard phonebook key are
        /// always excluded.
        /// </summary>
        private bool GroupNodeSearchFilterFunc(IGroupNode groupNode)
        {
            ContactGroupNode group = groupNode as ContactGroupNode;
            return !(group?.DTO.GroupKey == "Switchboard_phonebook")
                && !(group?.DTO.GroupKey == "Switchboard_globalphonebook")
                && groupNode.ContainText();
        }

        public IEnumerable<IGroupNode> Elements
        {
            get
            {

                if (CurrentContext != null)
                {
                    // Search mode lists matching groups at any depth, then drops the direct
                    // children of listed root location groups. Normal mode lists only visible root
                    // groups.
                    if (Mode == CommunicatorMode.Search)
                    {
                        // The getter raises Mode on every read, in both branches.
                        RaisePropertyChanged(() => Mode);

                        var filteredGroups = GetFilteredSearchGroups();

                        
                        var groups = filteredGroups.ToList();
                        // Keyed by SettingID; Add throws if two root CompanyLocationNode groups
                        // share a SettingID.
                        Dictionary<String, IGroupNode> parentGroups = new Dictionary<string, IGroupNode>();
                        if (groups.Count > 0)
                        {
                            
                            groups.ForEach(group =>
                            {
                                // Only root CompanyLocationNode groups become parents here.
                                if (group.Parent == null && group is CompanyLocationNode)
                                {
                                    parentGroups.Add(group.SettingID, group);
                                }
                            });
                            foreach (KeyValuePair<string, IGroupNode> parentGroup in parentGroups)
                            {
                                // Walks backwards so RemoveAt does not shift entries that are
                                // still to be visited. Example: [LocA (root), Sub1 and Sub2 with
                                // parent LocA, Other] becomes [LocA, Other]. Only direct children
                                // are removed, so a grandchild of LocA stays.
                                var i = groups.Count - 1;
                                while (!(i < 0))
                                {
                                    var groupNode = groups[i];
                                    if (groupNode.SettingID != parentGroup.Value.SettingID && groupNode.Parent != null && groupNode.Parent.SettingID == parentGroup.Value.SettingID)
                                    {
                                        groups.RemoveAt(i);
                                    }

                                    i--;
                                }
                            }
                        }

                        filteredGroups = groups;

                        // Counts members across the remaining groups, so SearchCount and
                        // IsBigSearch reflect the last read of Elements in search mode.
                        SearchCount = filteredGroups.Sum(l => l.Members.Count());
                        Debug.WriteLine("Search: "+ SearchCount.ToString());

                        // Sorted by Order, then by Name. The last key only matters when Order and
                        // Name are equal, and then non-queue groups come first because false sorts
                        // before true.
                        var orderedGroups = filteredGroups.OrderBy(o => o.Order).ThenBy(o => o.Name).ThenBy(o => o.Name == "Queues" || o is QueueGroup);
                        return orderedGroups;
                    }
                    else
                    {
                        RaisePropertyChanged(() => Mode);
                        
                        // Normal mode keeps root groups only, minus the two switchboard phonebook
                        // groups and hidden groups; the query is lazy and runs when the caller
                        // enumerates it.
                        var filteredGroups = CurrentContext.DataContext.Groups
                                        .Where(g =>
                                                g.Parent == null && !(g is ContactGroupNode && ((g as ContactGroupNode).DTO.GroupKey == "Switchboard_phonebook" || (g as ContactGroupNode).DTO.GroupKey == "Switchboard_globalphonebook")) && !g.IsHidden
                                                );

                        var orderedGroups = filteredGroups
                                    .OrderBy(o => o.Order)
                                    .ThenBy(o => o.Name);
                        return orderedGroups;
                    }
                }
                return null;
            }
        }

        public IEnumerable<IGroupNode> ConfrenceGroups
        {
            get
            {
                // Root conference groups that are not hidden, ordered by Order; the query runs
                // when enumerated.
                return CurrentContext.DataContext.Groups
                                .Where(g =>
                                        g.Parent == null && !g.IsHidden && g is ConfrenceGroup)
                                .OrderBy(g => g.Order);
            }
        }

        private int SearchInterval
        {
            get
            {
                if (HaveAccess(Functions.ChatMessageThreads))
                {
                    return 5;
                }
                else
                {
                    return 5;
                }
            }
        }

        private void startNormalTimer()
        {
            if (Timer == null)
            {
                Timer = new System.Timers.Timer();
                // Interval is in milliseconds, so the update runs about 5 ms after the last start.
                // AutoReset false makes the timer fire once per Start.
                Timer.Interval = SearchInterval;
                Timer.AutoReset = false;
            }
            else
            {
                // Stopping first replaces a pending update instead of running it, so rapid changes
                // lead to one update after the last one.
                Timer.Stop();
            }
            // Removing a handler that is not attached does nothing. After these three lines
            // DoNormalUpdate is the only attached handler, whatever the timer ran before.
            Timer.Elapsed -= new ElapsedEventHandler(DoSearchUpdate);
            Timer.Elapsed -= new ElapsedEventHandler(DoNormalUpdate);
            Timer.Elapsed += new ElapsedEventHandler(DoNormalUpdate);
            Timer.Start();
        }

        private void startSearchTimer()
        {
            if (Timer == null)
            {
                Timer = new System.Timers.Timer();
                Timer.Interval = SearchInterval;
                Timer.AutoReset = false;
            }
            else
            {
                Timer.Stop();
            }
            // Same swap as in startNormalTimer, leaving DoSearchUpdate as the only attached
            // handler.
            Timer.Elapsed -= new ElapsedEventHandler(DoNormalUpdate);
            Timer.Elapsed -= new ElapsedEventHandler(DoSearchUpdate);
            Timer.Elapsed += new ElapsedEventHandler(DoSearchUpdate);
            Timer.Start();
            Debug.WriteLine("Timer start");
        }

        /// <summary>
        /// Runs on a thread-pool thread because no synchronizing object is set on the timer, so the
        /// change notifications raised here come from that thread.
        /// </summary>
        private void DoNormalUpdate(object sender, EventArgs e)
        {
            Timer.Stop();
            Debug.WriteLine("Timer normal");
            if (CurrentContext != null && CurrentContext.DataContext != null)
            {
                // The normal path trims the text but keeps its case; the search path also
                // lowercases it.
                CurrentContext.DataContext.SearchText = SearchTxt.Trim();
            }

            // Mode is still Search while the flags are cleared. Each flag that was true reassigns
            // SearchTxt and restarts this timer, and that extra normal update finds all flags
            // false and stops there.
            ResetSearchParameters();
            RaisePropertyChanged(() => Elements);
            Mode = CommunicatorMode.Normal;
        }

        private void DoSearchUpdate(object sender, EventArgs e)
        {
            Timer.Stop();
            Debug.WriteLine("Timer search");
            if (CurrentContext != null && CurrentContext.DataContext != null)
            {

                // The five flags and the lowercased, trimmed text are copied together, so
                // DataContext filters with one consistent set.
                CurrentContext.DataContext.SearchOnMetaData = SearchOnMetaData;
                CurrentContext.DataContext.SearchOnTitle = SearchOnTitle;
                CurrentContext.DataContext.SearchOnName = SearchOnName;
                CurrentContext.DataContext.SearchOnEmail = SearchOnEmail;
                CurrentContext.DataContext.SearchOnNumber = SearchOnNumber;
                CurrentContext.DataContext.SearchText = SearchTxt.Trim().ToLower();
            }
            RaisePropertyChanged(() => Elements);
            Mode = CommunicatorMode.Search;
        }

        #region REDIAL NUMBER
        
        public string RedialNumber
        {
            get
            {
                return _redialNumber;
            }
            set
            {
                // The setter stores the number with this fixed prefix, and the getter returns the
                // prefixed text, so assigning the getter's value back adds the prefix a second
                // time. Setting the same bare number again compares equal and raises nothing.
                const string Keyword = "|#DM#|Redial|#DM#| ";
                if (_redialNumber != Keyword + value)
                {
                    _redialNumber = Keyword + value;
                    RaisePropertyChanged(() => RedialNumber);
                }
            }
        }
        private string _redialNumber;

        #endregion REDIAL NUMBER

        #region CREDENTIALS

        public string Username
        {
            get
            {
                return _userSettings.Username;
            }

            set
            {
                // Writes straight through to the user settings; IsDeveloper is raised as well so
                // bindings read it again.
                _userSettings.Username = value;
                RaisePropertyChanged(() => Username);
                RaisePropertyChanged(() => IsDeveloper);
            }
        }

        public string Password
        {
            get
            {
                // Each read goes through TryGetPassword, which can rewrite the stored value.
                return TryGetPassword();
            }

            set
            {
                TrySetPassword(value);
                RaisePropertyChanged(() => Password);
            }
        }

        private void TrySetPassword(string value)
        {
            // Null or empty is stored as given and the crypto key is deleted; any other value is
            // stored only in encrypted form.
            if (string.IsNullOrEmpty(value))
            {
                _userSettings.Password = value;
                _cryptoService.DeleteKeyFromContainer();
            }
            else
                _userSettings.Password = _cryptoService.Encrypt(value);
        }

        private string TryGetPassword()
        {
            // For a null password ?. yields null, and null is not false, so this branch is
            // skipped. A stored value that is not Base64 is taken as plain text: it is encrypted
            // in place and the plain text is returned.
            if (_userSettings.Password?.IsBase64() is false)
            {
                string decryptedPWD = _userSettings.Password;
                _userSettings.Password = _cryptoService.Encrypt(_userSettings.Password);
                return decryptedPWD;
            }
            else
            {
                if (_userSettings.Password != null)
                {
                    // Base64 text is treated as ciphertext. If decryption throws, the stored
                    // password is set to null and null is returned, so later reads also return
                    // null.
                    try
                    {
                        return _cryptoService.Decrypt(_userSettings.Password);
                    }
                    catch (Exception)
                    {
                        return _userSettings.Password = null;
                    }
                }
                return _userSettings.Password;
            }
        }

        public bool Autologin
        {
            get
            {
                return _userSettings.Autologin;
            }

            set
            {
                _userSettings.Autologin = value;
                RaisePropertyChanged(() => Autologin);
            }
        }

        #endregion CREDENTIALS

        #region HAS CHANGES

        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }

            set
            {
                if (_hasChanges != value)
                {
                    _hasChanges = value;
                    RaisePropertyChanged(() => HasChanges);
                }
            }
        }
        private bool _hasChanges;

        #endregion HAS CHANGES

        #region PHONE ITEMS

        public IPhoneItem SelectedPhoneItem
        {
            get
            {
                return _selectedPhoneItem;
            }

            set
            {
                if (_selectedPhoneItem != value)
                {
                    _selectedPhoneItem = value;
                    RaisePropertyChanged(() => SelectedPhoneItem);
                }
            }
        }
        private IPhoneItem _selectedPhoneItem;

        #endregion PHONE ITEMS

        #region WEBSTORE

        public String Title
        {
            get
            {
                // Never returns null. A null value passed to the setter is ignored, so Title
                // cannot be reset to null.
                return _title != null ? _title : "";
            }

            set
            {
                if (_title != value && value != null)
                {
                    _title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }
        private String _title;

        public String WlCompany
        {
            get
            {
                return _wlCompany;
            }
            set
            {
                if (_wlCompany != value)
                {
                    _wlCompany = value;
                    RaisePropertyChanged(() => WlCompany);
                }
            }
        }
        private String _wlCompany;

        public String WlProductName { get; set; }

        #endregion WEBSTORE

        public bool ConnectionToPhone
        {
            get
            {
                return _connectionToPhone;
            }

            set
            {
                if (_connectionToPhone != value)
                {
                    _connectionToPhone = value;
                    // CanMakeACall depends on ConnectionToPhone, so it is raised along with it.
                    RaisePropertyChanged(() => ConnectionToPhone);
                    RaisePropertyChanged(() => CanMakeACall);
                }
            }
        }
        private bool _connectionToPhone;

        private void ResetSearchParameters()
        {
            // Each setter raises its own change, and while Mode is Search a flag that actually
            // changes also reassigns SearchTxt.
            SearchOnEmail = false;
            SearchOnMetaData = false;
            SearchOnName = false;
            SearchOnTitle = false;
            SearchOnNumber = false;
        }

        #region GLOBAL  

        public bool IsDeveloper
        {
            get
            {
                // Access checks read CurrentFunctions; HaveAccess has the special cases.
                return HaveAccess(Functions.Developer);
            }
        }

        public bool CanChangeOthersState
        {
            get
            {
                return HaveAccess(Functions.SwitchboardView);
            }
        }

        public bool CanMakeACall
        {
            get
            {
                // Only an offline contact with no phone connection can be blocked. Every other
                // case, including no selected contact, returns true.
                if (SelectedContact is not null && SelectedContact.CallStatus == Models.EnumCallStatus.offline && ConnectionToPhone is false)
                {
                    if (CurrentContext !=null && CurrentContext.CurrentSettings != null && CurrentContext.CurrentSettings.CurrentCompany != null)
                    {
                        // In that case KnockOnIsActive decides, and null counts as false.
                        var isCallReady = CurrentContext?.CurrentSettings?.CurrentCompany?.KnockOnIsActive ?? false;
                        // The getter also stores its answer in IsCallReady, whose setter raises a
                        // notification on each read of CanMakeACall.
                        IsCallReady = isCallReady;
                        return isCallReady;
                    }
                    else
                    {
                        IsCallReady = false;
                        return false;
                    }
                    
                }
                else
                {
                    IsCallReady = true;
                    return true;
                }
            }
        }

        public bool IsCallReady
        {
            get
            {
                // A contact on lunch break reports ready, whatever value was last stored.
                if (SelectedContact?.CallStatus == Models.EnumCallStatus.lunch_break)
                { return true; }
                else return _isCallReady;
            }
            set
            {
                _isCallReady = value;
                RaisePropertyChanged(()=> IsCallReady);
            }
        }
        private bool _isCallReady;

        public ChatMember.StateEnum ChatStatus
        {
            get
            {
                return _chatStatus;
            }
            set
            {
                // Raises on every assignment, the same value included.
                _chatStatus = value;
                RaisePropertyChanged(() => ChatStatus);
            }
        }
        private ChatMember.StateEnum _chatStatus;

        #endregion GLOBAL



        #region STATE TEMPLATES
        public IEnumerable<StateTemplate> PrivateStateTemplateCollection
        {
            get
            {
                // The lock covers only building the query; Where and OrderBy run later, when the
                // caller enumerates the result.
                lock (_privateCollectionLock)
                {
                    return CurrentContext.DataContext.StateTemplates.Where(o => !o.IsGlobal).OrderBy(o => o.Order);
                }
            }
        }

        public IEnumerable<StateTemplate> GlobalStateTemplateCollection
        {
            get
            {
                lock (_globalCollectionLock)
                {
                    return CurrentContext.DataContext.StateTemplates.Where(o => o.IsGlobal).OrderBy(o => o.Order);
                }
            }
        }
        #endregion


        public bool IsVirtualizing 
        {
            get => _isvirtulizing;
            set
            {
                // No equality check here; RaiseIsVirtualizing only assigns when the value differs.
                _isvirtulizing = value;
                RaisePropertyChanged(() => IsVirtualizing);
            }
        }
        private bool _isvirtulizing;

        #region ReplaceTags
        public string ReplaceTags(string text, string callerNumber, string callerName, string ownCallerId, DateTime datetime)
        {
            // Null or empty text is returned unchanged before any replacement.
            if (string.IsNullOrEmpty(text)) { return text; }
            string _Text = text;
            try
            {
                //Workaround for backup calls. Originator contain: ownextension. TargetExtension
                if (callerNumber != null && callerNumber.Contains("B"))
                {
                    // Only the part before the first B is kept as the caller number; for example
                    // "201B305" becomes "201".
                    String[] numbers = callerNumber.Split('B');
                    callerNumber = numbers.FirstOrDefault();
                }
                
                // Order matters: caller tags first, then own and date tags, then SetVariables, and
                // last ClearAllTags removes any <%...%> still left. On an exception the text from
                // the last completed step is returned.
                _Text = ReplaceCallerTags(text, callerName, callerNumber, ownCallerId);
                _Text = ReplaceTags(_Text, datetime);
                _Text = ReplaceTagsWithSetVariables(_Text);
                _Text = ClearAllTags(_Text);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ReplaceTags(string text, string callerNumber, string callerName, DateTime datetime)");
            }
            return _Text;
        }
        public string ReplaceTagsWithSetVariables(string sourceText)
        {
            string _Text = sourceText;
            if(SetVariables != null && SetVariables.Any())
            {
                // The lazy .*? stops at the first %>, so "<%A%> <%B%>" gives two matches, not one
                // spanning both.
                MatchCollection _MatchCollection = Regex.Matches(_Text, $"<%.*?%>");
                if (_MatchCollection.Count > 0)
                {
                    foreach (Match _Match in _MatchCollection)
                    {
                        string _TagContent = _Match.Value.Replace("<%", "");
                        _TagContent = _TagContent.Replace("%>", "");
                        // The key match ignores case and spaces inside the tag: <% Room %> finds
                        // the key "room".
                        var foundKeyInSetVariables = SetVariables.Keys.FirstOrDefault(m => m.ToLower() == _TagContent.Trim().ToLower());
                        if(!String.IsNullOrEmpty(foundKeyInSetVariables))
                        {
                            // Replace changes every copy of the same tag text at once, so later
                            // matches of a repeated tag find nothing left. A null variable value
                            // removes the tag, because String.Replace removes occurrences when the
                            // new value is null.
                            _Text = _Text.Replace(_Match.Value, SetVariables.FirstOrDefault(m => m.Key.ToLower() == _TagContent.Trim().ToLower()).Value);
                        }
                        else
                        {
                            // Unknown tags are removed here. When SetVariables is null or empty
                            // none of this runs, and ClearAllTags removes such tags instead.
                            _Text = _Text.Replace(_Match.Value, "");
                        }
                    }
                }
            }

            return _Text;
        }
        /// <summary>
        /// Removes every &lt;%...%&gt; tag, known or not; it is the last step of the fill methods,
        /// so no unfilled tag remains in their output.
        /// </summary>
        public string ClearAllTags(string sourceText)
        {
            string _Text = sourceText;
            MatchCollection _MatchCollection = Regex.Matches(_Text, $"<%.*?%>");
            if (_MatchCollection.Count > 0)
            {
                foreach (Match _Match in _MatchCollection)
                {
                    _Text = _Text.Replace(_Match.Value, "");
                }
            }
            return _Text;
        }
        public string ReplaceCallerTags(string sourceText, string CallerName, string CallerNumber, string callerId)
        {
            string _CallerName = "CallerName";
            string _CallerNumber = "CallerNumber";
            string _OwnCallerId = "OwnCallerId";

            // Splitting on < and > puts each tag body in its own piece: "Hi <% CallerName %>!"
            // gives "Hi ", "% CallerName %" and "!". A piece that starts and ends with % is
            // treated as a tag.
            var _tags = sourceText.Split('<', '>');
            for (int i = 0; i < _tags.Length; i++)
            {
                if (_tags[i].StartsWith("%") && _tags[i].EndsWith("%"))
                {
                    // Splitting "% CallerName %" on % gives "", " CallerName " and "". The middle
                    // piece is compared trimmed and lowercased, and the exact text "<% CallerName
                    // %>", spaces included, is what gets replaced.
                    var _splitt = _tags[i].Split('%', '%');
                    for (int s = 0; s < _splitt.Length; s++)
                    {
                        if (_splitt[s].Trim().ToLower() == _CallerName.ToLower())
                        {
                            string _TagText = "<%" + _splitt[s] + "%>";
                            // Replacing in sourceText rather than in the pieces keeps the loop
                            // indexes valid while the text changes.
                            sourceText = sourceText.Replace(_TagText, CallerName);
                        }
                        else if (_splitt[s].Trim().ToLower() == _CallerNumber.ToLower())
                        {
                            string _TagText = "<%" + _splitt[s] + "%>";
                            sourceText = sourceText.Replace(_TagText, CallerNumber);
                        }
                        else if (_splitt[s].Trim().ToLower() == _OwnCallerId.ToLower())
                        {
                            string _TagText = "<%" + _splitt[s] + "%>";
                            sourceText = sourceText.Replace(_TagText, callerId);
                        }
                    }
                }
            }
            return sourceText;
        }
        public string ReplaceTagsForSMSandEmail(string sourceText)
        {
            string _Text = sourceText;
            try
            {
                // The own fields default to empty strings, so without a selected contact and
                // default extension the own tags are replaced by nothing.
                string ownName = "";
                string ownNumber = "";
                string ownEmail = "";
                if (SelectedContact != null && SelectedContact.DefaultExtension != null)
                {
                    ownName = SelectedContact.Name;
                    // The own number is the first DDINumbers entry if there is one, otherwise the
                    // extension.
                    ownNumber = (SelectedContact.DefaultExtension.DDINumbers.FirstOrDefault() != null) ? SelectedContact.DefaultExtension.DDINumbers.FirstOrDefault() : SelectedContact.DefaultExtension.Extension;
                    ownEmail = SelectedContact.DefaultExtension.Email;
                }
                // Uses Now, so Date and Time tags in SMS and email texts show the user's local time.
                _Text = ReplaceOwnAndDateTags(_Text, ownName, ownNumber, ownEmail, DateTime.Now);
                // Unlike ReplaceTags(text, datetime), this path also fills SetVariables and strips
                // the tags left over.
                _Text = ReplaceTagsWithSetVariables(_Text);
                _Text = ClearAllTags(_Text);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ReplaceTagsForSMSandEmail(string text, DateTime datetime)");
            }

            return _Text;
        }
        public string ReplaceTags(string text, DateTime datetime)
        {
            // On an exception the input text is returned unchanged.
            string _Text = text;
            try
            {
                string ownName = "";
                string ownNumber = "";
                string ownEmail = "";
                if (SelectedContact != null && SelectedContact.DefaultExtension != null)
                {
                    ownName = SelectedContact.Name;
                    ownNumber = (SelectedContact.DefaultExtension.DDINumbers.FirstOrDefault() != null) ? SelectedContact.DefaultExtension.DDINumbers.FirstOrDefault() : SelectedContact.DefaultExtension.Extension;
                    ownEmail = SelectedContact.DefaultExtension.Email;
                }
                _Text = ReplaceOwnAndDateTags(text, ownName, ownNumber, ownEmail, datetime);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ReplaceTags(string text, DateTime datetime)");
            }
            return _Text;
        }
        public string ReplaceOwnAndDateTags(string sourceText, string OwnName, string OwnNumber, string OwnEmail, DateTime SourceDate)
        {
            string _OwnName = "OwnName";
            string _OwnNumber = "OwnNumber";
            string _OwnEmail = "OwnEmail";
            string _Date = "Date";
            string _Time = "Time";
            string _DateTime = "DateTime";

            // Same piece splitting as ReplaceCallerTags, here matching six tag names.
            var _tags = sourceText.Split('<', '>');
            for (int i = 0; i < _tags.Length; i++)
            {
                if (_tags[i].StartsWith("%") && _tags[i].EndsWith("%"))
                {

                    var _splitt = _tags[i].Split('%', '%');
                    for (int s = 0; s < _splitt.Length; s++)
                    {
                        if (_splitt[s].Trim().ToLower() == _OwnName.ToLower())
                        {
                            string _TagText = "<%" + _splitt[s] + "%>";
                            sourceText = sourceText.Replace(_TagText, OwnName);
                        }
                        else if (_splitt[s].Trim().ToLower() == _OwnNumber.ToLower())
                        {
                            string _TagText = "<%" + _splitt[s] + "%>";
                            sourceText = sourceText.Replace(_TagText, OwnNumber);
                        }
                        else if (_splitt[s].Trim().ToLower() == _OwnEmail.ToLower())
                        {
                            string _TagText = "<%" + _splitt[s] + "%>";
                            sourceText = sourceText.Replace(_TagText, OwnEmail);
                        }
                        else if (_splitt[s].Trim().ToLower() == _Date.ToLower())
                        {
                            string _TagText = "<%" + _splitt[s] + "%>";
                            // Date, Time and DateTime use fixed custom patterns:
                            // day-month-four-digit year, 24-hour time with seconds, and both
                            // together without seconds.
                            sourceText = sourceText.Replace(_TagText, SourceDate.ToString("dd-MM-yyyy"));
                        }
                        else if (_splitt[s].Trim().ToLower() == _Time.ToLower())
                        {
                            string _TagText = "<%" + _splitt[s] + "%>";
                            sourceText = sourceText.Replace(_TagText, SourceDate.ToString("HH:mm:ss"));
                        }
                        else if (_splitt[s].Trim().ToLower() == _DateTime.ToLower())
                        {
                            string _TagText = "<%" + _splitt[s] + "%>";
                            sourceText = sourceText.Replace(_TagText, SourceDate.ToString("dd-MM-yyyy HH:mm"));
                        }
                    }
                }
            }
            return sourceText;
        }
        #endregion ReplaceTags


        #region DEFAULT PHONE ITEM

        public void SetDefaultPhoneItem(IPhoneItem item)
        {
            try
            {
                // With no selected contact, nothing is changed.
                if (SelectedContact != null)
                {
                    SelectedContact.DefaultExtension = item;

                    // CheckPhoneType reads the new default extension, so it must run after the
                    // assignment; its model detection finishes later on a background task.
                    CheckPhoneType();

                    // Stores the extension number in the current company settings before either
                    // save path runs.
                    CurrentContext.DataContext.CurrentSettings.CurrentCompany.Extension = item.ExtensionInt;
                    // When ShowStatusOldPriorty is off or unset, the default extension is sent
                    // through CommunicatorHandler and the contact takes the item's call status.
                    // When it is on, only the local settings are saved.
                    if (!DataContext.CurrentSettings.EmployeeSetting.ShowStatusOldPriorty.GetValueOrDefault(false))
                    {
                        CurrentContext.CommunicatorHandler.SetDefaultExtension(CurrentCompany.Id, SelectedContact.DTO.ID, item.Extension);
                        SelectedContact.CallStatus = item.CallStatus;
                    }
                    else
                    {
                        CurrentContext.SettingsHandler.SaveSettings();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SetDefaultPhoneItem(IPhoneItem item)");
            }
        }
        #endregion DEFAULT PHONE ITEM

        #region PHONE TYPE

        /// <summary>
        /// Methode wird beim wechsel des default extension aufgerufen
        /// Überprüft welcher phonemodel beim SelectedContact hinterlegt ist
        /// Setzt das füt die Anruftransfers zuständigen commandcenter
        /// 
        /// führt auch connection Methode für contact mit befehl updateconnectionmethod() aus
        /// </summary>
        public void CheckPhoneType()
        {
            try
            {
                if (SelectedContact == null) return;  //Es ist kein contact selected
                if (SelectedContact.DefaultExtension == null) return;  //es ist kein default extension beim contact selected
                if (CurrentCompany == null) return;
                // With Softphone access and an active softphone for the company, the softphone
                // command center is set synchronously and model detection is skipped.
                if (HaveAccess(Functions.Softphone))
                {
                    if (CurrentContext.CurrentSettings.CurrentCompany.Softphone.IsActive.GetValueOrDefault())
                    {
                        SetupSoftphone(CurrentCompany.Id.ToString(), SelectedContact.DefaultExtension.Extension);
                        ConnectionToPhone = true;
                        return;
                    }
                }
                // Model detection runs on a thread-pool task. CommandCenter and ConnectionToPhone
                // are set from that thread, after this method has returned. The tasks run one at a
                // time, each for the default extension chosen now, and one whose extension is no
                // longer the default sets nothing.
                var defaultExtension = SelectedContact.DefaultExtension;
                var task = new Task(() =>
                {
                    lock (_phoneTypeLock)
                    {

                        try
                        {
                            if (defaultExtension != SelectedContact?.DefaultExtension) return;

                            string phoneModel = defaultExtension.PhoneModel;

                            if (phoneModel == null)
                            {
                                ConnectionToPhone = false;
                                CommandCenter = null;
                                return;
                            }

                            // Yealink is chosen when the model contains that name, ignoring case,
                            // or when the trimmed model starts with T followed by a digit. Any
                            // other non-empty model gets a Snom command center wrapped in
                            // LoggingCommandCenter.
                            if (phoneModel.IndexOf("Yealink", StringComparison.OrdinalIgnoreCase) >= 0 || Regex.IsMatch(phoneModel.Trim(), "^T\\d", RegexOptions.IgnoreCase))
                            {
                                CommandCenter = new YeaLinkCommandCenter();
                            }
                            else if (!string.IsNullOrEmpty(phoneModel))
                            {
                                // SelectedContact's isSnomPhone check looks inside this wrapper.
                                CommandCenter = new LoggingCommandCenter(new SnomCommandCenter());
                            }
                            else
                            {
                                CommandCenter = null;
                            }
                            // Each CommandCenter assignment above runs its setter, which drops the
                            // connection identifier and may identify the connection method.
                            if (CommandCenter != null)
                            {
                                ConnectionToPhone = true;
                            }
                            else
                            {
                                ConnectionToPhone = false;
                            }

                            // When the company is locked to an IP but no IP is set, the connection
                            // is reported as off even though a command center exists.
                            if (CurrentContext != null && CurrentContext.CurrentSettings.CurrentCompany.LockIP.GetValueOrDefault() && string.IsNullOrWhiteSpace(CurrentContext.CurrentSettings.CurrentCompany.IP))
                            {
                                ConnectionToPhone = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "CheckPhoneType() 1. ex");
                        }
                    }

                });

                // Start queues the task on the default scheduler; exceptions raised inside the
                // lock are logged by the inner catch.
                task.Start();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "CheckPhoneType() 2. ex");
            }
        }

        #region SOFTPHONE
        public void SetupSoftphone(String companyID, string extension)
        {
            try
            {
                // If constructing the softphone center throws, the error is logged and
                // CommandCenter keeps its previous value.
                CommandCenter = new SoftphoneCommandCenter(companyID, extension);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SetupSoftphone(string companyID, string extension)");
            }
        }
        #endregion SOFTPHONE

        #endregion PHONE TYPE

        #region IDisposable Support

        public void Dispose()
        {
            // Passes true so the timer and the messenger registrations are released.
            Dispose(true);
        }

        public void RaisePropertyChangedMessageTemplate()
        {
            int? messageTemplateID;
            if (DataContext.CurrentSettings.EmployeeSetting.DefaultMessageTemplateID.HasValue)
                messageTemplateID = DataContext.CurrentSettings.EmployeeSetting.DefaultMessageTemplateID;

            // If no template is flagged IsDefault, the first template's ID becomes the employee's
            // default template ID. The notification is raised either way.
            if (MessageTemplates != null && MessageTemplates.Count() > 0)
            {
                if (!MessageTemplates.Any(m => m.IsDefault))
                {
                    var messageTemplate = MessageTemplates.FirstOrDefault();

                    DataContext.CurrentSettings.EmployeeSetting.DefaultMessageTemplateID = messageTemplate.DTO.ID;

                }
            }

            RaisePropertyChanged(() => MessageTemplates);
        }





        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is disposed and cleared, so a later SearchTxt change creates a new
                // one.
                if (Timer != null)
                {
                    Timer.Dispose();
                    Timer = null;
                }

                // Clears the dictionary in place, so anyone else holding the same dictionary sees
                // it empty.
                SetVariables?.Clear();

                Messenger.Default.Unregister<GlobalPropertyMessage>(this, OnGlobalPropertyMessageReceived);
                Messenger.Default.Unregister<ContextLoadingProgressMessage>(this, OnContextLoadingProgressMessageReceived);
            }
        }



        #region Enum
        /// <summary>
        /// Returns null for null or non-enum values, and for values without a DescriptionAttribute,
        /// because First or GetField then throws and the catch leaves result null.
        /// </summary>
        public string GetDescription<T>(T EnumValue)
        {
            string result = null;

            if ((EnumValue == null) || (!typeof(T).IsEnum))
                return result;

            try
            {
                var attributes = EnumValue.GetType().GetField(EnumValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                result = (attributes.First() as DescriptionAttribute).Description;
            }
            catch { }
            return result;
        }

        public List<String> GetAllDescriptions<T>()
        { 
            List<string> result = new();

            // A non-enum T gives an empty list.
            if (!typeof(T).IsEnum)
                return result;

            var values = Enum.GetValues(typeof(T));
            var valueList = values.Cast<T>();
            var attributesForValues = valueList.Select(e => e.GetType().GetField(e.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false));


            // All or nothing: the query runs inside the try, so one value without a
            // DescriptionAttribute leaves the result empty.
            try { result = attributesForValues.Select(o => (o.First() as DescriptionAttribute).Description).ToList(); } catch { }

            return result;
        }





        /// <summary>
        /// Returns the first value, in the order Enum.GetValues gives, whose description equals the
        /// text exactly, case included, or else default(T). T must be an enum, since Enum.GetValues
        /// throws for other types.
        /// </summary>
        public T GetFirstValueFromDescription<T>(string describtion)
        {
            if (describtion == null)
                return default(T);

            var values = Enum.GetValues(typeof(T));
            var valueList = values.Cast<T>();
            foreach (var elem in valueList)
            {

                if (describtion == GetDescription(elem))
                    return elem;
            }
            return default(T);
        }

        #endregion


        #endregion IDisposable Support




        #region STATES HELPER

        /// <summary>
        /// Raises both template collections so bindings run their queries again; errors thrown by
        /// handlers are logged.
        /// </summary>
        public void RaiseStateTemplateCollections()
        {
            try
            {
                RaisePropertyChanged(() => PrivateStateTemplateCollection);
                RaisePropertyChanged(() => GlobalStateTemplateCollection);
            }
            catch(Exception ex)
            {
                Logger.LogError(ex);
            }
        }

        /// <summary>
        /// Saves each template's DTO one at a time through CommunicatorHandler. An exception stops
        /// the loop and is logged, so the templates after it are not saved.
        /// </summary>
        public void SaveStateTemplates()
        {
            try
            {
                if (CurrentContext.DataContext.StateTemplates != null)
                {
                    foreach (var item in CurrentContext.DataContext.StateTemplates)
                    {
                        CurrentContext.CommunicatorHandler.SaveDTO(item.DTO);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
        }

        /// <summary>
        /// Locks to prevent race conditions between templates <see cref="PrivateStateTemplateCollection"/> <see cref="GlobalStateTemplateCollection"/>
        /// </summary>
        private object _privateCollectionLock = new object();
        /// <summary>
        /// Locks to prevent race conditions with templates.
        /// </summary>
        private object _globalCollectionLock = new object();
        /// <summary>
        /// Lets one phone model detection of <see cref="CheckPhoneType"/> run at a time.
        /// </summary>
        private object _phoneTypeLock = new object();

        
        #endregion
        public void RaiseIsVirtualizing()
        {


            // ForceOn and ForceOff assign the value only when it differs; any other option leaves
            // IsVirtualizing as it is.
            switch (DataContext.CurrentSettings.EmployeeSetting.VirtualizingOption)
            {
                case EnumRunOptions.ForceOn:
                    if (!_isvirtulizing)
                    {
                        IsVirtualizing = true;
                    }
                    break;
                case EnumRunOptions.ForceOff:
                    if (_isvirtulizing)
                    {
                        IsVirtualizing = false;
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// indicates which Employee (Contact) is current selected SwitchBoardEmployee
        /// </summary>
        public EmployeeElement SwitchboardSelectedContactElement
        {
            get => _switchboardSelectedContactElement;
            // After the notification, MessageHandler is told about the new selection; assigning
            // the same value does nothing.
            set
            {
                if (_switchboardSelectedContactElement != value)
                {
                    _switchboardSelectedContactElement = value;
                    RaisePropertyChanged(() => SwitchboardSelectedContactElement);
                    MessageHandler.SwitchboardSelectedContactChanged();
                }
            }
        }


        public ContactElement ContactToEdit { get; set; }

        private EmployeeElement _switchboardSelectedContactElement;

        /// <summary>
        /// Gibt Alle MessageTemplates zurück die in CurrentContext.DataContext.MessageTemplates sind
        /// </summary>
        public IEnumerable<MessageTemplate> MessageTemplates
        {
            get {
                
                // ToList builds a new list on each read, so every caller enumerates its own
                // snapshot.
                return CurrentContext.DataContext.MessageTemplates.ToList();
            }
        }

        public IEnumerable<MessageTemplate> LocationBasedMessageTemplates
        {
            get
            {
                var templates = CurrentContext.DataContext.MessageTemplates;
                // Private and global templates pass without touching SelectedContact; the others
                // need SelectedContact to be set. The query runs when enumerated and reads the
                // selection current at that time. The location match compares location names with
                // the contact's ParentLocations.
                return templates.Where(template => template.IsPrivate || template.IsGlobal || template.Employees.Any(employee => employee.ID == SelectedContact.ID) ||
                                                        template.CompanyLocations.Any(location => SelectedContact.ParentLocations.Contains(location.Name)));
            }
            
        }
        private ObservableCollection<Functions> _currentFunction;
        public ObservableCollection<Functions> CurrentFunctions
        {
            get
            {
                // Created empty on first read, so HaveAccess never sees null.
                if (_currentFunction == null)
                {
                    _currentFunction = new ObservableCollection<Functions>();
                }
                return _currentFunction;
            }
            set
            {
                if (_currentFunction != value)
                {
                    _currentFunction = value;
                    RaisePropertyChanged(() => CurrentFunctions);
                }
            }
        }


        /// <summary>
        /// set/getter for searchis enabled
        /// </summary>
        private bool _searchIsEnable = false;
        public bool SearchIsEnable { get => _searchIsEnable; set 
            {
                _searchIsEnable = value;
                RaisePropertyChanged("SearchIsEnable");
            } 
        }

        private bool _isloadingComplated = false;
        public bool IsLoadingComplated { get => _isloadingComplated; set
            {
                _isloadingComplated = value;
                RaisePropertyChanged("IsLoadingComplated");
            }
        }




        /// <summary>
        /// With empty CurrentFunctions, every function is denied except MyGroupsListView, which is
        /// always granted. The employee and queue group list views are also granted by
        /// UserManagementView.
        /// </summary>
        public bool HaveAccess(Functions function)
        {
            if (function == Functions.EmployeeGroupsListView)
                return CurrentFunctions.Contains(function) || CurrentFunctions.Contains(Functions.UserManagementView);            
            
            if(function == Functions.QueueGroupsListView)
                return CurrentFunctions.Contains(function) || CurrentFunctions.Contains(Functions.UserManagementView);
            
            if(function == Functions.MyGroupsListView)
                return true;
            
            return CurrentFunctions.Contains(function);
        }

        public int SearchCount
        {
            get { return _searchCount; }
            set
            {
                if (_searchCount != value)
                {
                  _searchCount = value;
                  RaisePropertyChanged(() => SearchCount);
                }
            }
        }
        private int _searchCount;

        public bool IsBigSearch
        {
            get
            {
                // Each read increments counter and writes it to debug output. The result is true
                // above 25, so 26 members counts as big and 25 does not.
                counter++;
                Debug.WriteLine(counter);
                return SearchCount > 25;
            }
        }
        int counter = 0;




        public async Task<IHttpRequestResult> RunConfiguredWebRequestAsync(WebRequestInfo wri)
		{
			// Maps the stored method with ToHttpMethod and passes the header, the body and 15
			// seconds as promotesCanceledToTimeout to RequestCoreAsync.
			return await _httpCommunicator.RequestCoreAsync(wri.Method.ToHttpMethod(), wri.Url, headers: wri.Header, content: wri.Body, promotesCanceledToTimeout: TimeSpan.FromSeconds(15));
		}

		public async Task<IHttpRequestResult<TResult>> RunConfiguredWebRequestAsync<TResult>(WebRequestInfo wri)
		{
			// Same request, with the response typed as TResult.
			return await _httpCommunicator.RequestCoreAsync<TResult>(wri.Method.ToHttpMethod(), wri.Url, headers: wri.Header, content: wri.Body, promotesCanceledToTimeout: TimeSpan.FromSeconds(15));
		}





		#region UPDATE ELEMENTS

		public void UpdateElements()
        {
            // Skipped entirely while a refresh is in progress.
            if (!isRefreshInProgress)
            {
                RaisePropertyChanged(() => CanMakeACall);
                RaisePropertyChanged(() => Elements);
                RaisePropertyChanged(() => CurrentCompany);
                if (SelectedContact != null)
                {
                    SelectedContact.RaiseCallStatus();
                    RaisePropertyChanged(() => SelectedContact);
                    SelectedContact.RaiseSelectedContact();

                    // Identifies the connection method again for the selected contact's default
                    // extension on every update.
                    UpdateConnectionMethod();
                }
            }
        }

        public void UpdateConfrences()
        {
            // Elements is raised only when a conference group exists and is visible; the selected
            // contact is refreshed regardless.
            if (DataContext.ConferenceGroup != null && !DataContext.ConferenceGroup.IsHidden)
                RaisePropertyChanged(() => Elements);
            if (SelectedContact != null)
            {
                SelectedContact.RaiseCallStatus();
                RaisePropertyChanged(() => SelectedContact);
                SelectedContact.RaiseSelectedContact();
            }
        }

        #endregion UPDATE ELEMENTS
    }
}
