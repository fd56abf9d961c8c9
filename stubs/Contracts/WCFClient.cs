// Stand-in for the backend's WCF client contract (not available here): a client holds the
// service proxy of one contract and the address it connected to.
using System;

namespace BackendService.WCF.DataService.Contracts
{
    public interface IWCFClient<TService, TCallback> : IDisposable
    {
        TService Service { get; }
        string Address { get; }
        void Close();
    }
}
