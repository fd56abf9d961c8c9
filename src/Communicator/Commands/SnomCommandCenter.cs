/*
 * Controls a phone over HTTP by turning each command into one or more GET requests to its
 * command.htm page. Each request carries either a number to dial or a key name. CallSnomCommand
 * builds the URI, sends the request synchronously and logs diagnostics. It returns true for a 2xx
 * or 302 response and false for any other status or any exception. Multi-step operations chain key
 * requests with blocking pauses from Delay, and stop early if the first step fails. Credentials,
 * redirect handling, the proxy wrapper and a two-second timeout are all fixed once in the
 * constructor.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Helpers;

namespace Communicator.Commands
{
	public class SnomCommandCenter : IPhoneCommandCenter
	{
		/// <summary>
		/// One client is reused for every request. Its handler settings and timeout are assigned
		/// only in the constructor.
		/// </summary>
		private HttpClient _httpClient;

		public SnomCommandCenter ()
		{
			// Redirects are not followed, so a 302 from the phone reaches CallSnomCommand directly
			// and is counted there. The default proxy is wrapped so that its decisions are logged;
			// the wrapper yields null when no default proxy exists.
			var handler = new HttpClientHandler
			{
				Credentials = new NetworkCredential ("<phone-user>", "<phone-password>"),
				AllowAutoRedirect = false,
                Proxy = PhoneControlDiagnostics.ObserveProxy(WebRequest.DefaultWebProxy)
			};

			_httpClient = new HttpClient (handler);
			// Each individual request, including each step of a multi-step sequence, fails after
			// two seconds and ends in the catch block, which returns false.
			_httpClient.Timeout = TimeSpan.FromSeconds (2);
		}

		#region IPhoneCommandCenter implementation

		public bool MakeCall (string ipAddress, string number)
		{
			// A null number becomes an empty string, and escaping keeps characters such as '+' or
			// '&' from breaking the query. For example, "+45 12" is sent as "%2B45%2012".
			if (!CallSnomCommand (ipAddress, "/command.htm?number=" + Uri.EscapeDataString (number ?? ""))) {
				return false;
			}

			return true;
		}

		public bool HangUpCall (string ipAddress)
		{
			if (CallSnomCommand (ipAddress, "/command.htm?key=CANCEL")) {
                return true;
				// Hangup call was sent successfully, let caller know.
			}

			return false;
		}

		public bool AnswerCall (string ipAddress, bool headset)
		{
            PhoneControlDiagnostics.Info("Snom answer command=" + (headset ? "HEADSET" : "OFFHOOK"));
            if (headset) {
                // A true headset flag sends the HEADSET key; otherwise the OFFHOOK key is sent.
                return CallSnomCommand(ipAddress, "/command.htm?key=HEADSET");
			} else {
                return CallSnomCommand (ipAddress, "/command.htm?key=OFFHOOK");
			}
		}

        public bool StartAttendedTransferV2(string ipAddress, string number)
        {
            // Holds the current call, sends each character of the number as its own key with 600
            // ms pauses, then sends ENTER. For "123" that is F_HOLD, 1, 2 and 3, each followed by
            // a pause (about 2.4 s of pauses), then ENTER.
            if (!CallSnomCommand(ipAddress, "/command.htm?key=F_HOLD"))
            {
                return false;
            }

            Delay (600);

            // dial the number
            foreach (var digit in number.ToCharArray())
            {
                CallSnomCommand(ipAddress, "/command.htm?key=" + Uri.EscapeDataString(digit.ToString()));
                Delay(600);
            }

            return CallSnomCommand (ipAddress, "/command.htm?key=ENTER");
        }

        public bool StartAttendedTransfer(string ipAddress, string number)
        {
            // This sends the same number= request as MakeCall, without any explicit hold or
            // transfer key.
            return CallSnomCommand(ipAddress, "/command.htm?number=" + Uri.EscapeDataString(number ?? ""));
        }

		public bool CompleteAttendedTransfer (string ipAddress)
		{
            // Presses TRANSFER, then ENTER after 200 ms. If TRANSFER fails, ENTER is never sent.
            if (!CallSnomCommand(ipAddress, "/command.htm?key=TRANSFER"))
            {
                return false;
            }

            Delay(200);

            return CallSnomCommand(ipAddress, "/command.htm?key=ENTER");
		}

		public bool CancelAttendedTransfer (string ipAddress)
		{
            // Presses CANCEL, then F_HOLD after 200 ms. If CANCEL fails, F_HOLD is never sent.
            if (!CallSnomCommand(ipAddress, "/command.htm?key=CANCEL"))
            {
                return false;
            }

            Delay(200);
            return CallSnomCommand(ipAddress, "/command.htm?key=F_HOLD");
		}

        public bool TransferCall (string ipAddress, string number)
        {
            // Presses TRANSFER, types the number digit by digit, then presses ENTER. The timing
            // and result rules are the same as in StartAttendedTransferV2, and a null number
            // likewise throws outside the catch.
            if (!CallSnomCommand(ipAddress, "/command.htm?key=TRANSFER"))
            {
                return false;
            }

            Delay (600);

            foreach (var digit in number.ToCharArray ()) {
                CallSnomCommand(ipAddress, "/command.htm?key=" + Uri.EscapeDataString(digit.ToString()));
                Delay(600);
            }

            return CallSnomCommand(ipAddress, "/command.htm?key=ENTER");
        }

        public bool GetCallBack(string ipAddress)
        {
            // Sends CANCEL and F_HOLD as one ';'-separated key list in a single request, rather
            // than as two requests with a local Delay.
            return CallSnomCommand(ipAddress, "/command.htm?key=CANCEL,250,1000;F_HOLD,250,1000");
        }

        public bool HoldCall(string ipAddress)
        {
            return CallSnomCommand(ipAddress, "/command.htm?key=F_HOLD");
        }

        public bool RejectCall(string ipAddress)
        {
            // Reject sends exactly the same CANCEL request as hang-up.
            return HangUpCall(ipAddress);
        }

        public bool CheckConnection(string ipAdress)
        {
            // An empty command makes the request target the base address itself. Any 2xx or 302
            // response counts as a working connection.
            return CallSnomCommand(ipAdress, "");
        }

        public bool AttendedTransfer(string ipAdress)
        {
            return CallSnomCommand(ipAdress, "/command.htm?key=TRANSFER,50,1000;ENTER,50,1000");
        }

        #endregion IPhoneCommandCenter implementation

		#region Private methods

		private bool CallSnomCommand (string IPaddress, string command)
		{
            var sw = Stopwatch.StartNew();
            // This placeholder is what the catch block logs when the failure happens before the
            // URI has been built.
            string destination = "(unresolved)";
            try {

                // Without a scheme, Uri may interpret the address/port incorrectly
                // rather than rejecting it, so normalize one HTTP request URI.
                if (string.IsNullOrWhiteSpace(IPaddress)) {
                    // A missing address is thrown here and caught below, so the method returns
                    // false and logs the error instead of throwing.
                    throw new ArgumentException("Phone address is missing.");
                }

                string trimmedAddress = IPaddress.Trim();
                var baseUri = new Uri(trimmedAddress.Contains("://")
                    ? trimmedAddress : "http://" + trimmedAddress);

                destination = PhoneControlDiagnostics.SafeUri(baseUri);
                PhoneControlDiagnostics.Info("Snom HTTP request started; destination=" + destination +
                    "; systemProxyConfigured=" + (WebRequest.DefaultWebProxy != null));
                using (var request = new HttpRequestMessage(HttpMethod.Get, new Uri(baseUri, command))) {
                    // Blocks the calling thread until a response arrives or the timeout expires.
                    using (var result = _httpClient.SendAsync(request).GetAwaiter().GetResult()) {
                        Uri redirect = null;
                        // The Location header is resolved against the request URI only so that it
                        // can be logged; it is never followed.
                        if (result.Headers.Location != null)
                            Uri.TryCreate(request.RequestUri, result.Headers.Location.ToString(), out redirect);
                        PhoneControlDiagnostics.Info("Snom HTTP response; status=" + (int)result.StatusCode +
                            "; elapsedMs=" + sw.ElapsedMilliseconds + "; destination=" + destination + "; redirect=" +
                            PhoneControlDiagnostics.SafeUri(redirect));
                        // A 302 counts as success alongside every 2xx status, because redirects
                        // are not followed.
                        if (result.StatusCode == HttpStatusCode.Found ||
                            result.IsSuccessStatusCode) {
                            return true;
                        }
                        PhoneControlDiagnostics.Error(new HttpRequestException("HTTP " + (int)result.StatusCode),
                            "PhoneControl Snom command failed; host=" + baseUri.Host);
                        return false;
                    }
                }
            } catch (Exception ex) {
                // Any exception, including a timeout or an invalid address, is logged together
                // with the elapsed time and the configured timeout, and turned into false.
                PhoneControlDiagnostics.Error(ex,
                    "PhoneControl Snom request failed; destination=" + destination +
                    "; elapsedMs=" + sw.ElapsedMilliseconds + "; timeoutSeconds=" + _httpClient.Timeout.TotalSeconds);
                return false;
            }

		}

		private void Delay (int millisecondsDelay)
		{
			// Blocks the caller for the given time by waiting synchronously on a task that awaits
			// Task.Delay.
			Task.Run (async() =>
                {
                    await Task.Delay(millisecondsDelay);
                }).Wait ();
		}

		#endregion Private methods
	}
}
