/*
 * Wraps an injected IAsteriskService so that callers get plain results instead of exceptions for
 * queue, DND, pause, forwarding, transfer, call and hangup actions. Most methods pass the stored
 * company ID as the first argument, followed by the caller's arguments, and return the service's
 * bool unchanged. When the service throws, the handler logs the exception through Logger and
 * returns false, default(ConnectionMethod) or null. MakeCall is the exception: two specific
 * busy/DND faults are shown to the user instead of being logged. CompanyID must be assigned before
 * the calls that read it, because the field is only set through that property. Overloads taking a
 * ConnectionMethod forward to the service's "Routed" variants.
 */
using AsteriskService.Services.Contracts;
using AsteriskService.Services.DTO;
using Helpers;
using System;
using System.Threading.Tasks;
using ViewModels.Handlers;

namespace ViewModels
{
    /// <summary>
    /// Handles all calls to the AsteriskService
    /// </summary>
    public class AsteriskServiceHandler : IDisposable
    {
        /// <summary>
        /// Supplied through the constructor and never reassigned. Only SetDND and
        /// TakeCallByAutoAnswer test it for null; elsewhere a null service raises a
        /// NullReferenceException, which the surrounding catch logs before returning false.
        /// </summary>
        private IAsteriskService _asteriskPhoneService;
        /// <summary>
        /// Passed as the company argument to most service calls. It keeps the int default until
        /// CompanyID is assigned.
        /// </summary>
        private int _companyID;

        public AsteriskServiceHandler(IAsteriskService asteriskPhoneService)
        {
            _asteriskPhoneService = asteriskPhoneService;
        }

        /// <summary>
        /// Write-only, so callers can change the company but cannot read it back. Methods called
        /// before it is set send the default value.
        /// </summary>
        public int CompanyID
        {
            set
            {
                _companyID = value;
            }
        }



        /// <summary>
        /// Each wrapper follows this pattern: a false result means either that the service answered
        /// false or that the call threw and was logged. Callers cannot tell the two apart from the
        /// return value.
        /// </summary>
        public bool AddMemberToQueue(string queue, string extension, int priority)
        {

            try
            {
                return _asteriskPhoneService.AddMemberToQueue(_companyID, queue, extension, priority);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "AddMemberToQueue");
            }
            return false;
        }


