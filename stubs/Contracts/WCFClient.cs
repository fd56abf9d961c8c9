// Stand-in for the backend's WCF client (not available here). The client connects to the
// in-process stand-in service of its contract (see stubs/StandIns) instead of a server; an
// address that is empty, malformed or not on this machine fails like an unreachable endpoint.
using System;
using System.ServiceModel;
using Stubs;

namespace BackendService.WCF.DataService.Contracts
{
    public interface IWCFClient<TService, TCallback> : IDisposable
    {
        TService Service { get; }
        string Address { get; }
        void Close();
    }

    public class WCFClient<TService, TCallback> : IWCFClient<TService, TCallback>
    {
        private readonly TCallback _callback;

        public WCFClient(string address, TCallback callback)
        {
            if (!Uri.TryCreate(address, UriKind.Absolute, out Uri uri) || !uri.IsLoopback)
            {
                throw new EndpointNotFoundException("There was no endpoint listening at " + address + ".");
            }
            _callback = callback;
            Address = address;
            Service = StandInServices.Connect<TService>(callback);
        }

        public TService Service { get; private set; }
        public string Address { get; }

        public void Close()
        {
            StandInServices.Disconnect(_callback);
            Service = default(TService);
        }

        public void Dispose() => Close();
    }
}
