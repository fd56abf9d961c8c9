/*
 * Sends HTTP requests through one shared HttpClient and turns every outcome into a result object
 * instead of throwing. Both RequestCoreAsync overloads go through SendAsync, and only the generic
 * one parses the body as JSON into Result. The client's own timeout is switched off, so the only
 * time limit is the per-call cancellation token built from promotesCanceledToTimeout. When that is
 * not given, a request can wait indefinitely.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Helpers
{
    /// <summary>
    /// The outcome of one HTTP request: the status and body, or how it failed.
    /// </summary>
    public interface IHttpRequestResult
    {
        HttpStatusCode? StatusCode { get; }
        string Content { get; }
        bool IsSuccess { get; }
        /// <summary>
        /// True when no answer came within the time allowed.
        /// </summary>
        bool IsTimeout { get; }
        Exception Exception { get; }
    }

    /// <summary>
    /// Result holds the JSON content read as TResult.
    /// </summary>
    public interface IHttpRequestResult<TResult> : IHttpRequestResult
    {
        TResult Result { get; }
    }

    public class HttpCommunicator
    {
        private class HttpRequestResult<TResult> : IHttpRequestResult<TResult>
        {
            public HttpStatusCode? StatusCode { get; set; }
            public string Content { get; set; }
            /// <summary>
            /// A status below 300 is needed, so 204 succeeds while 302 and 404 do not. A JSON parse
            /// error after a 200 sets Exception, so IsSuccess is false even though StatusCode and
            /// Content are filled.
            /// </summary>
            public bool IsSuccess => Exception == null && !IsTimeout && StatusCode.HasValue && (int)StatusCode.Value < 300;
            public bool IsTimeout { get; set; }
            public Exception Exception { get; set; }
            public TResult Result { get; set; }
        }

        /// <summary>
        /// The infinite timeout stops HttpClient's default 100-second limit from cancelling first,
        /// so only the token in SendAsync can end a request early.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public async Task<IHttpRequestResult> RequestCoreAsync(HttpMethod method, string url, Dictionary<string, string> headers = null, string content = null, TimeSpan? promotesCanceledToTimeout = null)
        {
            return await SendAsync<object>(method, url, headers, content, promotesCanceledToTimeout, false);
        }

        public async Task<IHttpRequestResult<TResult>> RequestCoreAsync<TResult>(HttpMethod method, string url, Dictionary<string, string> headers = null, string content = null, TimeSpan? promotesCanceledToTimeout = null)
        {
            return await SendAsync<TResult>(method, url, headers, content, promotesCanceledToTimeout, true);
        }

        /// <summary>
        /// A request still running after promotesCanceledToTimeout is cancelled and reported as a
        /// timeout; every other failure is reported with its exception.
        /// </summary>
        private async Task<IHttpRequestResult<TResult>> SendAsync<TResult>(HttpMethod method, string url, Dictionary<string, string> headers, string content, TimeSpan? promotesCanceledToTimeout, bool readResult)
        {
            var result = new HttpRequestResult<TResult>();
            // With no timeout given, the source uses InfiniteTimeSpan and never cancels by itself.
            using (var cancellation = new CancellationTokenSource(promotesCanceledToTimeout ?? Timeout.InfiniteTimeSpan))
            {
                try
                {
                    var request = new HttpRequestMessage(method, url);
                    if (content != null)
                    {
                        request.Content = new StringContent(content, Encoding.UTF8);
                    }
                    // Null headers are treated as an empty set.
                    foreach (var header in headers ?? new Dictionary<string, string>())
                    {
                        // A header the request headers refuse, such as Content-Type, is moved to
                        // the content headers and replaces the value StringContent set there.
                        // Without a body, such a header is dropped.
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    // Status and body are stored before JSON parsing, so they are kept even when
                    // parsing throws.
                    using (var response = await Client.SendAsync(request, cancellation.Token))
                    {
                        result.StatusCode = response.StatusCode;
                        result.Content = await response.Content.ReadAsStringAsync();
                    }
                    if (readResult)
                    {
                        result.Result = JsonConvert.DeserializeObject<TResult>(result.Content);
                    }
                }
                catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
                {
                    // The filter counts only cancellation by this call's own token as a timeout.
                    // Any other cancellation falls to the general catch below.
                    result.IsTimeout = true;
                }
                catch (Exception ex)
                {
                    // Network and JSON errors alike are stored and logged, not rethrown, so
                    // callers must check IsSuccess.
                    result.Exception = ex;
                    Logger.LogError(ex, "RequestCoreAsync " + method + " " + url);
                }
            }
            return result;
        }
    }
}
