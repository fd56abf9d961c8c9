/*
 * Handler that keeps a watch list of employees, adds and removes entries, and is told when an
 * employee's state changes.
 */
using Models;
using Models.Settings;

namespace ViewModels
{
    public interface IWatchHandler : IHandler
    {
        CompanySetting CurrentCompanySetting { get; }
        void WatchEmployeeOnStateChange(EmployeeElement employee);
        void AddToWatchList(WatchEmployee watchEmployee);
        void RemoveFromWatchList(WatchEmployee watchEmployee);
    }
}
