/*
 * Declares phone commands addressed to a device by its IP address, each returning a bool.
 */
namespace Communicator.Commands
{
    public interface IPhoneCommandCenter
    {
        bool MakeCall(string ipAddress, string number);
        bool HangUpCall(string ipAddress);
        bool AnswerCall(string ipAddress, bool headset);
        bool HoldCall(string ipAddress);
        bool RejectCall(string ipAdress);
        bool CheckConnection(string ipAdress);
        /// <summary>
        /// Attended transfer takes three calls: start it with a number, then complete or cancel it
        /// on the same address.
        /// </summary>
        bool StartAttendedTransfer(string ipAddress, string number);
        bool CompleteAttendedTransfer(string ipAddress);
        bool CancelAttendedTransfer(string ipAddress);
        bool TransferCall(string ipAddress, string number);
    }
}
