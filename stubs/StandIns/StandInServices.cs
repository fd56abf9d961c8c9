// Hosts the in-process stand-ins of the maker's servers: they start on the first connection of a
// service client, with the desk phones, and keep their state for the process.
using System;
using System.Linq;
using AsteriskService.Services.Contracts;
using AsteriskService.Services.Contracts.Callback;
using Communicator.Services.Contracts;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class StandInServices
    {
        private static readonly object Lock = new object();

        public static AsteriskStandIn Asterisk { get; private set; }
        public static DataServiceStandIn Data { get; private set; }
        public static ChatStandIn Chat { get; private set; }
        public static DeskPhones DeskPhones { get; private set; }

        private static void Start()
        {
            lock (Lock)
            {
                if (Asterisk != null) return;
                JObject seed = Seed.Load();
                Asterisk = new AsteriskStandIn(seed);
                Data = new DataServiceStandIn(seed, Asterisk);
                Chat = new ChatStandIn();
                DeskPhones = new DeskPhones(Seed.List<SeedEmployee>(seed, "employees").SelectMany(e => e.Phones));
            }
        }

        /// <summary>
        /// Puts the services back to the seed data; connected clients stay connected.
        /// </summary>
        public static void Reset()
        {
            Start();
            JObject seed = Seed.Load();
            Asterisk.Load(seed);
            Data.Load(seed);
            DeskPhones.Clear();
        }

        /// <summary>
        /// Returns the service of the contract TService, with callback connected to it.
        /// </summary>
        public static TService Connect<TService>(object callback)
        {
            Start();
            if (typeof(TService) == typeof(IAsteriskService))
            {
                Asterisk.Connect((BaseAsteriskCallback)callback);
                return (TService)(object)Asterisk;
            }
            if (typeof(TService) == typeof(ICommunicatorDataService)) return (TService)(object)Data;
            return (TService)(object)Chat;
        }

        public static void Disconnect(object callback)
        {
            if (callback is BaseAsteriskCallback asteriskCallback) Asterisk?.Disconnect(asteriskCallback);
        }
    }
}
