// Stand-in of Microsoft.Owin.Hosting (Katana's HttpListener host): WebApp.Start builds the Startup's middleware chain
// and serves it on System.Net.HttpListener. This machine's HttpListener has no Negotiate/NTLM: where the Startup's
// scheme selector asks for Windows authentication, the host takes Basic credentials, signs the user in through the
// LogonUserW stand-in (the users file of stubs/advapi32) and hands on a WindowsPrincipal with the account's SIDs.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// WebApp.Start puts the listener in the builder's Properties and runs the Startup's
    /// Configuration, and only then reads the listener's scheme selector. ListenerHost takes that
    /// selector over while the listener itself stays anonymous, and serves each accepted request on
    /// its own task. Unlike Katana's host, the answer is buffered whole and sent at the end.
    /// </summary>
    public class StartOptions
    {
        public StartOptions(string url)
        {
            Urls = new List<string> { url };
        }

        public IList<string> Urls { get; private set; }
        public int? Port { get; set; }
    }

    public static class WebApp
    {
        public static IDisposable Start<TStartup>(StartOptions options)
        {
            var listener = new HttpListener();
            foreach (var url in options.Urls)
                listener.Prefixes.Add(_Prefix(url, options.Port));
            var app = new AppBuilder();
            app.Properties[typeof(HttpListener).FullName] = listener;
            var startup = Activator.CreateInstance<TStartup>();
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { app });
            return new ListenerHost(listener, app.Build());
        }

        // "scheme://host[:port][/path]" as an HttpListener prefix, the port of the options first
        private static string _Prefix(string url, int? port)
        {
            int start = url.IndexOf("://", StringComparison.Ordinal) + 3;
            int slash = url.IndexOf('/', start);
            string authority = slash < 0 ? url.Substring(start) : url.Substring(start, slash - start);
            string path = slash < 0 ? "/" : url.Substring(slash);
            string host = authority.Contains(':') ? authority.Substring(0, authority.LastIndexOf(':')) : authority;
            if (port == null && authority.Contains(':'))
                port = int.Parse(authority.Substring(authority.LastIndexOf(':') + 1));
            string scheme = url.Substring(0, start - 3);
            return string.Format("{0}://{1}:{2}{3}", scheme, host, port ?? (scheme == "https" ? 443 : 80), path.EndsWith("/") ? path : path + "/");
        }
    }

    internal class ListenerHost : IDisposable
    {
        private const AuthenticationSchemes WindowsSchemes = AuthenticationSchemes.IntegratedWindowsAuthentication | AuthenticationSchemes.Negotiate | AuthenticationSchemes.Ntlm;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUserW(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        private readonly HttpListener _listener;
        private readonly Func<IOwinContext, Task> _app;
        private readonly AuthenticationSchemeSelector _selector;
        private readonly Task _loop;

        public ListenerHost(HttpListener listener, Func<IOwinContext, Task> app)
        {
            _listener = listener;
            _app = app;
            _selector = listener.AuthenticationSchemeSelectorDelegate;
            listener.AuthenticationSchemeSelectorDelegate = null;
            listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
            listener.Start();
            _loop = Task.Run(_Accept);
        }

        private async Task _Accept()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    if (_listener.IsListening)
                        continue;
                    break;
                }
                _ = Task.Run(() => _Serve(context));
            }
        }

        private async Task _Serve(HttpListenerContext listenerContext)
        {
            var response = listenerContext.Response;
            try
            {
                var scheme = _selector != null ? _selector(listenerContext.Request) : AuthenticationSchemes.Anonymous;
                var context = new OwinContext(listenerContext.Request);
                // Only the Windows schemes are acted on. If the selector returns Basic or Digest,
                // the request reaches the middleware with no credentials checked, where
                // HttpListener itself would challenge.
                if ((scheme & WindowsSchemes) != 0)
                {
                    var user = _SignIn(listenerContext.Request.Headers["Authorization"]);
                    if (user == null)
                    {
                        response.StatusCode = 401;
                        response.AddHeader("WWW-Authenticate", "Basic realm=\"Windows\"");
                        response.Close();
                        return;
                    }
                    context.Request.User = user;
                }
                await _app(context);
                response.StatusCode = context.Response.StatusCode;
                if (context.Response.ReasonPhrase != null)
                    response.StatusDescription = context.Response.ReasonPhrase.Replace('\r', ' ').Replace('\n', ' ');
                foreach (var key in context.Response.Headers.Keys)
                {
                    // A Content-Length or Transfer-Encoding set by the middleware is dropped; the
                    // length always comes from the buffered body.
                    if (key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                        continue;
                    foreach (var value in context.Response.Headers.GetValues(key))
                        response.AppendHeader(key, value);
                }
                var body = (System.IO.MemoryStream)context.Response.Body;
                response.ContentLength64 = body.Length;
                body.Position = 0;
                await body.CopyToAsync(response.OutputStream);
                response.Close();
            }
            catch (Exception)
            {
                try
                {
                    response.StatusCode = 500;
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        // Windows sign-in with the Basic credentials of the request; null when they are missing or wrong
        private static IPrincipal _SignIn(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            int colon = pair.IndexOf(':');
            if (colon < 0)
                return null;
            string account = pair.Substring(0, colon), domain = "";
            if (account.Contains('\\'))
            {
                domain = account.Substring(0, account.IndexOf('\\'));
                account = account.Substring(account.IndexOf('\\') + 1);
            }
            IntPtr token;
            if (!LogonUserW(account, domain, pair.Substring(colon + 1), 8, 0, out token))
                return null;
            return new WindowsPrincipal(new WindowsIdentity(pair.Substring(0, colon)));
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
            _loop.Wait(5000);
        }
    }
}
