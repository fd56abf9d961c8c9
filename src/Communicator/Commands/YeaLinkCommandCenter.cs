/*
 * Controls a desk phone over HTTP by sending GET requests to a servlet path on the phone's
 * address. The constructor creates one HttpClient with basic-auth credentials, a proxy passed
 * through the diagnostics helper and a two-second timeout. Every request shares that client, and
 * Dispose releases it, so the instance must not be used after disposal. Each command builds a
 * "/servlet?command=parameter" query. SendRequest turns the address into a base URI, runs the
 * request synchronously and logs timing and status. It maps a success status to true and any
 * failure, including timeouts and error status codes, to false.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Helpers;

namespace Communicator.Commands
{
    public class YeaLinkCommandCenter : IPhoneCommandCenter, IDisposable
    {
        /// <summary>
        /// This client is owned by the instance and is released only through Dispose(bool).
        /// </summary>
        private readonly HttpClient client;

        public YeaLinkCommandCenter()
        {
            // The preset Authorization header below sends basic credentials on every request, so
            // no 401 challenge is needed. The handler credentials cover a server that challenges
            // anyway.
            client = new HttpClient(new HttpClientHandler
            {
                Credentials = new NetworkCredential("PHONE_USER", "PHONE_PASSWORD"),
                Proxy = PhoneControlDiagnostics.ObserveProxy(WebRequest.DefaultWebProxy)
            })
            {
                // A phone that does not answer within two seconds makes GetAsync throw, and
                // SendRequest turns that into false.
                Timeout = TimeSpan.FromSeconds(2)
            };

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                "Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("PHONE_USER:PHONE_PASSWORD")));
        }

        public bool MakeCall(string ipAddress, string number)
        {
            return sendCommand(ipAddress, "number", number);
        }

        public bool HangUpCall(string ipAddress)
        {
            return sendCommand(ipAddress, "key", "CANCEL");
        }

        public bool AnswerCall(string ipAddress, bool headset)
        {
            PhoneControlDiagnostics.Info("Yealink answer command=OK; headset=" + headset);
            if (headset)
            {
                return sendCommand(ipAddress, "key", "OK");
            }
            else
            {
                return sendCommand(ipAddress, "key", "OK");
            }
        }

        public bool HoldCall(string ipAddress)
        {
            return sendCommand(ipAddress, "key", "F_HOLD");
        }

        public bool RejectCall(string ipAddress)
        {
            // Rejecting sends the same CANCEL key press as hanging up.
            return HangUpCall(ipAddress);
        }

        public bool AttendedTransfer(string ipAdress)
        {
            return false;
        }

        private bool sendCommand(string ipAddress, string command, string parameter)
        {
            // Only the parameter is escaped; the command name is used as given. For example,
            // command "number" with "+1 555" gives "/servlet?number=%2B1%20555", and "key" with
            // "F_HOLD" gives "/servlet?key=F_HOLD".
            string path = "/servlet?" + command + "=" + Uri.EscapeDataString(parameter);
            return SendRequest(ipAddress, path);
        }

        public bool CheckConnection(string ipAddress)
        {
            // Reachability is a GET of the root path. Any 2xx status counts as connected, and any
            // error or timeout counts as not connected.
            return SendRequest(ipAddress, "/");
        }

        private bool SendRequest(string ipAddress, string path)
        {
            Stopwatch timer = Stopwatch.StartNew();
            // This placeholder is what the error log shows when the failure happens before the
            // address has been parsed.
            string destination = "(unresolved)";
            try
            {
                // The exception is thrown inside the try block, so a blank address is logged and
                // returns false rather than propagating to the caller.
                if (string.IsNullOrWhiteSpace(ipAddress))
                    throw new ArgumentException("Phone address is missing.");

                string normalizedAddress = ipAddress.Trim();
                Uri baseUri = new Uri(normalizedAddress.Contains("://") ? normalizedAddress : "http://" + normalizedAddress);
                destination = PhoneControlDiagnostics.SafeUri(baseUri);
                PhoneControlDiagnostics.Info("YeaLink HTTP request started; destination=" + destination + "; systemProxyConfigured=" + (WebRequest.DefaultWebProxy != null));
                // This call blocks the calling thread until the response arrives or the timeout
                // expires. The response is disposed when the using block ends.
                using (HttpResponseMessage response = client.GetAsync(new Uri(baseUri, path)).GetAwaiter().GetResult())
                {
                    PhoneControlDiagnostics.Info("Yealink HTTP response; status=" + (int)response.StatusCode + "; elapsedMs=" + timer.ElapsedMilliseconds + "; destination=" + destination + "; finalUri=" + PhoneControlDiagnostics.SafeUri(response.RequestMessage?.RequestUri));
                    // The status is logged before this check. A non-2xx status throws here and is
                    // caught below, so only a 2xx response returns true.
                    response.EnsureSuccessStatusCode();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Every failure path ends here, including a blank address, a malformed URI, a
                // timeout cancellation and an HTTP error status.
                PhoneControlDiagnostics.Error(ex, "PhoneControl Yealink request failed; destination=" + destination + "; elapsedMs=" + timer.ElapsedMilliseconds + "; timeoutSeconds=" + client.Timeout.TotalSeconds);
                return false;
            }
        }


        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the managed client is released; calling with false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }
        }
        #endregion

        public bool IsPhoneExists(string ipAddress)
        {
            return false;
        }

        #region Transfer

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
