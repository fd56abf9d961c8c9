/*
 * Handler with one asynchronous action that imports Google contacts.
 */
using Models;
using System.Threading.Tasks;

namespace ViewModels
{
    public interface IGoogleHandler : IHandler
    {
        Task ImportGoogleContacts();
    }
}
