/*
 * Identifies how a given phone item is connected.
 */
using Models;

namespace ViewModels.Interfaces
{
    public interface IPhoneConnectionIdentifier
    {
        void IdentifyConnectionMethod(IPhoneItem phone);
    }
}
