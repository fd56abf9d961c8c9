/*
 * Tags phone-control log lines with an attempt ID held in an AsyncLocal, so the ID follows the
 * current logical call flow across awaits. BeginAttempt sets a fresh ID and returns a scope whose
 * Dispose restores the previous ID, which allows nesting. Info lines are written only inside an
 * attempt, while errors are always written. SafeUri strips user info, query and fragment from URIs
 * before they are logged, and ObserveProxy wraps a proxy so that its bypass and selection
 * decisions are logged.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using Communicator.Commands;
using Helpers;

namespace Helpers
{
    internal static class PhoneControlDiagnostics
    {
        private static readonly AsyncLocal<string> Attempt = new AsyncLocal<string>();

        public static IDisposable BeginAttempt()
        {
            string previous = Attempt.Value;
            Attempt.Value = Guid.NewGuid().ToString("N");
            return new Scope(previous);
        }

        public static void Info(string message)
        {
            // Outside an attempt, info lines are dropped entirely.
            if (Attempt.Value != null) Logger.LogDiagnostic(Prefix + message);
        }

        public static void Error(Exception exception, string message)
        {
            Logger.LogError(exception, Prefix + message);
        }

        private static string Prefix
        {
            get => "PhoneControl attempt=" + (Attempt.Value ?? "none") + "; ";
        }

        public static string SafeUri(Uri uri)
        {
            if (uri == null) return "(none)";
            if (!uri.IsAbsoluteUri) return "(relative redirect)";
            var sanitized = new UriBuilder(uri) { UserName = "", Password = "", Query = "", Fragment = "" };
            return sanitized.Uri.GetLeftPart(UriPartial.Path);
        }

        public static IWebProxy ObserveProxy(IWebProxy proxy)
        {
            return proxy == null ? null : new DiagnosticProxy(proxy);
        }

        private sealed class DiagnosticProxy : IWebProxy
        {
            private readonly IWebProxy inner;
            public DiagnosticProxy(IWebProxy inner) { this.inner = inner; }
            public ICredentials Credentials { get => inner.Credentials; set => inner.Credentials = value; }
            // Credentials are intentionally excluded from every diagnostic value.
            public bool IsBypassed(Uri host) { bool result = inner.IsBypassed(host); Info("proxy bypass=" + result + "; destination=" + SafeUri(host)); return result; }
            public Uri GetProxy(Uri destination) { Uri result = inner.GetProxy(destination); Info("proxy selected=" + SafeUri(result) + "; destination=" + SafeUri(destination)); return result; }
        }

        private sealed class Scope : IDisposable
        {
            private readonly string previous;
            public Scope(string previous) { this.previous = previous; }
            /// <summary>
            /// Restoring the earlier value makes nested scopes unwind correctly when they are
            /// disposed in reverse order.
            /// </summary>
            public void Dispose() { Attempt.Value = previous; }
        }
    }
}
