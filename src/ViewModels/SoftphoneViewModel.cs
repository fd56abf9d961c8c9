using System;
using GalaSoft.MvvmLight;

namespace ViewModels
{
    public class SoftphoneViewModel : ViewModelBase
    {
        public bool MakeCall(string number) => throw new NotImplementedException();
        public bool HangUpCall() => throw new NotImplementedException();
        public bool AnswerCall() => throw new NotImplementedException();
        public bool HoldCall() => throw new NotImplementedException();
        public bool RejectCall() => throw new NotImplementedException();
    }
}
