/*
 * Sends phone actions from the UI to one of two back ends: a per-phone command center addressed by
 * IP, or the Asterisk service handler taken from the current context. Most decisions depend on the
 * selected contact's default extension. The AlternativePhoneControl flag switches calls, transfers
 * and hang-ups to routing by that extension's ConnectionMethod. HandleAllTransfersOnBackend sends
 * attended transfers to the backend instead. Dialed numbers are first normalized by
 * TrimAndRemoveSpaces and then checked by IsNumberValid. The constructor subscribes to the default
 * messenger, so other view models can start a call by sending a message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AsteriskService.Services.Contracts;
using AsteriskService.Services.DTO;
using Communicator.Commands;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight.Messaging;
using Helpers;
using Models;
using Models.Tree.Interfaces;
using ViewModels.Handlers;
using ViewModels.Messages;

namespace ViewModels.Globals
{
    /// <summary>
    /// The only phone state kept here is the hold flag. Most actions read the selection, the
    /// settings and the handlers through the injected global property when they are called, so a
    /// change of selected contact takes effect on the next call.
    /// </summary>
    public class GlobalPhoneControl : IGlobalPhoneControl
    {
        IGlobalProperty _globalProperty;
        public GlobalPhoneControl(IGlobalProperty globalProperty)
        {
            _globalProperty = globalProperty;
            // The handler passes the message's number to MakeCall(string), so calls started this
            // way get the same normalization, validation, redial recording and routing as calls
            // started directly.
            Messenger.Default.Register<PhoneControlMakeCallMessage>(this, OnPhoneControlMakeCallMessageReceived);
        }

        private void OnPhoneControlMakeCallMessageReceived(PhoneControlMakeCallMessage obj)
        {
            MakeCall(obj.Number);
        }

        public IGlobalProperty GlobalProperty
        {
            get
            {
                return _globalProperty;
            }
        }
        /// <summary>
        /// It is resolved through CurrentContext on every access and not cached, so it follows the
        /// context that is current at call time. A null CurrentContext or CommunicatorHandler
        /// raises a NullReferenceException here.
        /// </summary>
        public AsteriskServiceHandler AsteriskServiceHandler
        {
            get
            {
                return GlobalProperty.CurrentContext.CommunicatorHandler.AsteriskServiceHandler;
            }
        }

        /// <summary>
        /// HoldCall changes this flag. It only reflects hold commands sent through that method, not
        /// hold changes made on the phone itself.
        /// </summary>
        bool _isOnHold = false;
        public bool IsOnHold
        {
            get
            {
                return _isOnHold;
            }

            set
            {
                if (_isOnHold != value)
                {
                    _isOnHold = value;
                }
            }
        }
        /// <summary>
        /// If any argument is null, it returns false and shows nothing. The sender must pass
        /// IsNumberValid unless the user has the SMSOutlookNumberOrContactNumber access. Every
        /// recipient is checked, and a single invalid one blocks the whole send and shows an error
        /// dialog. Recipients are not normalized first, so "12 34" is rejected because of its
        /// space. Only when all recipients pass are tags replaced and the message sent through the
        /// CommunicatorHandler, whose result is returned.
        /// </summary>
        public async Task<bool> SendSMS(string[] smsTo, string smsFrom, string smsText)
        {
            if (smsTo != null && smsFrom != null && smsText != null)
            {
                if (IsNumberValid(smsFrom) || GlobalProperty.HaveAccess(Functions.SMSOutlookNumberOrContactNumber))
                {
                    List<string> wrongNumbers = new List<string>();
                    // Count() on an array gives the same value as Length; an empty array skips the
                    // loop and goes straight to sending.
                    int size = smsTo.Count();
                    for (int i = 0; i < size; i++)
                    {
                        if (!IsNumberValid(smsTo[i]))
                        {
                            wrongNumbers.Add(smsTo[i]);
                        }
                    }

                    if (wrongNumbers.Count > 0)
                    {
                        // With exactly one invalid number, the dialog names it directly and uses
                        // the singular title.
                        if (wrongNumbers.Count == 1)
                        {
                            MessageHandler.ShowErrorMessage("Invalid number", $"{wrongNumbers.FirstOrDefault()} is an invalid number.");
                        }
                        else
                        {
                            // Each invalid number goes on its own line with a trailing comma. For
                            // example, "ab" and "1 2" give "These numbers are invalid: \nab,\n1
                            // 2,".
                            string msg = "These numbers are invalid: ";
                            wrongNumbers.ForEach(o =>
                            {
                                msg += $"\n{o},";
                            });

                            MessageHandler.ShowErrorMessage("Invalid numbers", msg);
                        }
                    }
                    else
                    {
                        // Tags are replaced only after validation succeeds, so rejected sends
                        // never reach the replacement.
                        smsText = GlobalProperty.ReplaceTagsForSMSandEmail(smsText);
                        return await GlobalProperty.CurrentContext.CommunicatorHandler.SendSMS(smsFrom, smsTo, smsText);
                    }
                }
            }
            // Reached for null arguments, a disallowed sender or invalid recipients; the last two
            // have already shown a dialog.
            return false;
        }

        /// <summary>
        /// Dials the item's ExtensionMobile value through the string overload; a null item gives
        /// false.
        /// </summary>
        public bool MakeCall(IPhoneItem phone)
        {
            if (phone == null) return false;

            return MakeCall(phone.ExtensionMobile);
        }
        /// <summary>
        /// " (12) 34-56" is normalized to "123456" and passes validation, while "12a" fails without
        /// any message. With a default extension that has exactly one talk item, and with
        /// AlternativePhoneControl or HandleAllTransfersOnBackend on, dialing becomes an attended
        /// transfer of that call. Otherwise a normal call is placed. With no default extension, the
        /// user is asked to set one.
        /// </summary>
        public bool MakeCall(string number)
        {
            if (string.IsNullOrEmpty(number)) return false;
            number = TrimAndRemoveSpaces(number);
            if (!IsNumberValid(number)) return false;

            // The redial number is stored before the extension check. A valid number is remembered
            // even if no extension is configured or the call later fails.
            SetRedial(number);
            if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null)
            {
                IPhoneItem defaultextension = GlobalProperty.SelectedContact.DefaultExtension;
                // One talk item means one call is in progress. With two or more talk items, or
                // none, a new call is placed instead of a transfer.
                if (defaultextension.TalkItems.Count() == 1 && (GlobalProperty.AlternativePhoneControl || GlobalProperty.HandleAllTransfersOnBackend))
                {
                    // perform transfer procedure instead
                    return StartAttendedTransferCall(number, defaultextension);
                }
                else
                {
                    return MakeCall(GlobalProperty.CurrentContext, defaultextension, number, GlobalProperty.CommandCenter);
                }
            }
            else
            {
                MessageHandler.ShowExplamationMessage(GlobalProperty.Title, "Please fill in the extension under settings");
            }
            return false;
        }

        /// <summary>
        /// Knock-on is read behind null guards and is false when anything in the chain is missing.
        /// Mobile extensions go through Asterisk unless DND is set. Desk phones must be registered.
        /// With alternative control they use MakeCallRouted. Otherwise the command center is tried
        /// first, and Asterisk is the fallback.
        /// </summary>
        private bool MakeCall(IContextCenter contextCenter, IPhoneItem defaultextension, string number, IPhoneCommandCenter commandCenter)
        {
            bool knockOnIsActive = false;
            if (GlobalProperty.CurrentContext != null && GlobalProperty.CurrentContext.CurrentSettings != null && GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany != null)
                knockOnIsActive = GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.KnockOnIsActive.GetValueOrDefault();

            if (defaultextension.IsMobile)
            {
                if (!defaultextension.Dnd)
                {
                    // The mobile number is passed plain as the first argument and with a "0045"
                    // prefix as the third. A Mobile of "12345678" gives "004512345678".
                    return AsteriskServiceHandler.MakeCall(defaultextension.Mobile, number, "0045" + defaultextension.Mobile, number, knockOnIsActive);
                }
                MessageHandler.ShowErrorMessage("Can't perform call", "You appear to be DND");
            }
            else
            {
                if (defaultextension.IsRegistered)
                {
                    string ip = GetIpFromSelectedContact(defaultextension);
                    if (GlobalProperty.AlternativePhoneControl)
                    {
                        return MakeCallRouted(defaultextension, number, ip, commandCenter);
                    }
                    else
                    {
                        // Asterisk is tried when no command center exists or when the command
                        // center call returns false. Only a successful phone command returns
                        // early.
                        bool tryAsterisk = commandCenter == null;
                        if (commandCenter != null)
                        {
                            bool result = commandCenter.MakeCall(ip, number);
                            if (result) return result;
                            else tryAsterisk = true;
                        }

                        if (tryAsterisk)
                        {
                            // A connection check runs only when LockIP is on, a command center
                            // exists and the IP is non-empty. A failed check stops with an error
                            // instead of falling back. In every other case the code goes on to
                            // Asterisk.
                            if (contextCenter.CurrentSettings.CurrentCompany.LockIP.GetValueOrDefault() && commandCenter != null && !string.IsNullOrEmpty(ip) && !commandCenter.CheckConnection(ip))
                            {
                                MessageHandler.ShowErrorMessage("Can't perform call", $"|#DM#|Unable to connect to phone on IP address|#DM#|: {ip}");
                            }
                            else
                            {
                                // A null NotUseAsterisk counts as false, so the Asterisk fallback
                                // is allowed unless the setting is explicitly true.
                                if (!contextCenter.CurrentSettings.EmployeeSetting.NotUseAsterisk.GetValueOrDefault())
                                {
                                    // fallback to asterisk
                                    if (!defaultextension.Dnd)
                                    {
                                        return AsteriskServiceHandler.MakeCall(defaultextension.Extension, number, defaultextension.Extension, number, knockOnIsActive);
                                    }
                                    MessageHandler.ShowErrorMessage("Can't perform call", "Unable to make callback because your phone is DND");
                                }
                                else
                                {
                                    MessageHandler.ShowErrorMessage("Can't perform call", "You can't make a call try disabling the setting 'Disable originate calls'.");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An unregistered desk phone never reaches either back end.
                    MessageHandler.ShowExplamationMessage(GlobalProperty.Title, "Cannot call from an offline phone");
                }
            }
            return false;
        }
        /// <summary>
        /// This path is used only under AlternativePhoneControl, and it has no fallback. Detect
        /// sends the call to the phone's command center. FindMe and RoundRobin go to Asterisk with
        /// the connection method. Off, or a missing contact, name or context, gives false. When
        /// reached from MakeCall(string), the commandCenter parameter is the same object as
        /// GlobalProperty.CommandCenter, which the Detect case checks.
        /// </summary>
        bool MakeCallRouted(IPhoneItem defaultextension, string number, string ip, IPhoneCommandCenter commandCenter)
        {
            if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null && GlobalProperty.SelectedContact.DefaultExtension.Name != null && GlobalProperty.CurrentContext != null)
                switch (GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                {
                    case ConnectionMethod.Detect:
                        if (GlobalProperty.CommandCenter != null)
                        {
                            return commandCenter.MakeCall(ip, number);
                        }
                        break;
                    case ConnectionMethod.FindMe:
                    case ConnectionMethod.RoundRobin:
                        return AsteriskServiceHandler.MakeCall(defaultextension.Extension, number, defaultextension.Extension, number, GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                    case ConnectionMethod.Off:
                        break;
                }
            return false;
        }

        /// <summary>
        /// Under AlternativePhoneControl, the first talk item must have an OtherChannel. Detect
        /// then starts the transfer on the phone at its resolved IP. FindMe and RoundRobin start it
        /// on Asterisk using the mobile number or the extension from GatherProperExtension. In
        /// backend mode, the defaultExtension parameter's own Channel is transferred instead. The
        /// parameter is used only in that branch.
        /// </summary>
        public bool StartAttendedTransferCall(string number, IPhoneItem defaultExtension)
        {
            if (!IsNumberValid(number)) return false;
            if (GlobalProperty.AlternativePhoneControl)
            {
                // The guard requires at least one talk item with an OtherChannel. Without talk
                // items FirstOrDefault() yields null, and the method returns false.
                if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null && GlobalProperty.SelectedContact.DefaultExtension.Name != null && GlobalProperty.SelectedContact.DefaultExtension.TalkItems != null && GlobalProperty.SelectedContact.DefaultExtension.TalkItems.FirstOrDefault()?.OtherChannel != null && GlobalProperty.CurrentContext != null)
                    switch (GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Detect:
                            if (GlobalProperty.CommandCenter != null)
                            {
                                return GlobalProperty.CommandCenter.StartAttendedTransfer(GetIpFromSelectedContact(GlobalProperty.SelectedContact.DefaultExtension), number);
                            }
                            break;
                        case ConnectionMethod.FindMe:
                        case ConnectionMethod.RoundRobin:
                            return AsteriskServiceHandler.StartAttendedTransferCall(GatherProperExtension(), number, GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        case ConnectionMethod.Off:
                            break;
                    }
            }
            else if (GlobalProperty.HandleAllTransfersOnBackend)
            {
                // Single() throws unless there is exactly one talk item. MakeCall(string) only
                // gets here after checking Count() == 1, and any other caller must guarantee the
                // same.
                var talkItem = defaultExtension.TalkItems.Single();
                return AsteriskServiceHandler.StartAttendedTransferCall(talkItem.Channel, number);
            }
            return false;

        }

        /// <summary>
        /// The number is validated but not normalized, so spaces make it fail. Under alternative
        /// control, an active call with an OtherChannel is required. Detect transfers on the phone,
        /// and FindMe or RoundRobin transfer on Asterisk with the extension, the other channel and
        /// the method. Otherwise the first talk item's OtherChannel is sent to Asterisk together
        /// with the extension's Name.
        /// </summary>
        public bool TransferCall(string number)
        {
            if (!IsNumberValid(number)) return false;
            if (GlobalProperty.AlternativePhoneControl)
            {
                if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null && GlobalProperty.SelectedContact.DefaultExtension.Name != null && GlobalProperty.SelectedContact.HasDefaultExtensionActiveCall && GlobalProperty.SelectedContact.DefaultExtension.TalkItems.FirstOrDefault().OtherChannel != null && GlobalProperty.CurrentContext != null)
                    switch (GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Detect:
                            if (GlobalProperty.CommandCenter != null)
                            {
                                return GlobalProperty.CommandCenter.TransferCall(GetIpFromSelectedContact(GlobalProperty.SelectedContact.DefaultExtension), number);
                            }
                            break;
                        case ConnectionMethod.FindMe:
                        case ConnectionMethod.RoundRobin:
                            return AsteriskServiceHandler.TransferCall(GlobalProperty.SelectedContact.DefaultExtension.Extension, GlobalProperty.SelectedContact.DefaultExtension.TalkItems.FirstOrDefault().OtherChannel, number, GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        case ConnectionMethod.Off:
                            break;
                    }
            }
            else
            {
                // In the non-alternative path, the selected contact must report an active call on
                // its default extension before any talk item is read.
                IPhoneItem defaultextension = null;
                if (GlobalProperty.SelectedContact != null)
                {
                    if (GlobalProperty.SelectedContact.HasDefaultExtensionActiveCall)
                    {
                        defaultextension = GlobalProperty.SelectedContact.DefaultExtension;
                        ITalkItem talkItem = defaultextension.TalkItems.FirstOrDefault();
                        if (GlobalProperty.CurrentContext != null && defaultextension.Name != null && talkItem.OtherChannel != null)
                        {
                            return AsteriskServiceHandler.TransferCall(talkItem.OtherChannel, number, defaultextension.Name);
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The target is chosen by IsMobile: a mobile item transfers to its Mobile, and any other
        /// item to its Extension.
        /// </summary>
        public bool TransferCall(IPhoneItem phone)
        {
            if (phone != null) return TransferCall(phone.IsMobile ? phone.Mobile : phone.Extension);
            return false;
        }

        /// <summary>
        /// The call goes back to backToCaller's Extension; its mobile number is not used.
        /// </summary>
        public bool TransferCallBack(IPhoneItem callOwner, IPhoneItem backToCaller)
        {
            if (callOwner != null && backToCaller != null) return TransferCallBack(callOwner, backToCaller.Extension);
            return false;
        }

        /// <summary>
        /// Works only while callOwner is ringing. The other party's channel on the owner's first
        /// talk item is redirected to the extension, labelled with the owner's Name. A missing talk
        /// item or channel, or an extension that fails validation, gives false without contacting
        /// the backend.
        /// </summary>
        private bool TransferCallBack(IPhoneItem callOwner, string extension)
        {
            if (callOwner != null && extension != null)
            {
                if (callOwner.CallStatus == EnumCallStatus.Ringing)
                {
                    ITalkItem talkItem = callOwner.TalkItems.FirstOrDefault();
                    if (talkItem != null &&
                        !string.IsNullOrWhiteSpace(talkItem.OtherChannel) &&
                        !string.IsNullOrWhiteSpace(extension) &&
                        IsNumberValid(extension))
                    {
                        return AsteriskServiceHandler.TransferCall(talkItem.OtherChannel, extension, callOwner.Name);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Works only through the command center; Asterisk is not used. A successful command flips
        /// IsOnHold, treating the same command as hold and resume. A failure resets it to false: if
        /// it was true and the command fails, it becomes false. Exceptions are logged and turned
        /// into false.
        /// </summary>
        public bool HoldCall()
        {
            try
            {
                if (GlobalProperty.CommandCenter != null && GlobalProperty.SelectedContact != null)
                {
                    // Any exception from the IP lookup or the hold command is caught below,
                    // logged, and reported as false.
                    string ip = GetIpFromSelectedContact(GlobalProperty.SelectedContact.DefaultExtension);
                    if (!string.IsNullOrWhiteSpace(ip))
                    {
                        bool result = GlobalProperty.CommandCenter.HoldCall(ip);
                        IsOnHold = result ? !IsOnHold : false;
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "HoldCall()");
            }
            return false;
        }

        /// <summary>
        /// The extension is used only if it passes validation. A null phone or an invalid extension
        /// leaves it null, so the second check returns false before the backend is contacted.
        /// </summary>
        public bool SetDnd(bool DND, IPhoneItem phone)
        {
            bool result = false;
            try
            {
                string extension = null;
                if (phone != null && IsNumberValid(phone.Extension)) extension = phone.Extension;
                if (!IsNumberValid(extension)) return false;

                result = AsteriskServiceHandler.SetDND(extension, DND);
            }
            catch (Exception ex)
            {
                result = false;
                Logger.LogError(ex, "SetDnd(bool DND, IPhoneItem phone)");
            }
            return result;
        }
        /// <summary>
        /// Unlike SetDnd, the extension is only checked for null, not with IsNumberValid.
        /// Exceptions from the handler are not caught here.
        /// </summary>
        public bool SetDndOnDefaultExtension(bool DND)
        {
            if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null && GlobalProperty.SelectedContact.DefaultExtension.Extension != null)
            {
                string extension = GlobalProperty.SelectedContact.DefaultExtension.Extension;

                return AsteriskServiceHandler.SetDND(extension, DND);
            }

            return false;
        }
        /// <summary>
        /// When Pause already equals the requested value, nothing is sent and false is returned. So
        /// false can mean "no change needed" as well as failure.
        /// </summary>
        public bool SetPauseOnDefaultExtension(bool pause)
        {
            if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null && GlobalProperty.SelectedContact.DefaultExtension.Extension != null && GlobalProperty.SelectedContact.DefaultExtension.Pause != pause)
            {
                string extension = GlobalProperty.SelectedContact.DefaultExtension.Extension;


                return AsteriskServiceHandler.SetPause(extension, pause);
            }

            return false;
        }

        /// <summary>
        /// An empty channel gives false. Under alternative control, Detect hangs up on the phone at
        /// its IP and ignores the channel, while FindMe and RoundRobin hang up the channel on
        /// Asterisk with the method. Without alternative control, Asterisk hangs up the channel
        /// directly.
        /// </summary>
        public bool HangUpCall(string channel)
        {

            if (string.IsNullOrEmpty(channel))
            {
                return false;
            }
            else
            {
                if (GlobalProperty.AlternativePhoneControl)
                {
                    switch (GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Detect:
                            if (GlobalProperty.CommandCenter != null)
                            {
                                return GlobalProperty.CommandCenter.HangUpCall(GetIpFromSelectedContact(GlobalProperty.SelectedContact.DefaultExtension));
                            }
                            break;
                        case ConnectionMethod.FindMe:
                        case ConnectionMethod.RoundRobin:
                            return AsteriskServiceHandler.HangupCall(channel, GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        case ConnectionMethod.Off:
                            break;
                    }
                }
                else
                {
                    return AsteriskServiceHandler.HangupCall(channel);
                }
            }
            return false;
        }

        /// <summary>
        /// Answers only through the phone's command center, with no Asterisk fallback. Each missing
        /// precondition throws an exception. The catch logs it with the current stage and returns
        /// false. The finally block logs the outcome and elapsed time on every exit, early
        /// exceptions included. The headset setting is passed along with the IP.
        /// </summary>
        public bool AnswerCall()
        {
            using (PhoneControlDiagnostics.BeginAttempt())
            {
                var stopwatch = Stopwatch.StartNew();
                bool commandSucceeded = false;
                // The stage moves from "snapshot" to "address lookup" to "phone command". Both the
                // catch and the finally log it, which shows how far the attempt got.
                var stage = "snapshot";

                try
                {
                    var selectedContact = GlobalProperty.SelectedContact;
                    var defaultExtension = selectedContact?.DefaultExtension;
                    var withHeadset = IsUsingHeadset();
                    // A null link in the context, settings or company chain throws here and is
                    // logged with stage "snapshot".
                    bool lockIp = GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.LockIP.GetValueOrDefault();

                    PhoneControlDiagnostics.Info(
                        $"AnswerCall started; version={Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "unknown"}; extension={defaultExtension?.Extension}; model={defaultExtension?.PhoneModel}; status={defaultExtension?.CallStatus}; ringingCalls={defaultExtension?.TalkItems.Count(t => t.CallStatus == EnumCallStatus.Ringing) ?? 0}; speakingCalls={defaultExtension?.TalkItems.Count(t => t.CallStatus == EnumCallStatus.Speaking) ?? 0}; headset={withHeadset}; addressSource={(lockIp ? "locked" : "backend")}");

                    if (defaultExtension == null)
                        throw new InvalidOperationException("No default phone selected.");
                    // Either the extension's own status or any ringing talk item is enough. An
                    // extension in Speaking with a second call Ringing still goes ahead.
                    if (defaultExtension.CallStatus != EnumCallStatus.Ringing &&
                        !defaultExtension.TalkItems.Any(t => t.CallStatus == EnumCallStatus.Ringing))
                        throw new InvalidOperationException("No ringing call on extension " + defaultExtension.Extension);

                    var commandCenter = GlobalProperty.CommandCenter;
                    if (commandCenter == null)
                        throw new InvalidOperationException("No controller for phone model " + defaultExtension.PhoneModel);

                    stage = "address lookup";
                    // This separate timer measures only the IP resolution, which may be a backend
                    // round trip when LockIP is off.
                    var addressLookupStopwatch = Stopwatch.StartNew();
                    string defaultExtensionIp = GetIpFromSelectedContact(defaultExtension);
                    PhoneControlDiagnostics.Info($"Address lookup completed; elapsedMs={addressLookupStopwatch.ElapsedMilliseconds}; addressPresent={!string.IsNullOrWhiteSpace(defaultExtensionIp)}");
                    if (string.IsNullOrWhiteSpace(defaultExtensionIp))
                        throw new InvalidOperationException("No address for extension " + defaultExtension.Extension);

                    stage = "phone command";
                    commandSucceeded = commandCenter.AnswerCall(defaultExtensionIp, withHeadset);
                    // A false reply from the phone is logged as an error and returned normally,
                    // not thrown, so the catch does not log it a second time.
                    if (!commandSucceeded)
                        PhoneControlDiagnostics.Error(new InvalidOperationException("Answer command failed."), $"AnswerCall failed; extension={defaultExtension.Extension}; model={defaultExtension.PhoneModel}");
                    return commandSucceeded;
                }
                catch (Exception ex)
                {
                    PhoneControlDiagnostics.Error(ex, $"AnswerCall failed; stage={stage}");
                    return false;
                }
                finally
                {
                    PhoneControlDiagnostics.Info($"AnswerCall finished; commandSucceeded={commandSucceeded}; elapsedMs={stopwatch.ElapsedMilliseconds}; stage={stage}");
                }
            }
        }

        /// <summary>
        /// Requires a phone with a valid extension. Unlike SetPauseOnDefaultExtension, it sends the
        /// request even if the pause state already matches.
        /// </summary>
        public bool SetPause(bool pause, IPhoneItem phone)
        {
            if (phone != null && IsNumberValid(phone.Extension)) return AsteriskServiceHandler.SetPause(phone.Extension, pause);
            return false;
        }

        /// <summary>
        /// Under alternative control, bridging means completing the attended transfer. The
        /// extension argument then goes unused, because CompleteTransfer acts on the selected
        /// contact. Otherwise exactly two talk items are needed, and the other parties of the first
        /// and last calls are connected to each other.
        /// </summary>
        public bool BridgeChannels(IPhoneItem phoneItem)
        {
            if (GlobalProperty.AlternativePhoneControl)
            {
                return CompleteTransfer(phoneItem.Extension);
            }
            else
            {
                if (phoneItem != null)
                {
                    if (phoneItem.TalkItems.Count() == 2)
                    {
                        ITalkItem talkItem1 = phoneItem.TalkItems.First();
                        ITalkItem talkItem2 = phoneItem.TalkItems.Last();

                        if (!string.IsNullOrEmpty(talkItem1.OtherChannel) && !string.IsNullOrEmpty(talkItem2.OtherChannel)) return BridgeChannels(talkItem1.OtherChannel, talkItem2.OtherChannel);
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Exceptions from the Asterisk bridge call are logged and turned into false.
        /// </summary>
        bool BridgeChannels(string channel1, string channel2)
        {
            try
            {
                return AsteriskServiceHandler.BridgeChannels(channel1, channel2);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "BridgeChannels(string channel1, string channel2)");
            }
            return false;
        }

        #region Mixed

        /// <summary>
        /// These pass-throughs do no validation of their own and return the Asterisk handler's
        /// result unchanged.
        /// </summary>
        public bool SetCallForward(string extension, string callForwardExtension)
        {
            return AsteriskServiceHandler.SetCallForward(extension, callForwardExtension);
        }

        public bool RemoveCallForward(string extension)
        {
            return AsteriskServiceHandler.RemoveCallForward(extension);
        }

        public bool SetDualCall(string extension, string dualExtension)
        {
            return AsteriskServiceHandler.SetDualCall(extension, dualExtension);
        }

        public bool RemoveDualCall(string extension)
        {
            return AsteriskServiceHandler.RemoveDualCall(extension);
        }

        public bool SetNOC(string extension, bool noc)
        {
            return AsteriskServiceHandler.SetNOC(extension, noc);
        }

        public bool TakeCallByAutoAnswer(string channel, string extension, bool autoAnswer)
        {
            return AsteriskServiceHandler.TakeCallByAutoAnswer(channel, extension, autoAnswer);
        }

        public bool TakeCall(string channel, string extension)
        {
            return AsteriskServiceHandler.TakeCall(channel, extension);
        }

        public void ActionOverPhoneLogs(int companyID, string action, string from, string to, string fromDescription, string toDescription)
        {
            AsteriskServiceHandler.LogActionOverPhone(companyID, action, from, to, fromDescription, toDescription);
        }

        /// <summary>
        /// The range is 0 to 99 inclusive. Values outside it throw instead of returning false, so
        /// callers must handle the exception.
        /// </summary>
        public bool AddMemberToQueue(string queueNumber, string extension, int priority)
        {
            if (priority < 0 || priority > 99)
            {
                throw new ArgumentOutOfRangeException("Priority should be between 0 and 99");
            }

            return AsteriskServiceHandler.AddMemberToQueue(queueNumber, extension, priority);
        }

        /// <summary>
        /// The position uses the same 0 to 99 inclusive range and throws the same way.
        /// </summary>
        public bool AddMemberToLinearQueue(string queueNumber, string extension, int position)
        {
            if (position < 0 || position > 99)
            {
                throw new ArgumentOutOfRangeException("Priority should be between 0 and 99");
            }

            return AsteriskServiceHandler.AddMemberToLinearQueue(queueNumber, extension, position);
        }

        /// <summary>
        /// The removal uses the agent's queue name and Iface; a null agent gives false.
        /// </summary>
        public bool RemoveMemberFromQueue(IQueueAgent queueAgent)
        {
            if (queueAgent == null) return false;
            return AsteriskServiceHandler.RemoveMemberFromQueue(queueAgent.Queue.Name, queueAgent.Iface);
        }

        /// <summary>
        /// Under alternative control, Detect cancels on the phone at its IP, and FindMe or
        /// RoundRobin cancel on Asterisk for the mobile number or extension. In backend mode, the
        /// given number goes to Asterisk. With neither mode on, it returns false.
        /// </summary>
        public bool CancelAttendedTransfer(string number)
        {
            if (GlobalProperty.AlternativePhoneControl)
            {
                if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null && GlobalProperty.SelectedContact.DefaultExtension.TalkItems != null)
                    switch (GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Detect:
                            if (GlobalProperty.CommandCenter != null)
                            {
                                return GlobalProperty.CommandCenter.CancelAttendedTransfer(GetIpFromSelectedContact(GlobalProperty.SelectedContact.DefaultExtension));
                            }
                            break;
                        case ConnectionMethod.FindMe:
                        case ConnectionMethod.RoundRobin:
                            return AsteriskServiceHandler.CancelAttendedTransferCall(GatherProperExtension(), GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        case ConnectionMethod.Off:
                            break;
                    }
            }
            else if (GlobalProperty.HandleAllTransfersOnBackend)
            {
                return AsteriskServiceHandler.CancelAttendedTransferCall(number);
            }
            return false;
        }
        /// <summary>
        /// Follows CancelAttendedTransfer step for step but completes the transfer. The extension
        /// argument is used only in backend mode.
        /// </summary>
        public bool CompleteTransfer(string extension)
        {
            if (GlobalProperty.AlternativePhoneControl)
            {
                if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null && GlobalProperty.SelectedContact.DefaultExtension.TalkItems != null)
                    switch (GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod)
                    {
                        case ConnectionMethod.Detect:
                            if (GlobalProperty.CommandCenter != null)
                            {
                                return GlobalProperty.CommandCenter.CompleteAttendedTransfer(GetIpFromSelectedContact(GlobalProperty.SelectedContact.DefaultExtension));
                            }
                            break;
                        case ConnectionMethod.FindMe:
                        case ConnectionMethod.RoundRobin:
                            return AsteriskServiceHandler.CompleteAttendedTransferCall(GatherProperExtension(), GlobalProperty.SelectedContact.DefaultExtension.ConnectionMethod);
                        case ConnectionMethod.Off:
                            break;
                    }
            }
            else if (GlobalProperty.HandleAllTransfersOnBackend)
            {
                return AsteriskServiceHandler.CompleteAttendedTransferCall(extension);
            }
            return false;

        }

        /// <summary>
        /// Expects SelectedContact and its DefaultExtension to be non-null. Every caller here
        /// checks both before reaching this point.
        /// </summary>
        private string GatherProperExtension()
        {
            IPhoneItem phoneItem = GlobalProperty.SelectedContact.DefaultExtension;
            if (phoneItem.IsMobile) return phoneItem.Mobile;
            else return phoneItem.Extension;
        }

        /// <summary>
        /// Sends only the recipient; subject and body are passed as null.
        /// </summary>
        public bool SendMail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }
            return GlobalProperty.CurrentContext.SendMailLocal(email, null, null);
        }

        public bool SendMail(IPhoneItem phoneItem)
        {
            if (phoneItem == null)
            {
                return false;
            }
            return SendMail(phoneItem.Email);
        }

        /// <summary>
        /// If the selected contact's default extension has a talk item, tags are filled from its
        /// other number, other name and own number, plus the current time. Otherwise only the time
        /// is filled, and then ReplaceTagsForSMSandEmail runs. That second pass is absent in the
        /// talk-item branch.
        /// </summary>
        public bool SendMail(IPhoneItem phoneItem, Models.MessageTemplate messageTemplate)
        {
            if (phoneItem == null || messageTemplate == null || string.IsNullOrWhiteSpace(phoneItem.Email)) return false;

            string email = phoneItem.Email;
            string subject = "";
            string message = "";

            ITalkItem talkItem = null;
            if (GlobalProperty.SelectedContact != null && GlobalProperty.SelectedContact.DefaultExtension != null && GlobalProperty.SelectedContact.DefaultExtension.TalkItems != null)
            {
                talkItem = GlobalProperty.SelectedContact.DefaultExtension.TalkItems.FirstOrDefault();
            }

            if (talkItem != null)
            {
                message = GlobalProperty.ReplaceTags(messageTemplate.Text, talkItem.OtherNumber, talkItem.OtherName, talkItem.Number, DateTime.Now.ToLocalTime());
                subject = GlobalProperty.ReplaceTags(messageTemplate.Subject, talkItem.OtherNumber, talkItem.OtherName, talkItem.Number, DateTime.Now.ToLocalTime());
            }
            else
            {
                message = GlobalProperty.ReplaceTags(messageTemplate.Text, DateTime.Now.ToLocalTime());
                message = GlobalProperty.ReplaceTagsForSMSandEmail(message);
                subject = GlobalProperty.ReplaceTags(messageTemplate.Subject, DateTime.Now.ToLocalTime());
                subject = GlobalProperty.ReplaceTagsForSMSandEmail(subject);
            }

            return GlobalProperty.CurrentContext.SendMailLocal(email, subject, message);
        }

        /// <summary>
        /// Returns false when the employee setting or its Headset value is null.
        /// </summary>
        bool IsUsingHeadset()
        {
            return GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting != null ? GlobalProperty.CurrentContext.CurrentSettings.EmployeeSetting.Headset.GetValueOrDefault() : false;
        }

        /// <summary>
        /// The redial number is written to both the global property and the company settings. A
        /// failure, such as a null settings chain, is logged and swallowed so that dialing
        /// continues.
        /// </summary>
        void SetRedial(string number)
        {
            try
            {
                GlobalProperty.RedialNumber = number;
                GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Redial = number;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "SetRedial(string number)");
            }
        }

        /// <summary>
        /// With LockIP on, the company's fixed IP is returned without asking the backend. Otherwise
        /// Asterisk is asked for the extension's IP. A missing CompanyID counts as 0, skips the
        /// lookup and leaves the result null, which makes callers fail or report no address.
        /// </summary>
        string GetIpFromSelectedContact(IPhoneItem phoneItem)
        {
            if (GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.LockIP.GetValueOrDefault()) return GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.IP;

            string result = null;
            var cid = GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.CompanyID.GetValueOrDefault();
            if (cid != 0)
            {
                result = AsteriskServiceHandler.GetExtensionIP(cid, phoneItem.Extension);
            }
            if (GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.LockIP.GetValueOrDefault())
            {
                result = GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.IP;
            }

            return result;
        }

        /// <summary>
        /// Returns null for a blank input; otherwise it removes ordinary spaces only.
        /// </summary>
        string CheckNumber(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) return null;
            try
            {
                number = number.Replace(" ", "");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "CheckNumber(string number)");
            }
            return number;
        }
        #endregion

        /// <summary>
        /// " +45 (12) 34-56" becomes "+45123456". A null input is returned as null. Only spaces,
        /// non-breaking spaces, hyphens and parentheses are removed, so letters or dots remain and
        /// later fail IsNumberValid.
        /// </summary>
        public string TrimAndRemoveSpaces(string text)
        {
            if (text == null) return text;

            string result = text.Trim();
            result = result.Replace(" ", "");
            result = result.Replace("\u00A0", "");
            result = result.Replace("-", "");
            result = result.Replace("(", "");
            result = result.Replace(")", "");

            return result;
        }

        /// <summary>
        /// Accepts only digits, '*', '#' and '+', with no rule on length or position. "+45*12#"
        /// passes, and so do "#" and "+" alone. "12 34", an empty string and whitespace fail.
        /// char.IsDigit also accepts non-ASCII decimal digits.
        /// </summary>
        public bool IsNumberValid(string number)
        {
            return !string.IsNullOrWhiteSpace(number) &&
                number.All(c => c == '*' ||
                                c == '#' ||
                                c == '+' ||
                                char.IsDigit(c));
        }
    }

}
