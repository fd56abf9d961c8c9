using System.Collections.Generic;
using System.Threading.Tasks;
using CommonDTO;
using Communicator.Services.Contracts;

namespace ViewModels.Globals
{
    /// <summary>
    /// Sends SMS through the data service, which hands them to the SMS service.
    /// </summary>
    public class SmsClient : ISmsClient
    {
        private readonly ICommunicatorDataService _service;

        public SmsClient(ICommunicatorDataService service)
        {
            _service = service;
        }

        public Task<ResponseDTO> SendSms(string from, List<string> to, string message)
        {
            return Task.Run(() => _service.SendSms(from, to, message));
        }
    }
}
