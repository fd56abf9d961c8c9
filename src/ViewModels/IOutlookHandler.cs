/*
 * Handler that imports Outlook contacts asynchronously, reporting a bool result.
 */
using Models;
using System.Threading.Tasks;

namespace ViewModels
{
    public interface IOutlookHandler : IHandler
    {
        Task<bool> ImportOutlookContactsAsync();
    }
}
