// Stand-in for the maker's Asterisk phone service, a server that commands the PBX and the phones
// (not rebuilt here): a plain in-memory PBX. It keeps the state the calls change, loaded from the
// seed data, answers from it and pushes call and phone state events to the connected callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AsteriskService.Services.Contracts;
using AsteriskService.Services.Contracts.Callback;
using AsteriskService.Services.DTO;
using AsteriskService.Services.DTO.Events;
using Communicator.Services.DTO;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    /// <summary>
    /// Keeps an in-memory PBX that Load rebuilds from the seed: extensions keyed by number, queue
    /// member lists, live calls, logged actions and pending attended transfers keyed by owner
    /// number. Call operations build their changes under _lock in a lambda given to Publish, which
    /// turns each changed call into events for the parties that are known extensions, Ringing or
    /// Speaking by Answered, or an end event for a call without B. Events reach the callbacks after
    /// the lock is released, and then each ringing extension's softphone line, if SipEngine has
    /// one, rings. ChangeState pushes phone state the same way.
    /// </summary>
    public class AsteriskStandIn : IAsteriskService
    {
        public class Extension
        {
            public string Number { get; set; }
            public string Mobile { get; set; }
            public string Name { get; set; }
            public string IP { get; set; }
            public int ConnectionMethod { get; set; }
            public bool IsRegistered { get; set; }
            public bool Dnd { get; set; }
            public bool Pause { get; set; }
            public bool Noc { get; set; }
            public string Forward { get; set; }
            public string DualCall { get; set; }
        }

        /// <summary>
        /// A queue member; its position is its place in the queue's list.
        /// </summary>
        public class QueueMember
        {
            public string Name { get; set; }
            public string Iface { get; set; }
            public int Priority { get; set; }
        }

        public class Party
        {
            public string Number { get; set; }
            public string Name { get; set; }
            public string Channel { get; set; }
            public bool Answered { get; set; }
        }

        /// <summary>
        /// Two parties joined by the PBX; route is null for a call not placed through a route.
        /// </summary>
        public class Call
        {
            public Party A { get; set; }
            public Party B { get; set; }
            public bool KnockOn { get; set; }
            public ConnectionMethod? Route { get; set; }
            public string FromCallerId { get; set; }

            public Party Other(Party party) => party == A ? B : A;
            public IEnumerable<Party> Parties => new[] { A, B };
        }

        public class LoggedAction
        {
            public int CompanyID { get; set; }
            public string Action { get; set; }
            public string From { get; set; }
            public string To { get; set; }
            public string FromDescription { get; set; }
            public string ToDescription { get; set; }
        }

        private class AttendedTransfer
        {
            public Call Original { get; set; }
            public Call Consultation { get; set; }
        }

        private readonly object _lock = new object();
        private readonly List<BaseAsteriskCallback> _callbacks = new List<BaseAsteriskCallback>();
        private readonly Dictionary<string, AttendedTransfer> _transfers = new Dictionary<string, AttendedTransfer>();
        private int _channelCounter;

        public AsteriskStandIn(JObject seed)
        {
            Load(seed);
        }

        public Dictionary<string, Extension> Extensions { get; private set; }
        public Dictionary<string, List<QueueMember>> Queues { get; private set; }
        public List<Call> Calls { get; } = new List<Call>();
        public List<LoggedAction> Actions { get; } = new List<LoggedAction>();

        public void Load(JObject seed)
        {
            lock (_lock)
            {
                Extensions = Seed.List<SeedEmployee>(seed, "employees")
                    .SelectMany(e => e.Phones.Select(p => new Extension
                    {
                        Number = p.Extension,
                        Mobile = p.Mobile,
                        Name = e.Name,
                        IP = p.IP,
                        ConnectionMethod = p.ConnectionMethod,
                        IsRegistered = p.IsRegistered
                    }))
                    .ToDictionary(e => e.Number);
                Queues = Seed.List<QueueDTO>(seed, "queues").ToDictionary(q => q.Name, q => q.Members.Select(m => new QueueMember { Name = m.Name, Iface = m.Iface }).ToList());
                Calls.Clear();
                Actions.Clear();
                _transfers.Clear();
            }
        }

        public void Connect(BaseAsteriskCallback callback)
        {
            lock (_lock) _callbacks.Add(callback);
        }

        public void Disconnect(BaseAsteriskCallback callback)
        {
            lock (_lock) _callbacks.Remove(callback);
        }

        #region Stand-in only

        /// <summary>
        /// The outside world calling in: fromNumber rings extension.
        /// </summary>
        public Call RingExtension(string extension, string fromNumber)
        {
            return Publish(() =>
            {
                var call = new Call { A = NewParty(fromNumber, true), B = NewParty(extension, false) };
                Calls.Add(call);
                return (call, new[] { call });
            });
        }

        /// <summary>
        /// A phone answering its ringing call, as its user picking up would.
        /// </summary>
        public bool Answer(string extension)
        {
            return Publish(() =>
            {
                var call = Calls.FirstOrDefault(c => c.Parties.Any(p => p.Number == extension && !p.Answered));
                if (call == null) return (false, new Call[0]);
                call.Parties.First(p => p.Number == extension).Answered = true;
                return (true, new[] { call });
            });
        }

        public void SetRegistered(string extension, bool registered)
        {
            ChangeState(extension, e => e.IsRegistered = registered);
        }

        /// <summary>
        /// A softphone's SIP registration: the PBX learns the address of its line.
        /// </summary>
        public void SetAddress(string extension, string ip)
        {
            ChangeState(extension, e => e.IP = ip);
        }

        /// <summary>
        /// The queue's members as the data service lists them.
        /// </summary>
        public List<QueueMemberDTO> MembersOf(string queue)
        {
            lock (_lock) return Queues.TryGetValue(queue, out var members) ? members.Select(m => new QueueMemberDTO { Name = m.Name, Iface = m.Iface }).ToList() : new List<QueueMemberDTO>();
        }

        /// <summary>
        /// Null for an extension the PBX does not know.
        /// </summary>
        public bool? IsRegistered(string extension)
        {
            lock (_lock) return Find(extension)?.IsRegistered;
        }

        #endregion

        #region Queues

        public bool AddMemberToQueue(int companyID, string queue, string extension, int priority)
        {
            return AddMember(queue, extension, int.MaxValue, priority);
        }

        public bool AddMemberToLinearQueue(int companyID, string queue, string extension, int position, string memberName)
        {
            return AddMember(queue, extension, position - 1, 0, memberName);
        }

        /// <summary>
        /// Inserts at index (kept within the list); a number already in the queue is not added.
        /// </summary>
        private bool AddMember(string queue, string number, int index, int priority, string memberName = null)
        {
            lock (_lock)
            {
                if (!Queues.TryGetValue(queue, out var members) || members.Any(m => m.Name == number)) return false;
                string iface = Extensions.ContainsKey(number) ? "SIP/" + number : "Local/" + number + "@from-queue";
                members.Insert(Math.Max(0, Math.Min(index, members.Count)), new QueueMember { Name = memberName ?? number, Iface = iface, Priority = priority });
                return true;
            }
        }

        public bool RemoveMemberFromQueue(int companyID, string queue, string iface)
        {
            lock (_lock)
            {
                return Queues.TryGetValue(queue, out var members) && members.RemoveAll(m => m.Iface == iface) > 0;
            }
        }

        #endregion

        #region Calls

        public bool MakeKnockOnCall(int companyID, string fromNumber, string toNumber, string fromCallerId, string toCallerId, bool knockOn)
        {
            return Originate(fromNumber, toNumber, fromCallerId, knockOn, null);
        }

        public bool MakeCallRouted(int companyID, string fromNumber, string toNumber, string fromCallerId, string toCallerId, ConnectionMethod route)
        {
            return route != ConnectionMethod.Off && Originate(fromNumber, toNumber, fromCallerId, false, route);
        }

        /// <summary>
        /// The caller's side is answered at once and the called side rings. A called extension in
        /// DND, or in a call unless knocking on is allowed, refuses with the service's fault text.
        /// </summary>
        private bool Originate(string fromNumber, string toNumber, string fromCallerId, bool knockOn, ConnectionMethod? route)
        {
            return Publish(() =>
            {
                if (Extensions.TryGetValue(toNumber, out var target))
                {
                    if (target.Dnd) throw new FaultException("Callback to phone that is DND is not allowed!");
                    if (!knockOn && InCall(toNumber)) throw new FaultException("Callback to phone that is Busy is not allowed!");
                }
                var call = new Call
                {
                    A = NewParty(fromNumber, true),
                    B = NewParty(toNumber, false),
                    KnockOn = knockOn,
                    Route = route,
                    FromCallerId = fromCallerId
                };
                Calls.Add(call);
                return (true, new[] { call });
            });
        }

        public bool HangupCall(int companyID, string channel)
        {
            return Publish(() =>
            {
                var call = FindCall(channel) ?? throw new FaultException("Channel not found!");
                return (true, End(call));
            });
        }

        public bool HangupCallRouted(int companyID, string channel, ConnectionMethod route)
        {
            return HangupCall(companyID, channel);
        }

        /// <summary>
        /// Blind transfer: the party on channel is sent to extension, which rings; the party it
        /// talked to leaves the call.
        /// </summary>
        public bool TransferCall(int companyID, string channel, string extension, string callerId)
        {
            return ReplaceOtherParty(channel, extension, false);
        }

        public bool TransferCallRouted(int companyID, string extension, string channel, string to, ConnectionMethod route)
        {
            return ReplaceOtherParty(channel, to, false);
        }

        /// <summary>
        /// extension takes the call of the party on channel from whoever has it.
        /// </summary>
        public bool TakeCall(int companyID, string channel, string extension)
        {
            return ReplaceOtherParty(channel, extension, true);
        }

        public bool TakeCallByAutoAnswer(int companyID, string channel, string extension, bool autoAnswer)
        {
            return ReplaceOtherParty(channel, extension, autoAnswer);
        }

        private bool ReplaceOtherParty(string channel, string number, bool answered)
        {
            return Publish(() =>
            {
                var call = FindCall(channel);
                if (call == null) return (false, new Call[0]);
                var kept = call.Parties.First(p => p.Channel == channel);
                var moved = new Call { A = kept, B = NewParty(number, answered) };
                Calls[Calls.IndexOf(call)] = moved;
                return (true, new[] { new Call { A = call.Other(kept) }, moved });
            });
        }

        /// <summary>
        /// Joins the parties on the two channels in one call; whoever they talked to leaves.
        /// </summary>
        public bool BridgeCalls(int companyID, string channel1, string channel2)
        {
            return Publish(() =>
            {
                var first = FindCall(channel1);
                var second = FindCall(channel2);
                if (first == null || second == null || first == second) return (false, new Call[0]);
                var party1 = first.Parties.First(p => p.Channel == channel1);
                var party2 = second.Parties.First(p => p.Channel == channel2);
                var events = End(first).Concat(End(second)).Where(c => c.A != party1 && c.A != party2).ToList();
                var bridged = new Call { A = party1, B = party2 };
                party2.Answered = true;
                Calls.Add(bridged);
                events.Add(bridged);
                return (true, events.ToArray());
            });
        }

        #endregion

        #region Attended transfer

        /// <summary>
        /// The call on channel is held and its owner calls number to consult.
        /// </summary>
        public bool StartAttendedTransferCall(int companyID, string channel, string number)
        {
            return StartTransfer(() => FindCall(channel)?.Parties.First(p => p.Channel == channel), number);
        }

        public bool StartAttendedTransferCallRouted(int companyID, string extension, string number, ConnectionMethod route)
        {
            return StartTransfer(() => FindParty(extension), number);
        }

        private bool StartTransfer(Func<Party> findOwner, string number)
        {
            return Publish(() =>
            {
                var owner = findOwner();
                var original = owner == null ? null : FindCall(owner.Channel);
                if (original == null || _transfers.ContainsKey(owner.Number)) return (false, new Call[0]);
                var consultation = new Call { A = NewParty(owner.Number, true), B = NewParty(number, false) };
                Calls.Add(consultation);
                _transfers[owner.Number] = new AttendedTransfer { Original = original, Consultation = consultation };
                return (true, new[] { consultation });
            });
        }

        /// <summary>
        /// The held party and the consulted one are joined; the owner leaves both calls.
        /// </summary>
        public bool CompleteAttendedTransferCall(int companyID, string extension)
        {
            return Publish(() =>
            {
                if (!_transfers.TryGetValue(extension, out var transfer)) return (false, new Call[0]);
                _transfers.Remove(extension);
                var held = transfer.Original.Parties.First(p => p.Number != extension);
                var consulted = transfer.Consultation.B;
                var events = End(transfer.Original).Concat(End(transfer.Consultation)).Where(c => c.A != held && c.A != consulted).ToList();
                var joined = new Call { A = held, B = consulted };
                Calls.Add(joined);
                events.Add(joined);
                return (true, events.ToArray());
            });
        }

        /// <summary>
        /// The consultation ends and the held call goes on.
        /// </summary>
        public bool CancelAttendedTransferCall(int companyID, string extension)
        {
            return Publish(() =>
            {
                if (!_transfers.TryGetValue(extension, out var transfer)) return (false, new Call[0]);
                _transfers.Remove(extension);
                return (true, End(transfer.Consultation));
            });
        }

        public bool CompleteAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route)
        {
            return CompleteAttendedTransferCall(companyID, extension);
        }

        public bool CancelAttendedTransferCallRouted(int companyID, string extension, ConnectionMethod route)
        {
            return CancelAttendedTransferCall(companyID, extension);
        }

        #endregion

        #region Phone state

        public bool SetDND(int companyID, string extension) => ChangeState(extension, e => e.Dnd = true);
        public bool RemoveDND(int companyID, string extension) => ChangeState(extension, e => e.Dnd = false);
        public bool SetPause(int companyID, string extension) => ChangeState(extension, e => e.Pause = true);
        public bool RemovePause(int companyID, string extension) => ChangeState(extension, e => e.Pause = false);
        public bool SetNOC(int companyID, string extension) => ChangeState(extension, e => e.Noc = true);
        public bool RemoveNOC(int companyID, string extension) => ChangeState(extension, e => e.Noc = false);
        public bool SetDualCall(int companyID, string extension, string dualExtension) => ChangeState(extension, e => e.DualCall = dualExtension);
        public bool RemoveDualCall(int companyID, string extension) => ChangeState(extension, e => e.DualCall = null);
        public bool SetCallForward(int companyID, string extension, string forwardTo) => ChangeState(extension, e => e.Forward = forwardTo);
        public bool RemoveCallForward(int companyID, string extension) => ChangeState(extension, e => e.Forward = null);

        /// <summary>
        /// False for an unknown extension; otherwise the phone state is pushed to every callback.
        /// </summary>
        private bool ChangeState(string extension, Action<Extension> change)
        {
            PhoneStateEvent stateEvent;
            BaseAsteriskCallback[] callbacks;
            lock (_lock)
            {
                var state = Find(extension);
                if (state == null) return false;
                change(state);
                stateEvent = new PhoneStateEvent { Extension = state.Number, Dnd = state.Dnd, Pause = state.Pause, IsRegistered = state.IsRegistered };
                callbacks = _callbacks.ToArray();
            }
            foreach (var callback in callbacks) callback.OnPhoneStateEvent(stateEvent);
            return true;
        }

        #endregion

        #region Other

        public int GetConnectionMethodToPhone(int companyID, string extension, string ip)
        {
            lock (_lock) return Find(extension)?.ConnectionMethod ?? -1;
        }

        public string GetExtensionIP(int companyID, string extension)
        {
            lock (_lock) return Find(extension)?.IP;
        }

        public bool LogActionOverPhone(int companyID, string action, string from, string to, string fromDescription, string toDescription)
        {
            lock (_lock)
            {
                Actions.Add(new LoggedAction { CompanyID = companyID, Action = action, From = from, To = to, FromDescription = fromDescription, ToDescription = toDescription });
            }
            return true;
        }

        #endregion

        #region Call helpers

        /// <summary>
        /// The state of the extension, or null for one the PBX does not know; under the lock.
        /// </summary>
        private Extension Find(string extension)
        {
            return extension != null && Extensions.TryGetValue(extension, out var state) ? state : null;
        }

        private Party NewParty(string number, bool answered)
        {
            var extension = Extensions.Values.FirstOrDefault(e => e.Number == number || e.Mobile == number);
            string line = extension != null ? number : "trunk";
            return new Party
            {
                Number = number,
                Name = extension?.Name ?? number,
                Channel = $"SIP/{line}-{++_channelCounter:x8}",
                Answered = answered
            };
        }

        private bool InCall(string number) => Calls.Any(c => c.Parties.Any(p => p.Number == number));

        private Call FindCall(string channel) => Calls.FirstOrDefault(c => c.Parties.Any(p => p.Channel == channel));

        private Party FindParty(string number) => Calls.SelectMany(c => c.Parties).FirstOrDefault(p => p.Number == number);

        /// <summary>
        /// Removes the call; the returned calls have no B, which tells Publish to end A's side.
        /// </summary>
        private Call[] End(Call call)
        {
            Calls.Remove(call);
            return call.Parties.Select(p => new Call { A = p }).ToArray();
        }

        /// <summary>
        /// Runs change under the lock, then sends each extension in the calls it returns its
        /// side: a call event, or an end event for a call without B. A softphone registered for a
        /// ringing extension rings too.
        /// </summary>
        private T Publish<T>(Func<(T result, Call[] changed)> change)
        {
            T result;
            var callEvents = new List<CallEvent>();
            var endEvents = new List<EndEvent>();
            BaseAsteriskCallback[] callbacks;
            lock (_lock)
            {
                var (value, changed) = change();
                result = value;
                foreach (var call in changed)
                {
                    if (call.B == null)
                    {
                        if (Extensions.ContainsKey(call.A.Number)) endEvents.Add(new EndEvent { Extension = call.A.Number, Channel = call.A.Channel });
                        continue;
                    }
                    foreach (var party in call.Parties.Where(p => Extensions.ContainsKey(p.Number)))
                    {
                        var other = call.Other(party);
                        callEvents.Add(new CallEvent
                        {
                            Extension = party.Number,
                            Channel = party.Channel,
                            OtherChannel = other.Channel,
                            Number = party.Number,
                            OtherNumber = other.Number,
                            OtherName = other.Name,
                            State = party.Answered ? CallState.Speaking : CallState.Ringing
                        });
                    }
                }
                callbacks = _callbacks.ToArray();
            }
            foreach (var callback in callbacks)
            {
                endEvents.ForEach(callback.OnEndEvent);
                callEvents.ForEach(callback.OnCallEvent);
            }
            foreach (var ringing in callEvents.Where(e => e.State == CallState.Ringing))
            {
                SipPhone.SipEngine.Line(ringing.Extension)?.Ring(ringing.OtherNumber);
            }
            return result;
        }

        #endregion
    }
}
