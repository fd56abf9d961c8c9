using System.Threading.Tasks;
using CommonDTO;

namespace ViewModels.Globals
{
    /// <summary>
    /// Sends SMS through the SMS service.
    /// </summary>
    public interface ISmsClient
    {
        /// <summary>
        /// Sends an sms to the nemberm that is added
        /// </summary>
        /// <param name="from">The sender of the sms</param>
        /// <param name="to">The numbers the sms is sent to</param>
        /// <param name="message">The text of the sms</param>
        /// <returns>The response of the sms service</returns>
        Task<ResponseDTO> SendSms(string from, System.Collections.Generic.List<string> to, string message);
    }
}
