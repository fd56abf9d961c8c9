/*
 * Declares the phone actions the view models call: dialling, transferring, holding, answering and
 * hanging up, do-not-disturb and pause, queue membership, call forwarding and dual calls, attended
 * transfers, mail and SMS. Most actions return a bool, and several come as overloads taking either
 * a tree IPhoneItem or a plain number string. GlobalProperty exposes shared state next to the
 * actions, and IsOnHold is a settable flag kept beside HoldCall.
 */
using Models;
using Models.Tree.Interfaces;
using System.Threading.Tasks;

namespace ViewModels.Globals
{
    /// <summary>
    /// Interface for controlling the the phone event in <see cref="IContextCenter"/>
    /// </summary>
    public interface IGlobalPhoneControl
    {
        IGlobalProperty GlobalProperty { get; }

        #region SMS
        /// <summary>
        /// The only awaitable action; it sends one text from one sender to an array of recipients.
        /// </summary>
        Task<bool> SendSMS(string[] smsTo, string smsFrom, string smsText);
        #endregion

        #region Tools
        string TrimAndRemoveSpaces(string text);
        bool IsNumberValid(string number);
        #endregion


        #region Phone related actions
        bool MakeCall(IPhoneItem phone);

        bool MakeCall(string number);

        bool TransferCall(string number);
        /// <summary>
        /// Same action as the number overload, but given a tree phone item.
        /// </summary>
        bool TransferCall(IPhoneItem phone);
        bool TransferCallBack(IPhoneItem callOwner, IPhoneItem backToCaller);
        bool HoldCall();

        bool IsOnHold { get; set; }
        #endregion

        #region call actions

        bool SetDnd(bool DND, IPhoneItem phone);

        bool SetDndOnDefaultExtension(bool DND);
        bool SetPauseOnDefaultExtension(bool pause);
        bool HangUpCall(string channel);
        bool AnswerCall();
        #endregion

        #region pause
        bool SetPause(bool pause, IPhoneItem phone);

        bool BridgeChannels(IPhoneItem DefaultExtension);
        #endregion

        #region Queues
        bool AddMemberToQueue(string queueNumber, string extension, int priority);
        /// <summary>
        /// Linear queues take a position where AddMemberToQueue takes a priority.
        /// </summary>
        bool AddMemberToLinearQueue(string queueNumber, string extension, int position);
        bool RemoveMemberFromQueue(IQueueAgent queueAgent);
        #endregion

        #region state based actions

        #region state based call from others
        bool SetCallForward(string extension, string callForwardExtension);

        bool RemoveCallForward(string extension);

        bool SetDualCall(string extension, string dualExtension);

        bool RemoveDualCall(string extension);

        bool SetNOC(string extension, bool NOC);

        /// <summary>
        /// Same arguments as TakeCall plus an autoAnswer flag.
        /// </summary>
        bool TakeCallByAutoAnswer(string channel, string extension, bool autoAnswer);

        bool TakeCall(string channel, string extension);
        #endregion

        #region state based transfer hangup
        /// <summary>
        /// Starts an attended transfer from the default extension; CancelAttendedTransfer or
        /// CompleteTransfer then ends it by extension.
        /// </summary>
        bool StartAttendedTransferCall(string number, IPhoneItem defaultExtension);
        bool CancelAttendedTransfer(string extension);
        bool CompleteTransfer(string extension);
        #endregion

        #region state based actions about inbound/outbound calls

        bool SendMail(IPhoneItem phoneItem);

        bool SendMail(string email);

        /// <summary>
        /// SendMail has three forms: to a phone item, to a raw address, or to a phone item with a
        /// message template.
        /// </summary>
        bool SendMail(IPhoneItem phoneItem, MessageTemplate messageTemplate);

        /// <summary>
        /// Returns nothing, unlike the other actions; it takes the company, the action, both ends
        /// and their descriptions.
        /// </summary>
        void ActionOverPhoneLogs(int companyID, string action, string from, string to, string fromDescription, string toDescription);
        #endregion
        #endregion


    }
}
