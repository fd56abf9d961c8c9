using System;

namespace ViewModels
{
    /// <summary>
    /// Template for all handlers in communicator
    /// </summary>
    public interface IHandler : IDisposable
    {
        /// <summary>
        /// Used to start the handler when the use has been logged in
        /// </summary>
        void Start();
    }
}
