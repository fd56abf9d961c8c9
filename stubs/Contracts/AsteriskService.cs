// Stand-in for the contract of the maker's Asterisk phone service (a WCF duplex service that is
// not available here): the operations, DTOs and callback the project calls, and no more.
using System;

namespace AsteriskService.Services.DTO
{
    /// <summary>
    /// How the PBX reaches a phone; the numbers are the ones the service sends.
    /// </summary>
    public enum ConnectionMethod
    {
        Detect = 0,
        FindMe = 1,
        RoundRobin = 2,
        Off = 3
    }
}

namespace AsteriskService.Services.DTO.Events
{
    public enum CallState
    {
        Ringing,
        Speaking
    }

    /// <summary>
    /// Sent to each extension taking part in a call when the call starts or moves.
    /// </summary>
    public class CallEvent
    {
        public string Extension { get; set; }
        public string Channel { get; set; }
        public string OtherChannel { get; set; }
        public string Number { get; set; }
        public string OtherNumber { get; set; }
        public string OtherName { get; set; }
        public CallState State { get; set; }
    }

    /// <summary>
    /// Sent to an extension when its side of a call ends.
    /// </summary>
    public class EndEvent
    {
        public string Extension { get; set; }
        public string Channel { get; set; }
    }

    /// <summary>
    /// Sent when DND, pause or registration of an extension changes.
    /// </summary>
    public class PhoneStateEvent
    {
        public string Extension { get; set; }
        public bool Dnd { get; set; }
        public bool Pause { get; set; }
        public bool IsRegistered { get; set; }
    }
}

namespace AsteriskService.Services.Contracts.Callback
{
    using AsteriskService.Services.DTO.Events;

    /// <summary>
    /// The client side of the duplex contract: the service calls these methods and the client
    /// listens to the events.
    /// </summary>
    public class BaseAsteriskCallback
    {
        public event Action<CallEvent> CallEventReceived;
        public event Action<EndEvent> EndEventReceived;
        public event Action<PhoneStateEvent> PhoneStateEventReceived;

        public void OnCallEvent(CallEvent callEvent) => CallEventReceived?.Invoke(callEvent);
        public void OnEndEvent(EndEvent endEvent) => EndEventReceived?.Invoke(endEvent);
        public void OnPhoneStateEvent(PhoneStateEvent stateEvent) => PhoneStateEventReceived?.Invoke(stateEvent);
    }
}

namespace AsteriskService.Services.Contracts
{
    using AsteriskService.Services.DTO;

    /// <summary>
    /// Every operation takes the company first. Failures the caller must tell apart arrive as
    /// System.ServiceModel.FaultException.
    /// </summary>
    public interface IAsteriskService
    {
        bool AddMemberToQueue(int companyID, string queue, string extension, int priority);
        bool AddMemberToLinearQueue(int companyID, string queue, string extension, int position, string memberName);
        bool RemoveMemberFromQueue(int companyID, string queue, string iface);

        bool BridgeCalls(int companyID, string channel1, string channel2);
        bool TransferCall(int companyID, string channel, string extension, string callerId);
        bool TakeCall(int companyID, string channel, string extension);
        bool TakeCallByAutoAnswer(int companyID, string channel, string extension, bool autoAnswer);
        bool MakeKnockOnCall(int companyID, string fromNumber, string toNumber, string fromCallerId, string toCallerId, bool knockOn);
        bool HangupCall(int companyID, string channel);

        bool SetDND(int companyID, string extension);
        bool RemoveDND(int companyID, string extension);
        bool SetPause(int companyID, string extension);
        bool RemovePause(int companyID, string extension);
        bool SetNOC(int companyID, string extension);
        bool RemoveNOC(int companyID, string extension);
        bool SetDualCall(int companyID, string extension, string dualExtension);
        bool RemoveDualCall(int companyID, string extension);
        bool SetCallForward(int companyID, string extension, string forwardTo);
        bool RemoveCallForward(int companyID, string extension);

        bool StartAttendedTransferCall(int companyID, string channel, string number);
        bool CancelAttendedTransferCall(int companyID, string extension);
        bool CompleteAttendedTransferCall(int companyID, string extension);

        bool TransferCallRouted(int companyID, string extension, string channel, string to, ConnectionMethod route);
        bool MakeCallRouted(int companyID, string fromNumber, string toNumber, string fromCallerId, string toCallerId, ConnectionMethod route);
        bool HangupCallRouted(int companyID, string channel, ConnectionMethod route);
        bool StartAttendedTransferCallRouted(int companyID, string extension, string number, ConnectionMethod route);
        bool CancelAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route);
        bool CompleteAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route);

        int GetConnectionMethodToPhone(int companyID, string extension, string ip);
        bool LogActionOverPhone(int companyID, string action, string from, string to, string fromDescription, string toDescription);
        string GetExtensionIP(int companyID, string extension);
    }
}
