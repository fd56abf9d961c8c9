/*
 * Converts the function IDs received at login into the set of granted features in
 * GlobalProperty.CurrentFunctions, and exposes each feature as a bool property for views to bind
 * to. A FunctionLoadFunctionsMessage resets that set, refills it from the IDs the enum defines,
 * and advances LoginProgress to 85, then 90, then 95. The same pass caches two flags, raises
 * change notifications, and may append " Pro" to the title. Most access properties are computed on
 * each read through GlobalProperty.HaveAccess, so views see a new value only after PropertyChanged
 * is raised, which happens again on logout.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ViewModels.Globals;
using ViewModels.Messages;

namespace ViewModels
{
    /// <summary>
    /// Handles functions.
    /// </summary>
    public class FunctionsViewModel : ViewModelBase
    {
        #region bools
        private bool _canSeeAllTalkAccess = false;
        /// <summary>
        /// Stored rather than computed; it is assigned from SeeAllTalk in SetFunctions. Change
        /// notification is raised only when the value actually differs. BlindTakeCall reads this
        /// flag.
        /// </summary>
        public bool CanSeeAllTalkAccess
        {
            get => _canSeeAllTalkAccess;
            set
            {
                if (_canSeeAllTalkAccess != value)
                {
                    _canSeeAllTalkAccess = value;
                    RaisePropertyChanged(() => CanSeeAllTalkAccess);
                }
            }
        }

        private bool _rightClickUser = false;
        /// <summary>
        /// Stored in the same way, from the RightClickUser function.
        /// </summary>
        public bool RightClickUsers
        {
            get => _rightClickUser;
            set
            {
                if (_rightClickUser != value)
                {
                    _rightClickUser = value;
                    RaisePropertyChanged(() => RightClickUsers);
                }
            }
        }
        #endregion

        #region Functions
        public IGlobalProperty GlobalProperty { get; set; }

        /// <summary>
        /// Registers this instance with the shared messenger, so both handlers run whenever those
        /// messages are sent, for as long as the registration lasts.
        /// </summary>
        public FunctionsViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;

            Messenger.Default.Register<FunctionLoadFunctionsMessage>(this, OnFunctionLoadFunctionsMessageReceived);
            Messenger.Default.Register<MainLogoutMessage>(this, OnMainLogoutMessageReceived);

        }
        /// <summary>
        /// The order matters here: functions are loaded first, which sets progress to 85 and then
        /// 90. The log stream is opened only afterwards, and progress is finally set to 95.
        /// </summary>
        private void OnFunctionLoadFunctionsMessageReceived(FunctionLoadFunctionsMessage obj)
        {
            LoadFunctions(obj.Functions);
            GlobalProperty.CurrentContext.CommunicatorHandler.OpenLogStream();
            GlobalProperty.CurrentContext.DataContext.LoginProgress = 95;
        }

        /// <summary>
        /// Re-raises every computed property so that bound views re-evaluate HaveAccess against
        /// whatever state logout leaves behind.
        /// </summary>
        private void OnMainLogoutMessageReceived(MainLogoutMessage obj)
        {
            RaiseProperties();
        }

        /// <summary>
        /// Each of these properties stores nothing and queries HaveAccess on every read.
        /// </summary>
        public bool EmployeeStateAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.Employeestatesaccess);
            }
        }
        public bool WatchAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.Watchaccess);
            }
        }
        public bool HotkeysAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.Hotkeysaccess);
            }
        }
        public bool RunProgramsAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.Runprogramsaccess);
            }
        }
        public bool CalendarAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.CalendarAccess);
            }
        }
        public bool BusyLightAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.Busylightaccess);
            }
        }
        public bool BusyLightSettingsAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.Busylightsettings);
            }
        }
        public bool URLServiceAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.ServiceCallAccess);
            }
        }
        public bool TelLinkAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.ProtocolHandlerAccess);
            }
        }
        public bool AutoSyncOutlookAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.AutoSyncOutlookAccess);
            }
        }
        public bool CommunicatorDebugAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.CommunicatorDebugAccess);
            }
        }
        public bool StateHistoryAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.StateHistory);
            }
        }
        public bool ChatAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.ChatAccess);
            }
        }
        /// <summary>
        /// True only when the function is granted and SeeAllTalk is not. For example, with both
        /// granted CanSeeAllTalkAccess is true, so this returns false.
        /// </summary>
        public bool BlindTakeCall
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.BlindTakeQueueCall) && CanSeeAllTalkAccess == false;
            }
        }
        public bool CompanySMS
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.ConfigurationCanSetSMSSettings);
            }
        }
        public bool DNDPauseSettings
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.ConfigurationCanSetPausereasonSettings);
            }
        }
        public bool HandleAllTransfersOnBackendAccess
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.HandleAllTransfersOnBackend);
            }
        }

        public bool CallerHistoryAccess
        {
            get
            {
                // Requires both the granted function and the employee's ShowCallerHistory setting.
                // It reads through CurrentContext.CurrentSettings on every access.
                return GlobalProperty.HaveAccess(Functions.CallerHistoryAccess) && GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.ShowCallerHistory == true;
            }
        }

        public bool EnableNameLookup
        {
            get
            {
                return GlobalProperty.HaveAccess(Functions.EnableNameLookup);
            }
        }
        #endregion

        #region SetMethods
        /// <summary>
        /// Replaces CurrentFunctions with a new empty collection, so grants from an earlier load
        /// are dropped. Calling SetFunctions directly adds to the existing collection instead.
        /// </summary>
        public void LoadFunctions(IList<Communicator.Services.DTO.Function> functions)
        {
            GlobalProperty.CurrentFunctions = new ObservableCollection<Functions>();
            GlobalProperty.CurrentContext.DataContext.LoginProgress = 85;

            SetFunctions(functions);
        }

        public void SetFunctions(IList<Communicator.Services.DTO.Function> functions)
        {
            foreach (var function in functions)
            {
                // IDs that have no Functions member are skipped silently, and each defined ID is
                // added as its enum value.
                if (Functions.IsDefined(typeof(Functions), function.ID))
                {
                    GlobalProperty.CurrentFunctions.Add((Functions)function.ID);
                }
            }
            GlobalProperty.CurrentContext.DataContext.LoginProgress = 90;

            // Evaluated after the loop so that HaveAccess sees the newly added functions.
            CanSeeAllTalkAccess = GlobalProperty.HaveAccess(Functions.SeeAllTalk);
            RightClickUsers = GlobalProperty.HaveAccess(Functions.RightClickUser);
            // Runs after CanSeeAllTalkAccess is assigned, so that BlindTakeCall is re-read with
            // the new flag.
            RaiseProperties();

            if (GlobalProperty.HaveAccess(Functions.PROCOMMUNICATORACCESS))
            {
                ChangeCommunicatorToProVersion();
            }
        }
        #endregion

        #region HelperMethods
        /// <summary>
        /// Every computed access property that views bind to needs a line here, otherwise the view
        /// keeps its old value.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged(() => EmployeeStateAccess);
            RaisePropertyChanged(() => WatchAccess);
            RaisePropertyChanged(() => HotkeysAccess);
            RaisePropertyChanged(() => RunProgramsAccess);
            RaisePropertyChanged(() => CalendarAccess);
            RaisePropertyChanged(() => URLServiceAccess);
            RaisePropertyChanged(() => TelLinkAccess);
            RaisePropertyChanged(() => AutoSyncOutlookAccess);
            RaisePropertyChanged(() => BusyLightAccess);
            RaisePropertyChanged(() => BusyLightSettingsAccess);
            RaisePropertyChanged(() => ChatAccess);
            RaisePropertyChanged(() => CommunicatorDebugAccess);
            RaisePropertyChanged(() => HandleAllTransfersOnBackendAccess);
            RaisePropertyChanged(() => CallerHistoryAccess);
            RaisePropertyChanged(() => EnableNameLookup);
            RaisePropertyChanged(() => StateHistoryAccess);
            RaisePropertyChanged(() => BlindTakeCall);
            RaisePropertyChanged(() => CompanySMS);
            RaisePropertyChanged(() => DNDPauseSettings);
        }

        private void ChangeCommunicatorToProVersion()
        {
            // The comparison is lowercased, so a title already ending in "pro" in any casing is
            // left alone. For example, "Communicator" becomes "Communicator Pro", and a second
            // call leaves it unchanged.
            if (!GlobalProperty.Title.ToLower().EndsWith("pro"))
            {
                GlobalProperty.Title += " Pro";
            }
        }
        #endregion
    }
}
