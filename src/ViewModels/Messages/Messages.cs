using System.Collections.Generic;
using Communicator.Services.DTO;
using ViewModels.Globals;

namespace ViewModels.Messages
{
    // Messages sent through the default Messenger between the parts of the program.

    /// <summary>
    /// Asks the phone control to call Number.
    /// </summary>
    public class PhoneControlMakeCallMessage
    {
        public PhoneControlMakeCallMessage(string number)
        {
            Number = number;
        }

        public string Number { get; }
    }

    /// <summary>
    /// Sent empty; the shared GlobalProperty writes itself into it.
    /// </summary>
    public class GlobalPropertyMessage
    {
        public IGlobalProperty GlobalProperty { get; set; }
    }

    public class ContextLoadingProgressMessage
    {
        public int Loaded { get; set; }
    }

    public class ConnectionStatusMessage
    {
        public ServiceType ServiceType { get; set; }
        public ConnectionStatus ConnectionStatus { get; set; }
    }

    /// <summary>
    /// Carries the functions granted at login.
    /// </summary>
    public class FunctionLoadFunctionsMessage
    {
        public IList<Function> Functions { get; set; }
    }

    public class MainLogoutMessage
    {
    }

    public class ChangeCurrentCompanyMessage
    {
    }

    public class OverviewClearAllMessage
    {
    }

    public class OverviewCloseMessage
    {
    }

    /// <summary>
    /// Asks for the softphone of the extension to be loaded; the receiver hands the softphone
    /// view model back through SoftphoneViewModel.
    /// </summary>
    public class LoadSoftphoneAsyncMessage
    {
        public LoadSoftphoneAsyncMessage(string companyID, string extension)
        {
            CompanyID = companyID;
            Extension = extension;
        }

        public string CompanyID { get; }
        public string Extension { get; }
        public SoftphoneViewModel SoftphoneViewModel { get; set; }
    }
}
