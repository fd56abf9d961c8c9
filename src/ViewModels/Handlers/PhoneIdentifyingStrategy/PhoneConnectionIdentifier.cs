using Communicator.Commands;
using Models;
using ViewModels.Interfaces;

namespace ViewModels.Handlers.PhoneIdentifyingStrategy
{
    /// <summary>
    /// Asks the phone service how to reach a phone. The phone's address is offered only when a
    /// command center can control the phone directly.
    /// </summary>
    public class PhoneConnectionIdentifier : IPhoneConnectionIdentifier
    {
        private readonly IContextCenter _contextCenter;
        private readonly IPhoneCommandCenter _commandCenter;

        public PhoneConnectionIdentifier(IContextCenter contextCenter, IPhoneCommandCenter commandCenter)
        {
            _contextCenter = contextCenter;
            _commandCenter = commandCenter;
        }

        public void IdentifyConnectionMethod(IPhoneItem phone)
        {
            if (!(phone is PhoneItem phoneItem)) return;
            var asteriskServiceHandler = _contextCenter.CommunicatorHandler.AsteriskServiceHandler;
            string ip = _commandCenter == null ? null : asteriskServiceHandler.GetExtensionIP(_contextCenter.CurrentSettings.CurrentCompany.CompanyID.GetValueOrDefault(), phone.Extension);
            phoneItem.ConnectionMethod = asteriskServiceHandler.GetConnectionMethodToPhone(phone.Extension, ip);
        }
    }
}
