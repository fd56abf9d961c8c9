// Stand-in for the Snom and Yealink desk phones the code commands over HTTP (devices not here):
// an HttpListener on each loopback address of the seed phones that answer. It accepts Snom's
// /command.htm, Yealink's /servlet and the root page, records each request and shows it on the
// console the way the phone's display would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Stubs
{
    public class DeskPhones
    {
        public class Request
        {
            public string Extension { get; set; }
            public string PathAndQuery { get; set; }
        }

        private static readonly string[] Paths = { "/", "/command.htm", "/servlet" };
        private readonly List<Request> _received = new List<Request>();

        public DeskPhones(IEnumerable<SeedPhone> phones)
        {
            foreach (var phone in phones.Where(p => p.IP != null && p.Answers))
            {
                var listener = new HttpListener();
                listener.Prefixes.Add("http://" + phone.IP + "/");
                listener.Start();
                listener.BeginGetContext(result => Answer(listener, phone.Extension, result), null);
            }
        }

        public List<Request> Received
        {
            get { lock (_received) return _received.ToList(); }
        }

        public void Clear()
        {
            lock (_received) _received.Clear();
        }

        private void Answer(HttpListener listener, string extension, IAsyncResult result)
        {
            var context = listener.EndGetContext(result);
            listener.BeginGetContext(next => Answer(listener, extension, next), null);
            var url = context.Request.Url;
            lock (_received) _received.Add(new Request { Extension = extension, PathAndQuery = url.PathAndQuery });
            Console.WriteLine("[desk phone " + extension + "] " + Uri.UnescapeDataString(url.PathAndQuery));
            context.Response.StatusCode = Paths.Contains(url.AbsolutePath) ? 200 : 404;
            context.Response.Close();
        }
    }
}