        /// <summary>
        /// The last service argument is always passed as null from here; only the position varies
        /// with the caller's input.
        /// </summary>
        public bool AddMemberToLinearQueue(string queue, string extension, int position)
        {
            try
            {
                return _asteriskPhoneService.AddMemberToLinearQueue(_companyID, queue, extension, position, null);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "AddMemberToQueue");
            }
            return false;
        }

        /// <summary>
        /// Unlike the add methods, the member is identified by iface rather than by extension.
        /// </summary>
        public bool RemoveMemberFromQueue(string queue, string iface)
        {
            try
            {
                return _asteriskPhoneService.RemoveMemberFromQueue(_companyID, queue, iface);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "RemoveMemberFromQueue");
            }
            return false;
        }

        /// <summary>
        /// Forwards to the service's BridgeCalls with the two channels in the order given.
        /// </summary>
        public bool BridgeChannels(string channel1, string channel2)
        {
            try
            {
                return _asteriskPhoneService.BridgeCalls(_companyID, channel1, channel2);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "BridgeChannels");
            }
            return false;
        }

        /// <summary>
        /// The dnd flag selects between two different service calls: true sets DND, false removes
        /// it.
        /// </summary>
        public bool SetDND(string extension, bool dnd)
        {
            // Declared outside the try block so that the catch block can include it in the log and
            // the final return can hand it back.
            bool result = false;
            try
            {

                // With no service, neither call is made and the method returns false without
                // logging anything.
                if (_asteriskPhoneService != null)
                {
                    if (dnd)
                    {
                        result = _asteriskPhoneService.SetDND(_companyID, extension);
                    }
                    else
                    {
                        result = _asteriskPhoneService.RemoveDND(_companyID, extension);
                    }
                }

            }
            catch (Exception e)
            {
                // Collects the inputs and service state into a single log line so that the failure
                // can be diagnosed from the log alone.
                string debugInformation = "";
                debugInformation += "CompanyID: " + _companyID;
                debugInformation += " - dnd: " + dnd;
                debugInformation += " - extension: " + extension;

                // The ToString call is wrapped in its own try block so that an exception thrown
                // there cannot escape the catch block and prevent the original exception from
                // being logged.
                try
                {
                    debugInformation += " - AsteriskPhoneService " + (_asteriskPhoneService == null ? "is null" : _asteriskPhoneService.ToString());
                }
                catch (Exception)
                {
                    debugInformation += " - AsteriskPhoneService is broken";
                }
                debugInformation += " - Result = " + result;

                try
                {
                    debugInformation += " - AsteriskPhoneServiceClient " + (_asteriskPhoneService == null ? "is null" : _asteriskPhoneService.ToString());
                }
                catch (Exception)
                {
                    debugInformation += " - AsteriskPhoneServiceClient is broken";
                }
                Logger.LogError(e, debugInformation);
            }
            return result;
        }

        /// <summary>
        /// Same pattern as SetDND: true calls SetPause, false calls RemovePause. There is no null
        /// check here.
        /// </summary>
        public bool SetPause(string extension, bool pause)
        {
            try
            {
                if (pause)
                {
                    return _asteriskPhoneService.SetPause(_companyID, extension);
                }
                else
                {
                    return _asteriskPhoneService.RemovePause(_companyID, extension);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SetPause");
            }
            return false;
        }

        /// <summary>
        /// Sets forwarding from extension to callForwardExtension; RemoveCallForward below undoes
        /// it for a single extension.
        /// </summary>
        public bool SetCallForward(string extension, string callForwardExtension)
        {
            try
            {
                return _asteriskPhoneService.SetCallForward(_companyID, extension, callForwardExtension);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SetCallForward");
            }
            return false;
        }

        public bool RemoveCallForward(string extension)
        {
            try
            {
                return _asteriskPhoneService.RemoveCallForward(_companyID, extension);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "RemoveCallForward");
            }
            return false;
        }

        /// <summary>
        /// Pairs extension with dualExtension; RemoveDualCall only needs the first extension.
        /// </summary>
        public bool SetDualCall(string extension, string dualExtension)
        {
            try
            {
                return _asteriskPhoneService.SetDualCall(_companyID, extension, dualExtension);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SetDualCall");
            }
            return false;
        }

        public bool RemoveDualCall(string extension)
        {
            try
            {
                return _asteriskPhoneService.RemoveDualCall(_companyID, extension);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "RemoveDualCall");
            }
            return false;
        }

        /// <summary>
        /// The NOC flag selects between SetNOC and RemoveNOC, mirroring SetPause.
        /// </summary>
        public bool SetNOC(string extension, bool NOC)
        {
            try
            {
                if (NOC)
                {
                    return _asteriskPhoneService.SetNOC(_companyID, extension);
                }
                else
                {
                    return _asteriskPhoneService.RemoveNOC(_companyID, extension);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SetNOC");
            }
            return false;
        }

        /// <summary>
        /// The argument order here is (channel, extension, callerId), while the routed overload
        /// below takes (extension, channel, to, route). Positional callers must match the overload
        /// they intend.
        /// </summary>
        public bool TransferCall(string channel, string extension, string callerId)
        {
            try
            {
                return _asteriskPhoneService.TransferCall(_companyID, channel, extension, callerId);
            }
            catch (Exception e)
            {
                // The arguments are included in the log because the exception alone does not
                // identify which transfer failed.
                string log = "Transfercall ";
                log += " channel: " + channel;
                log += " extension: " + extension;
                log += " callerID: " + callerId;

                Logger.LogError(e, log);
            }
            return false;
        }

        /// <summary>
        /// The ConnectionMethod parameter selects this overload and the service's
        /// TransferCallRouted.
        /// </summary>
        public bool TransferCall(string extension, string channel, string to, ConnectionMethod route)
        {
            try
            {
                return _asteriskPhoneService.TransferCallRouted(_companyID, extension, channel, to, route);
            }
            catch (Exception e)
            {
                string log = "Transfercall ";
                log += " channel: " + channel;
                log += " extension: " + extension;

                Logger.LogError(e, log);
            }
            return false;
        }

        /// <summary>
        /// Takes over the call on channel for extension; a failure is logged together with both
        /// values.
        /// </summary>
        public bool TakeCall(string channel, string extension)
        {
            try
            {
                return _asteriskPhoneService.TakeCall(_companyID, channel, extension);
            }
            catch (Exception e)
            {
                string log = "Transfercall ";
                log += " channel: " + channel;
                log += " extension: " + extension;

                Logger.LogError(e, log);
            }
            return false;
        }

        /// <summary>
        /// Returns false without calling anything when the service is null; autoAnswer is passed
        /// through unchanged.
        /// </summary>
        public bool TakeCallByAutoAnswer(string channel, string extension, bool autoAnswer)
        {
            try
            {
                if (_asteriskPhoneService != null)
                    return _asteriskPhoneService.TakeCallByAutoAnswer(_companyID, channel, extension, autoAnswer);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "TakeCallByAutoAnswer");
            }
            return false;
        }

        /// <summary>
        /// Calls MakeCallRouted with the given connection method.
        /// </summary>
        public bool MakeCall(string fromNumber, string toNumber, string fromCallerId, string toCallerId, ConnectionMethod connectionMethod)
        {
            try
            {
                return _asteriskPhoneService.MakeCallRouted(_companyID, fromNumber, toNumber, fromCallerId, toCallerId, connectionMethod);
            }
            catch (Exception e)
            {
                // The exception's message is compared by exact, case-sensitive string equality.
                // Only FaultExceptions carrying one of these two messages produce a user-facing
                // warning instead of a log entry; every other exception is logged.
                if (e is System.ServiceModel.FaultException && e.Message == "Callback to phone that is Busy is not allowed!")
                {
                    MessageHandler.ShowExplamationMessage("Could not make call", "The phone you are trying to reach is busy");
                }
                else if (e is System.ServiceModel.FaultException && e.Message == "Callback to phone that is DND is not allowed!")
                {
                    MessageHandler.ShowExplamationMessage("Could not make call", "The phone you are trying to reach is DND");
                }
                else
                {
                    Logger.LogError(e, "MakeCall");
                }
            }
            return false;
        }

        /// <summary>
        /// The overload without a route or flag goes to the knock-on service call with knockOn
        /// false, not to MakeCallRouted.
        /// </summary>
        public bool MakeCall(string fromNumber, string toNumber, string fromCallerId, string toCallerId)
        {
            return MakeCall(fromNumber, toNumber, fromCallerId, toCallerId, false);
        }

        /// <summary>
        /// Handles the same two busy/DND faults as the routed overload, but calls MakeKnockOnCall.
        /// </summary>
        public bool MakeCall(string fromNumber, string toNumber, string fromCallerId, string toCallerId, bool knockOn)
        {
            try
            {
                return _asteriskPhoneService.MakeKnockOnCall(_companyID, fromNumber, toNumber, fromCallerId, toCallerId, knockOn);
            }
            catch (Exception e)
            {
                if (e is System.ServiceModel.FaultException && e.Message == "Callback to phone that is Busy is not allowed!")
                {
                    MessageHandler.ShowExplamationMessage("Could not make call", "The phone you are trying to reach is busy");
                }
                else if (e is System.ServiceModel.FaultException && e.Message == "Callback to phone that is DND is not allowed!")
                {
                    MessageHandler.ShowExplamationMessage("Could not make call", "The phone you are trying to reach is DND");
                }
                else
                {
                    Logger.LogError(e, "MakeCall");
                }
            }
            return false;
        }

        /// <summary>
        /// An exception whose message is exactly "Channel not found!" is swallowed without logging.
        /// The method still returns false in that case.
        /// </summary>
        public bool HangupCall(string channel)
        {
            try
            {
                return _asteriskPhoneService.HangupCall(_companyID, channel);
            }
            catch (Exception e)
            {
                if (e.Message != "Channel not found!")
                {
                    Logger.LogError(e, "Channel: " + channel + " CompanyID: " + _companyID);
                }
            }
            return false;
        }

        /// <summary>
        /// Routed variant, with the same message filter on failures.
        /// </summary>
        public bool HangupCall(string channel, ConnectionMethod route)
        {
            try
            {
                return _asteriskPhoneService.HangupCallRouted(_companyID, channel, route);
            }
            catch (Exception e)
            {
                if (e.Message != "Channel not found!")
                {
                    Logger.LogError(e, "Channel: " + channel + " CompanyID: " + _companyID);
                }
            }
            return false;
        }

        /// <summary>
        /// This group covers starting, cancelling and completing an attended transfer. Start
        /// identifies the call by channel, while cancel and complete take the extension. The three
        /// routed overloads further down mirror them, adding a ConnectionMethod.
        /// </summary>
        public bool StartAttendedTransferCall(string channel, string number)
        {
            try
            {
                return _asteriskPhoneService.StartAttendedTransferCall(_companyID, channel, number);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "StartAttendedTransferCall");
            }
            return false;
        }

        public bool CancelAttendedTransferCall(string extension)
        {
            try
            {
                return _asteriskPhoneService.CancelAttendedTransferCall(_companyID, extension);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "CancelAttendedTransfaerCall");
            }
            return false;
        }

        public bool CompleteAttendedTransferCall(string extension)
        {
            try
            {
                return _asteriskPhoneService.CompleteAttendedTransferCall(_companyID, extension);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "CompleteAttendedTransfer");
            }
            return false;
        }

        public bool StartAttendedTransferCall(string extension, string number, ConnectionMethod route)
        {
            try
            {
                return _asteriskPhoneService.StartAttendedTransferCallRouted(_companyID, extension, number, route);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "StartAttendedTransferCall");
            }
            return false;
        }

        public bool CancelAttendedTransferCall(string extension, ConnectionMethod route)
        {
            try
            {
                return _asteriskPhoneService.CancelAttendedTransferCallRouted(_companyID, extension, route);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "CancelAttendedTransfaerCall");
            }
            return false;
        }

        public bool CompleteAttendedTransferCall(string extension, ConnectionMethod route)
        {
            try
            {
                return _asteriskPhoneService.CompleteAttendedTransferCallRouted(_companyID, extension, route);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "CompleteAttendedTransfer");
            }
            return false;
        }

        /// <summary>
        /// The service returns an int, which is converted to a ConnectionMethod only when
        /// Enum.IsDefined confirms that the enum has a member with that value.
        /// </summary>
        public ConnectionMethod GetConnectionMethodToPhone(string extension, string ip)
        {
            try
            {
                int id = _asteriskPhoneService.GetConnectionMethodToPhone(_companyID, extension, ip);
                // An int with no matching member falls through to the final return, just as an
                // exception does. The caller receives the enum's zero-valued default either way
                // and cannot tell the cases apart.
                if (Enum.IsDefined(typeof(ConnectionMethod), id))
                {
                    return (ConnectionMethod)id;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "GetConnectionMethodToPhone");
            }

            return default(ConnectionMethod);
        }

        /// <summary>
        /// Uses the companyID parameter rather than the stored field. Nothing is returned, so
        /// failures are visible only in the log.
        /// </summary>
        public void LogActionOverPhone(int companyID, string action, string from, string to, string fromDescription, string toDescription)
        {
            try
            {
                _asteriskPhoneService.LogActionOverPhone(companyID, action, from, to, fromDescription, toDescription);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ActionOverPhoneLogs");
            }
        }

        /// <summary>
        /// Also takes an explicit companyID. It returns null when the service throws.
        /// </summary>
        public string GetExtensionIP(int companyID, string extension)
        {
            try
            {
                return _asteriskPhoneService.GetExtensionIP(companyID, extension);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "PhoneControl GetExtensionIP failed; company=" + companyID + "; extension=" + extension);
            }
            return null;
        }

        /// <summary>
        /// Returns false without contacting the service.
        /// </summary>
        public bool TakeCallFromQueue(string channel, string extension)
        {
            return false;

        }

        /// <summary>
        /// Releases nothing; the injected service is not disposed by this class.
        /// </summary>
        public void Dispose()
        {
        }

    }
}
