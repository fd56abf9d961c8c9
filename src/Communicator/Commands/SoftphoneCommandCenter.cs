/*
 * Adapts the phone command interface to an in-process softphone view model instead of a network
 * device. The constructor gets that view model by sending a load message through the default
 * MvvmLight messenger and then reading the view model back from the same message object, so it is
 * set only if a recipient fills it during the synchronous send. The call methods ignore the
 * address argument and forward to the view model, returning false when there is none. Connection
 * checks use an ICMP ping, and the transfer operations throw NotSupportedException.
 */
using System;
using System.Net.NetworkInformation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ViewModels;
using ViewModels.Messages;

namespace Communicator.Commands
{
    public class SoftphoneCommandCenter : ObservableObject, IPhoneCommandCenter
    {
        private SoftphoneViewModel softphoneViewModel;

        public SoftphoneCommandCenter(string companyID, string extension)
        {
            LoadSoftphoneAsyncMessage loadMessage = new LoadSoftphoneAsyncMessage(companyID, extension);
            Messenger.Default.Send<LoadSoftphoneAsyncMessage>(loadMessage);
            // If the send leaves this property unset, the guarded call methods below all return
            // false instead of throwing.
            softphoneViewModel = loadMessage.SoftphoneViewModel;
        }

        public bool MakeCall(string IpAddress, string Number)
        {
            if (softphoneViewModel != null)
                return softphoneViewModel.MakeCall(Number);
            return false;
        }

        public bool HangUpCall(string IpAddress)
        {
            if (softphoneViewModel != null)
                return softphoneViewModel.HangUpCall();
            return false;
        }

        public bool AnswerCall(string IPaddress, bool headset)
        {
            if (softphoneViewModel != null)
            {
                if (headset)
                {
                    return softphoneViewModel.AnswerCall();
                }
                else
                {
                    return softphoneViewModel.AnswerCall();
                }
            }
            return false;
        }

        public bool HoldCall(string ipAddress)
        {
            if (softphoneViewModel != null)
                return softphoneViewModel.HoldCall();
            return false;
        }

        public bool RejectCall(string ipAdress)
        {
            if (softphoneViewModel != null)
                return softphoneViewModel.RejectCall();
            return false;
        }

        /// <summary>
        /// Only a reply with status Success returns true. Any other status falls through to false,
        /// and exceptions from Ping.Send, such as those for a null or unresolvable address, are
        /// caught and also reported as false.
        /// </summary>
        public bool CheckConnection(string ipAdress)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(ipAdress);
                    if (reply.Status == IPStatus.Success)
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public bool IsPhoneExists(string ipAddress)
        {
            return false;
        }

        #region Transfer

        /// <summary>
        /// This member is implemented explicitly, so it can be reached only through an
        /// IPhoneCommandCenter reference.
        /// </summary>
        bool IPhoneCommandCenter.StartAttendedTransfer(string ipAddress, string number)
        {
            throw new NotSupportedException();
        }

        public bool TransferCall(string ipAddress, string number)
        {
            throw new NotSupportedException();
        }

        public bool CompleteAttendedTransfer(string ipAddress)
        {
            throw new NotSupportedException();
        }

        public bool CancelAttendedTransfer(string ipAddress)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
