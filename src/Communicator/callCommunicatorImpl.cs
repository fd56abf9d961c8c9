/*
 * Handles a dial request received through ICommunicator by reducing the number to digits and
 * broadcasting a make-call message through the MVVM Light messenger.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using ViewModels.Messages;

namespace Communicator
{
    public class callCommunicatorImpl : MarshalByRefObject, CommonInterface.ICommunicator
    {
        public void onDial(string number)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Keeps digits, replaces '+' with "00" and drops everything else, so "+45 12-34"
            // becomes "00451234". A null number throws.
            foreach (Char c in number.ToArray())
            {
                if (Char.IsDigit(c))
                    sb.Append(c);
                else if (c == '+')
                    sb.Append("00");
            }

            string number2call = sb.ToString();

            Messenger.Default.Send<PhoneControlMakeCallMessage>(new PhoneControlMakeCallMessage(number2call));
        }
    }
}
