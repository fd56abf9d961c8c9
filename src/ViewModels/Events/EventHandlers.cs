using System;
using Models;
using System.Linq;

namespace ViewModels.Events
{
    /// <summary>
    /// Eventhandler for when a phoneitem should exist in phonetree
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void PhoneItemAvailableEventHandler(object sender, PhoneItemAvailableEventArgs e);

    /// <summary>
    /// Where did the calleritem originate from
    /// </summary>
    public enum PhoneItemOrigin
    {
        /// <summary>
        /// Both values are set by the Asterisk-facing code at the start and at the end of a call,
        /// so the receiver can tell a new call apart from one that has finished.
        /// </summary>
        AsteriskCallBegin,
        AsteriskCallEnd
    }

    /// <summary>
    /// Information neccessary for the phoneitem to be identified in phonetree
    /// </summary>
    public class PhoneItemAvailableEventArgs : EventArgs
    {
        /// <summary>
        /// From where did the event originate
        /// </summary>
        public PhoneItemOrigin Origin { get; }
        /// <summary>
        /// Local callerinfo
        /// </summary>
        public string CallerPhone { get; }
        /// <summary>
        /// Caller name is kept next to the caller phone, and either one may be empty when the PBX
        /// sends no caller information.
        /// </summary>
        public string CallerName { get; }
        /// <summary>
        /// Local ownerinfo
        /// </summary>
        public string OwnPhone { get; }
        public string OwnName { get; }
        /// <summary>
        /// CallerId is the identifier used by the PBX to register a channel for a call.
        /// </summary>
        public string CallerId { get; set; }

        /// <summary>
        /// Create a new instance of PhoneItemAvailableEventArgs
        /// </summary>
        /// <param name="origin">From where did the event originate</param>
        /// <param name="callerPhone">Callerphone</param>
        /// <param name="callerName">Caller name</param>
        /// <param name="ownPhone">Owner phone</param>
        /// <param name="ownName">Owner name</param>
        /// <param name="callerId">The callerid of the call in the asterisk frame</param>
        public PhoneItemAvailableEventArgs(PhoneItemOrigin origin, string callerPhone, string callerName, string ownPhone, string ownName, string callerId)
        {
            // Every value except CallerId is get-only, so a handler cannot change what other
            // subscribers of the same event will see.
            Origin = origin;
            CallerPhone = callerPhone;
            CallerName = callerName;
            OwnPhone = ownPhone;
            OwnName = ownName;
            // CallerId is the only settable property, so a handler can replace it once the PBX has
            // assigned a channel.
            CallerId = callerId;
        }
    }
}
