using System;
using Communicator.Commands;
using Models;
using ViewModels.Interfaces;

namespace ViewModels.Handlers.PhoneIdentifyingStrategy
{
    public class PhoneConnectionIdentifier : IPhoneConnectionIdentifier
    {
        public PhoneConnectionIdentifier(IContextCenter contextCenter, IPhoneCommandCenter commandCenter)
        {
        }

        public void IdentifyConnectionMethod(IPhoneItem phone) => throw new NotImplementedException();
    }
}
