using System;
using System.Threading.Tasks;
using Communicator.Services.DTO;
using GalaSoft.MvvmLight;
using Helpers;
using SipPhone;

namespace ViewModels
{
    /// <summary>
    /// The built-in softphone of one extension. It registers its account with the SIP engine in
    /// the background; until then every call command returns false.
    /// </summary>
    public class SoftphoneViewModel : ViewModelBase
    {
        private SipLine _line;

        public SoftphoneViewModel(Softphone account)
        {
            Task.Run(() => Register(account));
        }

        public bool IsRegistered => _line != null;

        private void Register(Softphone account)
        {
            try
            {
                _line = SipEngine.Register(account.Server, account.User, account.Password);
                RaisePropertyChanged(() => IsRegistered);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Softphone registration of extension " + account?.Extension);
            }
        }

        public bool MakeCall(string number) => _line != null && _line.Dial(number);
        public bool HangUpCall() => _line != null && _line.HangUp();
        public bool AnswerCall() => _line != null && _line.Answer();
        public bool HoldCall() => _line != null && _line.Hold();
        public bool RejectCall() => _line != null && _line.Reject();
    }
}
