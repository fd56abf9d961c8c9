using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Models;
using System;
using System.Diagnostics;
using System.Deployment.Application;
using System.Linq;
using System.Reflection;
using System.Resources;
using ViewModels.Globals;
using ViewModels.Messages;
using System.Linq.Expressions;

namespace ViewModels
{
    public class AboutWindowViewModel : ViewModelBase
    {
        private string _version;
        /// <summary>
        /// The constructor sets all three fields to Connected, so until a status message arrives
        /// the display properties show machine names rather than status names.
        /// </summary>
        private ConnectionStatus AsteriskServiceStatus;
        private ConnectionStatus CommunicatoDataServiceStatus;
        private ConnectionStatus ChatServiceStatus;
        /// <summary>
        /// Starts true, is set to false by RefreshConnections, and becomes true again only when a
        /// progress message reports exactly 100.
        /// </summary>
        public bool ReconnectionCompleted { get; set; } = true;

        public AboutWindowViewModel(IGlobalProperty globalProperty)
        {
            GlobalProperty = globalProperty;
            // The handlers see only messages sent after construction. Statuses sent earlier are
            // missed, and the fields keep their initial Connected value.
            Messenger.Default.Register<ConnectionStatusMessage>(this, OnConnectionStatusMessageReceived);
            Messenger.Default.Register<ContextLoadingProgressMessage>(this, OnContextLoadingProgressMessageReceived);

            AsteriskServiceStatus = ConnectionStatus.Connected;
            CommunicatoDataServiceStatus = ConnectionStatus.Connected;
            ChatServiceStatus = ConnectionStatus.Connected;
        }

        private void OnContextLoadingProgressMessageReceived(ContextLoadingProgressMessage obj)
        {
            // Only an exact value of 100 counts; intermediate progress leaves the flag unchanged.
            if (obj.Loaded == 100)
            {
                ReconnectionCompleted = true;

                RaisePropertyChanged(() => ReconnectionCompleted);
            }
        }

        public IGlobalProperty GlobalProperty { get; set; }

        public IDataContext DataContext
        {
            get
            {
                return GlobalProperty.CurrentContext.DataContext;
            }
        }

        public string Title
        {
            get
            {
                return GlobalProperty.Title;
            }
        }

        public string CopyRightText
        {
            get
            {
                // The year comes from the system clock each time the property is read.
                return $"Copyright {GlobalProperty.WlCompany} © {DateTime.Now.Year}";
            }
        }

        public string Version
        {
            get
            {
                // The deployment check is skipped while a debugger is attached. When the
                // application is not network-deployed, reading CurrentDeployment throws; the empty
                // catch swallows that and leaves isDeployed false, so the assembly version is used
                // instead.
                bool isDeployed = false;
                try
                {
                    if (!Debugger.IsAttached)
                        isDeployed = ApplicationDeployment.CurrentDeployment != null;
                }
                catch { }
                if (isDeployed)
                {
                    Version version = ApplicationDeployment.CurrentDeployment.CurrentVersion;
                    _version = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";

                }
                else
                {
                    _version = GetVersionNumber();
                }

                return _version;
            }
        }

        /// <summary>
        /// Parses the entry assembly's full name back into an AssemblyName to read its version,
        /// formatted the same four-part way as the deployment branch.
        /// </summary>
        private string GetVersionNumber()
        {
            var assemblyName = Assembly.GetEntryAssembly().FullName;
            var assemblyInfo = new AssemblyName(assemblyName);
            return $"{assemblyInfo.Version.Major}.{assemblyInfo.Version.Minor}.{assemblyInfo.Version.Build}.{assemblyInfo.Version.Revision}";
        }

        public string AsteriskServiceConnection
        {
            get
            {
                if (AsteriskServiceStatus != ConnectionStatus.Connected)
                {
                    return AsteriskServiceStatus.ToString();
                }
                return GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskConnectedMachineName;
            }
        }

        public string CommunicatorServiceConnection
        {
            get
            {
                if (CommunicatoDataServiceStatus != ConnectionStatus.Connected)
                {
                    return CommunicatoDataServiceStatus.ToString();
                }
                return GlobalProperty.CurrentContext.CommunicatorHandler.CommunicatorConnectedMachineName;
            }
        }

        public string ChatServiceConnection
        {
            get
            {
                if (ChatServiceStatus != ConnectionStatus.Connected)
                {
                    return ChatServiceStatus.ToString();
                }
                return GlobalProperty.CurrentContext.CommunicatorHandler.ChatConnectedMachineName;
            }
        }

        public String InternalAsteriskVersion
        {
            get
            {
                string address = GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskConnectedAddress;
                if (!string.IsNullOrWhiteSpace(address))
                {
                    string[] version = address.Split(new string[] { "/v" }, StringSplitOptions.None).ElementAtOrDefault(1)?.Split('/');
                    return version?.FirstOrDefault();
                }
                return null;
            }
        }

        private RelayCommand _refreshConnectionsCommand;

        public RelayCommand RefreshConnectionsCommand
        {
            get
            {
                if (_refreshConnectionsCommand == null)
                {
                    // The command is created once, on first read, and cached. Both its execute and
                    // can-execute delegates go through RelayCommandHelper, which receives an
                    // expression for this property and the cached instance.
                    _refreshConnectionsCommand = new RelayCommand(async () =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => RefreshConnectionsCommand, _refreshConnectionsCommand, () => RefreshConnections());
                    },
                        () => RelayCommandHelper.GetCanExecuteBool(() => RefreshConnectionsCommand)
                    );
                }
                return _refreshConnectionsCommand;
            }
        }

        private void RefreshConnections()
        {
            // The flag is cleared and announced before reconnecting. If the order were reversed, a
            // 100% progress message sent during ReconnectToServices would be overwritten by false
            // and never restored.
            ReconnectionCompleted = false;
            RaisePropertyChanged(() => ReconnectionCompleted);
            GlobalProperty.CurrentContext.CommunicatorHandler.ReconnectToServices();
        }

        private RelayCommand _closeWindowCommand;

        public RelayCommand CloseWindowCommand
        {
            get
            {
                if (_closeWindowCommand == null)
                {
                    _closeWindowCommand = new RelayCommand(async () =>
                    {
                        await RelayCommandHelper.RunMethodAsync(() => CloseWindowCommand, _closeWindowCommand, () => CloseWindow());
                    },
                        () => RelayCommandHelper.GetCanExecuteBool(() => CloseWindowCommand)
                    );
                }
                return _closeWindowCommand;
            }
        }
        /// <summary>
        /// The owning view sets this action; while it is null, the close command does nothing.
        /// </summary>
        public Action CloseWindowAction { get; set; }

        private void CloseWindow()
        {
            CloseWindowAction?.Invoke();
        }
        private void OnConnectionStatusMessageReceived(ConnectionStatusMessage obj)
        {
            // Each case updates one field and notifies only its own display property; any other
            // service type is ignored.
            switch (obj.ServiceType)
            {
                case ServiceType.Asterisk:
                    AsteriskServiceStatus = obj.ConnectionStatus;
                    RaisePropertyChanged(() => AsteriskServiceConnection);

                    break;
                case ServiceType.CommunicatorData:
                    CommunicatoDataServiceStatus = obj.ConnectionStatus;
                    RaisePropertyChanged(() => CommunicatorServiceConnection);
                    break;
                case ServiceType.Chat:
                    ChatServiceStatus = obj.ConnectionStatus;
                    RaisePropertyChanged(() => ChatServiceConnection);
                    break;
                default:
                    break;
            }
        }
    }
}
