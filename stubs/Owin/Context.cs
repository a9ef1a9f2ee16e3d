// Stand-in of Microsoft.Owin's request context (Katana): what a middleware and the web host read of a request and
// write of its response. The host (Hosting.cs) fills it from HttpListener and writes the response back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    /// <summary>
    /// Fills one request from HttpListener for the middleware and collects its answer for the host.
    /// Unlike Katana, the request body is read whole into memory when the context is built, the
    /// response body is a memory buffer, and the interfaces carry only a few of Katana's members.
    /// </summary>
    public interface IHeaderDictionary
    {
        bool ContainsKey(string key);
        string this[string key] { get; set; }
        IList<string> GetValues(string key);
        ICollection<string> Keys { get; }
    }

    public class HeaderDictionary : IHeaderDictionary
    {
        private readonly Dictionary<string, List<string>> _values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        /// <summary>The values joined by commas; setting replaces them.</summary>
        public string this[string key]
        {
            get { return _values.ContainsKey(key) ? string.Join(",", _values[key]) : null; }
            set { _values[key] = new List<string> { value }; }
        }

        public IList<string> GetValues(string key)
        {
            return _values.ContainsKey(key) ? _values[key] : null;
        }

        public void Append(string key, string value)
        {
            if (!_values.ContainsKey(key))
                _values[key] = new List<string>();
            _values[key].Add(value);
        }

        public ICollection<string> Keys
        {
            get { return _values.Keys; }
        }
    }

    public interface IOwinRequest
    {
        Uri Uri { get; }
        string Method { get; }
        IHeaderDictionary Headers { get; }
        IPrincipal User { get; set; }
        string RemoteIpAddress { get; }
        int? RemotePort { get; }
        int? LocalPort { get; }
        Stream Body { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        long? ContentLength { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; }
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
    }

    internal class OwinRequest : IOwinRequest
    {
        public Uri Uri { get; set; }
        public string Method { get; set; }
        public IHeaderDictionary Headers { get; } = new HeaderDictionary();
        public IPrincipal User { get; set; }
        public string RemoteIpAddress { get; set; }
        public int? RemotePort { get; set; }
        public int? LocalPort { get; set; }
        public Stream Body { get; set; }
        public bool IsLocal { get; set; }
    }

    internal class OwinResponse : IOwinResponse
    {
        public int StatusCode { get; set; } = 200;
        public string ReasonPhrase { get; set; }
        public long? ContentLength { get; set; }
        public IHeaderDictionary Headers { get; } = new HeaderDictionary();
        public Stream Body { get; } = new MemoryStream();
    }

    public class OwinContext : IOwinContext
    {
        /// <summary>
        /// Katana's OwinContext is public and built from an OWIN environment dictionary; this one
        /// is built only from an HttpListenerRequest.
        /// </summary>
        internal OwinContext(HttpListenerRequest request)
        {
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            body.Position = 0;
            var owin = new OwinRequest
            {
                Uri = request.Url,
                Method = request.HttpMethod,
                RemoteIpAddress = request.RemoteEndPoint.Address.ToString(),
                RemotePort = request.RemoteEndPoint.Port,
                LocalPort = request.LocalEndPoint.Port,
                IsLocal = IPAddress.IsLoopback(request.RemoteEndPoint.Address),
                Body = body
            };
            foreach (string key in request.Headers.AllKeys)
                foreach (var value in request.Headers.GetValues(key))
                    ((HeaderDictionary)owin.Headers).Append(key, value);
            Request = owin;
            Response = new OwinResponse();
        }

        public IOwinRequest Request { get; private set; }
        public IOwinResponse Response { get; private set; }
    }

    /// <summary>A middleware class: Use&lt;T&gt; builds it with the next middleware and its arguments.</summary>
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; set; }

        public abstract Task Invoke(IOwinContext context);
    }
}
