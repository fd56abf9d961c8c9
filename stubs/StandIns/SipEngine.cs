// Stand-in for the SIP engine the softphone runs on (a phone in software, not available here):
// it registers the seed softphone accounts and keeps the state of each account's one line, which
// is on this computer; the registration gives the PBX stand-in that address. The PBX stand-in
// rings a registered line when a call rings its extension.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Communicator.Services.DTO;

namespace SipPhone
{
    public enum LineState
    {
        Idle,
        Talking,
        Ringing,
        Held
    }

    public class SipLine
    {
        private readonly object _lock = new object();

        public LineState State { get; private set; }
        /// <summary>
        /// The other party of the current call.
        /// </summary>
        public string Number { get; private set; }

        public bool Dial(string number) => Change(LineState.Idle, LineState.Talking, number);
        public bool Answer() => Change(LineState.Ringing, LineState.Talking, Number);
        public bool Reject() => Change(LineState.Ringing, LineState.Idle, null);
        public bool HangUp() => Change(LineState.Talking, LineState.Idle, null) || Change(LineState.Held, LineState.Idle, null);
        /// <summary>
        /// Holds a call, or takes a held call back.
        /// </summary>
        public bool Hold() => Change(LineState.Talking, LineState.Held, Number) || Change(LineState.Held, LineState.Talking, Number);

        /// <summary>
        /// An incoming call; only an idle line rings.
        /// </summary>
        public bool Ring(string fromNumber) => Change(LineState.Idle, LineState.Ringing, fromNumber);

        private bool Change(LineState from, LineState to, string number)
        {
            lock (_lock)
            {
                if (State != from) return false;
                State = to;
                Number = number;
                return true;
            }
        }
    }

    public static class SipEngine
    {
        private static readonly Dictionary<string, SipLine> Lines = new Dictionary<string, SipLine>();

        /// <summary>
        /// Registers the account with the server and returns its line, a new one each time; an
        /// account the seed data does not hold is refused.
        /// </summary>
        public static SipLine Register(string server, string user, string password)
        {
            var accounts = Stubs.Seed.List<Softphone>(Stubs.Seed.Load(), "softphones");
            if (!accounts.Any(a => a.Server == server && a.User == user && a.Password == password))
            {
                throw new InvalidOperationException("Registration of " + user + " at " + server + " was refused.");
            }
            var line = new SipLine();
            lock (Lines) Lines[user] = line;
            Stubs.StandInServices.Asterisk?.SetAddress(user, IPAddress.Loopback.ToString());
            return line;
        }

        /// <summary>
        /// The registered line of the user, or null.
        /// </summary>
        public static SipLine Line(string user)
        {
            lock (Lines) return Lines.TryGetValue(user, out var line) ? line : null;
        }
    }
}
