/*
 * Wraps another phone command center and adds an audit entry for each command that succeeds. Every
 * command except CheckConnection is forwarded to the wrapped instance first. Only when that
 * returns true is LogActionOverPhone called on the current context's Asterisk handler, with the
 * current company ID, the selected contact's default extension and a per-command action code. The
 * global phone control is resolved once at construction. The handler, company and contact are read
 * again on every logged call, so they must be set at that moment. Results are returned unchanged.
 */
using ViewModels;
using ViewModels.Globals;

namespace Communicator.Commands
{
    public class LoggingCommandCenter : IPhoneCommandCenter
    {
        /// <summary>
        /// The wrapped instance that receives every call. It is not null-checked, so a null
        /// constructor argument only fails at the first command.
        /// </summary>
        private IPhoneCommandCenter _commandCenter;
        private IGlobalPhoneControl _globalPhoneControl;

        public LoggingCommandCenter(IPhoneCommandCenter commandCenter)
        {
            _commandCenter = commandCenter;
            // Resolved from the service locator once, here, so IGlobalPhoneControl must already be
            // registered before this wrapper is constructed.
            _globalPhoneControl = CommonServiceLocator.ServiceLocator.Current.GetInstance<IGlobalPhoneControl>();
        }

        /// <summary>
        /// The command center whose successful actions are logged.
        /// </summary>
        public IPhoneCommandCenter CommandCenter => _commandCenter;

        /// <summary>
        /// Re-evaluated on every access through a chain of properties. A null link anywhere in the
        /// chain throws at logging time, after the wrapped command has already succeeded.
        /// </summary>
        private AsteriskServiceHandler AsteriskServiceHandler => _globalPhoneControl.GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskServiceHandler;

        public bool MakeCall(string ipAddress, string number)
        {
            // The command runs before any logging, so a failed command leaves no log entry.
            bool result = _commandCenter.MakeCall(ipAddress, number);

            if (result)
            {
                // The dialed number goes in as the fourth argument. Commands without a target
                // number pass an empty string there instead.
                AsteriskServiceHandler.LogActionOverPhone(
                    _globalPhoneControl.GlobalProperty.CurrentCompany.Id, 
                    "MakeCall", 
                    _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, 
                    number, 
                    "SnomCommand", 
                    "MakeCall");
            }

            // If the logging call throws, the exception propagates, and the caller sees an
            // exception instead of this true result.
            return result;
        }

        public bool HangUpCall(string ipAddress)
        {
            bool result = _commandCenter.HangUpCall(ipAddress);

            if (result)
            {
                // The last argument, "CANCEL", is the same key name that SnomCommandCenter sends
                // for a hang-up.
                AsteriskServiceHandler.LogActionOverPhone(
                    _globalPhoneControl.GlobalProperty.CurrentCompany.Id, 
                    "HangUpCall", 
                    _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, 
                    "", 
                    "SnomCommand", 
                    "CANCEL");
            }

            return result;
        }

        public bool AnswerCall(string ipAddress, bool headset)
        {
            bool result = _commandCenter.AnswerCall(ipAddress, headset);

            if (result)
            {
                // The last argument mirrors the headset flag, in the same way SnomCommandCenter
                // picks its key: true logs "HEADSET", false logs "OFFHOOK".
                AsteriskServiceHandler.LogActionOverPhone(
                    _globalPhoneControl.GlobalProperty.CurrentCompany.Id, 
                    "AnswerCall", 
                    _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, 
                    "", 
                    "SnomCommand", 
                    headset ? "HEADSET" : "OFFHOOK");
            }

            return result;
        }

        public bool HoldCall(string ipAddress)
        {
            bool result = _commandCenter.HoldCall(ipAddress);

            if (result)
            {
                AsteriskServiceHandler.LogActionOverPhone(
                    _globalPhoneControl.GlobalProperty.CurrentCompany.Id, 
                    "HoldCall", 
                    _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, 
                    "", 
                    "SnomCommand", 
                    "HoldCall");
            }

            return result;
        }

        public bool RejectCall(string ipAddress)
        {
            bool result = _commandCenter.RejectCall(ipAddress);

            if (result)
            {
                // This is logged as "RejectCall" even though SnomCommandCenter implements reject
                // by sending the hang-up key.
                AsteriskServiceHandler.LogActionOverPhone(
                    _globalPhoneControl.GlobalProperty.CurrentCompany.Id, 
                    "RejectCall", 
                    _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, 
                    "", 
                    "SnomCommand", 
                    "RejectCall");
            }

            return result;
        }

        public bool CheckConnection(string ipAdress)
        {
            // This is the only command that is not logged; the wrapped result is passed straight
            // back.
            return _commandCenter.CheckConnection(ipAdress);
        }

        public bool StartAttendedTransfer(string ipAddress, string number)
        {
            bool result = _commandCenter.StartAttendedTransfer(ipAddress, number);

            if (result)
            {
                // The transfer target number is logged in the same position as the dialed number
                // in MakeCall.
                AsteriskServiceHandler.LogActionOverPhone(
                    _globalPhoneControl.GlobalProperty.CurrentCompany.Id, 
                    "StartAttendedTransfer", 
                    _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, 
                    number, 
                    "SnomCommand", 
                    "StartAttendedTransfer");
            }

            return result;
        }

        public bool CompleteAttendedTransfer(string ipAddress)
        {
            bool result = _commandCenter.CompleteAttendedTransfer(ipAddress);

            if (result)
            {
                AsteriskServiceHandler.LogActionOverPhone(
                    _globalPhoneControl.GlobalProperty.CurrentCompany.Id, 
                    "CompleteAttendedTransfer", 
                    _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, 
                    "", 
                    "SnomCommand", 
                    "CompleteAttendedTransfer");
            }

            return result;
        }

        public bool CancelAttendedTransfer(string ipAddress)
        {
            bool result = _commandCenter.CancelAttendedTransfer(ipAddress);

            if (result)
            {
                AsteriskServiceHandler.LogActionOverPhone(
                    _globalPhoneControl.GlobalProperty.CurrentCompany.Id, 
                    "CancelAttendedTransfer", 
                    _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, 
                    "", 
                    "SnomCommand", 
                    "CancelAttendedTransfer");
            }

            return result;
        }

        public bool TransferCall(string ipAddress, string number)
        {
            bool result = _commandCenter.TransferCall(ipAddress, number);

            if (result)
            {
                AsteriskServiceHandler.LogActionOverPhone(
                    _globalPhoneControl.GlobalProperty.CurrentCompany.Id, 
                    "TransferCall", 
                    _globalPhoneControl.GlobalProperty.SelectedContact.DefaultExtension.Extension, 
                    number, 
                    "SnomCommand", 
                    "TransferCall");
            }

            return result;
        }
    }
}
