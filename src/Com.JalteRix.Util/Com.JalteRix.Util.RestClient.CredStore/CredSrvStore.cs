using System;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;

namespace Com.JalteRix.Util.RestClient.CredStore
{
    /// <summary>
    /// Abstraction of C#/.NET core to implement a Password Server, thread-safe.
    /// This implementation has to deal with clients individually, since the high-level credential store functions are akward and lack control!
    /// </summary>
    public abstract partial class CredSrvStore : IPwdServerImpl, ICredSrvStore, IPwdStore
    {
        private WebClient AccessClient;
        private HttpClient AccessClientA;

        #region ICredSrvStore

        /// <summary>
        /// Implicit mode: To be used with password server implementations which can get into a disconnected state after HTTP activity but lack keep-alive methods (like RapidIdentity).
        /// Implicit and standard mode are mutually exclusive.
        /// </summary>
        public bool IsImplicit { get; private set; }

        private CItem _ImplicitToken;
        private bool _IsImplicitConnected()
        {
            return _ImplicitToken != null; // NOTE no lock needed since only synchronous access implemented which is guaranteed by software contract
        }

        /// <summary>
        /// Base URI for REST calls.
        /// </summary>
        public string BaseUri { get; private set; }

        public CItem Connect(CItem connect, out string error, CancellationToken cancelToken = new CancellationToken())
        {
            try
            {
                CItem result = _ConnectImplAsync(connect, true, false, cancelToken).GetAwaiter().GetResult();

                error = "";

                return result;
            }
            catch (Exception e)
            {
                error = ILog.GetInnerExceptionsString(e, "", "", false, false);

                return null;
            }
        }

        /// <summary>
        /// Connects to enterprise system based on connect information and returns access token.
        /// </summary>
        /// <param name="connect"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public Task<CItem> ConnectAsync(CItem connect, out string error, CancellationToken cancelToken = new CancellationToken())
        {
            try
            {
                Task<CItem> result = _ConnectImplAsync(connect, false, false, cancelToken);

                error = "";

                return result;
            }
            catch (Exception e)
            {
                error = ILog.GetInnerExceptionsString(e, "", "", false, false);

                return null;
            }
        }

        /// <summary>
        /// Connects to enterprise system based on connect information and returns access token.
        /// </summary>
        private async Task<CItem> _ConnectImplAsync(CItem connect, bool sync, bool test, CancellationToken cancelToken)
        {
            // In implicit mode nothing is sent here. The connect data itself is returned with a
            // far-future expiry, and the real logon happens on the first item request. IsConnected
            // stays false until then, because in implicit mode it checks only the stored token.
            if (IsImplicit)
            {
                return new CItemImpl(connect) { ValidUntil = new DateTime(2099, 9, 9) };
            }

            CItem token = null;

            if (sync)
            {
                WebClient newClient = _CreateConnectClient();
                token = ConnectPwdServer(newClient, connect);
            }
            else
            {
                // For HttpClient, using a variable will always produce a HttpRequestException for whatever reason. Sigh.
                token = await ConnectPwdServerAsync(_CreateConnectClient(_CreateHttpDefaultHandler()), connect, cancelToken);
            }

            // This is checked after the logon completes, so a cancellation discards the new token
            // before it can replace the current access client.
            cancelToken.ThrowIfCancellationRequested();

            // A test connect only returns the token; the caller may install it later with
            // UseConnected.
            if (!test)
            {
                _SwitchAccess(token, sync);
            }

            return token;
        }

        /// <summary>
        /// Allows to select a connection obtained by TestConnect to be able to use it for following API calls (e. g. simulating that connection).
        /// This is usually a much higher status than simple communication - e. g. a successful research often inherits security implications (enabling access for a certain time) - so your mileage may vary.
        /// </summary>
        /// <param name="access"></param>
        public void UseConnected(CItem access, bool sync = true)
        {
            // In implicit mode the stored token is managed by the item requests alone, so an
            // external token is ignored.
            if (!IsImplicit)
            {
                _SwitchAccess(access, sync);
            }
        }

        /// <summary>
        /// Implicit mode invariant.
        /// </summary>
        private void _SwitchAccess(CItem token, bool sync)
        {
            #region Dev-time code check

            // A store stays in one mode: synchronous calls use the WebClient field and
            // asynchronous ones the HttpClient field. Switching modes would leave both fields set,
            // and Disconnect and Close release only one of them.
            if (_HasClient())
            {
                Log.ASR.DbgAssert(_IsA().Equals(!sync), "Internal Error: Sync mode change detected!");
            }

            #endregion

            if (IsImplicit)
            {
                // The token is kept so later item requests can reuse it. The access client is
                // still replaced below, as in standard mode.
                Interlocked.Exchange(ref _ImplicitToken, token);
            }

            IDisposable discard;

            if (sync)
            {
                WebClient newClient = _CreateAccessClient(token);
                // The field is swapped atomically, so only the caller that removed the previous
                // client disposes it.
                discard = Interlocked.Exchange(ref AccessClient, newClient);
            }
            else
            {
                HttpClient newClient = _CreateAccessClient(_CreateHttpDefaultHandler(), token);
                discard = Interlocked.Exchange(ref AccessClientA, newClient);
            }

            // A replaced client is disposed without DisconnectPwdServer being called, so no logoff
            // is sent for its token.
            if (discard != null)
            {
                // Since a client is IDisposable we can and have to guarantee no open connections remaining.
                Log.Util.WarnFormat("[{0}] Disposing {1} connection without disconnecting!", DisplayName, sync ? "WebClient" : "HttpClient");

                _DisposeClient(discard);
            }
        }

        #region Disconnect

        /// <summary>
        /// Give up connected access (after some actions) but stay connected.
        /// Disconnects from the enterprise server. Enterprise store is no more connected after this (ConnectionState = false).
        /// Client access is disconnected asynchronously since this may be a network operation.
        /// </summary>
        /// <param name="access"></param>
        /// <param name="cancelToken"></param>
        public void Disconnect(CItem access, CancellationToken cancelToken = new CancellationToken())
        {
            if (IsImplicit)
            {
                // Nothing is released when no implicit token is held.
                if (!_IsImplicitConnected())
                {
                    return;
                }

                // In implicit mode the stored token is the one actually used, so it replaces the
                // passed access for the logoff.
                access = Interlocked.Exchange(ref _ImplicitToken, null);
            }
            else
            {
                Log.Util.DbgAssert(IsConnected(), "FATAL: Password Server Store not connected.");
            }

            IDisposable discard;

            // Only one client field is expected to be set, and the mode is taken from whichever
            // one it is.
            if (_IsA())
            {
                discard = Interlocked.Exchange(ref AccessClientA, null);
            }
            else
            {
                discard = Interlocked.Exchange(ref AccessClient, null);
            }

            _DisconnectImpl(discard, access, cancelToken);
        }

        private void _DisconnectImpl(IDisposable client, CItem access, CancellationToken cancelToken)
        {
            if (client == null)
            {
                return;
            }

            try
            {
                Log.Util.WarnFormat("[{0}] Disconnecting {1} connection asynchronously...", DisplayName, client.GetType().Name);

                // NOTE It is intended that we will not wait for completion in subsequent code run.
                // DISCLAIMER: Completion is guaranteed but we may not logoff projectwise by errors and cleanup-related timeouts.
                Task.Run
                (
                    () =>
                    {
                        // The disconnect runs on a pool thread and the caller returns at once. The
                        // wrappers dispose the client, so it must not be reused after this point.
                        if (client is WebClient)
                        {
                            DisconnectPwdServer(client as WebClient, access);
                            return;
                        }

                        if (client is HttpClient)
                        {
                            DisconnectPwdServer(client as HttpClient, access, cancelToken);
                            return;
                        }

                        Log.Util.DbgAssert(false, "Unexpected type: " + client.GetType().Name);
                    },
                    cancelToken
                );
            }
            catch (Exception e)
            {
                // Ignoring everything after disconnection is not a problem. BUT it might be questionable to conceal something like a NullPointerException or TaskCreationException or whatever.
                Log.Util.DbgAssertFormat("[{0}] Error disconnecting {1} asynchronously: {2}", DisplayName, client.GetType().Name, ILog.GetInnerExceptionsString(e, "", "", false, false));
            }
        }

        #endregion

        #region Startup Informations

        /// <summary>
        /// Get startup info.
        /// </summary>
        /// <returns></returns>
        public string GetStartupInfo(CItem connect, CancellationToken cancelToken)
        {
            // This uses its own throwaway clients and never touches the stored access clients, so
            // it works whether or not the store is connected, in either mode.
            WebClient connectClient = _CreateConnectClient();

            CItem connectDone = ConnectPwdServer(connectClient, connect);

            cancelToken.ThrowIfCancellationRequested();

            WebClient accessClient = _CreateAccessClient(connectDone);

            // NOTE Hitting the logout counter by our logoff is no problem at all :)

            string info = GetPwdServerInfo(accessClient, connectDone);

            // The access client is handed to the background disconnect, which disposes it after
            // the info has been read.
            _DisconnectImpl(accessClient, connectDone, cancelToken);

            return info;
        }

        /// <summary>
        /// Get startup info.
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetStartupInfoAsync(CItem connect, CancellationToken cancelToken)
        {
            HttpClient connectClient = _CreateConnectClient(_CreateHttpDefaultHandler());

            CItem connectDone = await ConnectPwdServerAsync(connectClient, connect, cancelToken);

            HttpClient accessClient = _CreateAccessClient(_CreateHttpDefaultHandler(), connectDone);

            string info = await GetPwdServerInfoAsync(accessClient, connectDone, cancelToken);

            // NOTE Hitting the logout counter by our logoff is no problem at all :)

            _DisconnectImpl(accessClient, connectDone, cancelToken);

            return info;
        }

        #endregion

        /// <summary>
        /// Get a password.
        /// Connection state section.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="access"> </param>
        /// <param name="usage"> </param>
        /// <returns></returns>
        public CItem GetItem(string id, CItem access, string usage = "")
        {
            string discard;

            return GetItem(id, out discard, access, usage);
        }


        /// <summary>
        /// Get a password.
        /// Connection state section.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="error"> </param>
        /// <param name="access"> </param>
        /// <param name="usage"> </param>
        /// <returns></returns>
        public CItem GetItem(string id, out string error, CItem access, string usage = "")
        {
            // We cannot Assert(_IsA() == !sync) anymore because we have to connect an implicitMode first.

            if (!IsImplicit)
            {
                Log.Util.DbgAssert(IsConnected() && !_IsA(), "FATAL: Password Server Store not synchronously connected.");
            }

            try
            {
                error = "";

                // The default token cannot be cancelled. The synchronous path waits for
                // completion, and any exception ends up in error with a null result.
                return _GetItemImplAsync(id, access, usage, true, default(CancellationToken)).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                error = ILog.GetInnerExceptionsString(e, "", "", false, false);

                return null;
            }
        }

        /// <summary>
        /// Get a password.
        /// Connection state section.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="error"></param>
        /// <param name="access"> </param>
        /// <param name="usage"> </param>
        /// <returns></returns>
        public Task<CItem> GetItemAsync(string id, out string error, CItem access, string usage = "", CancellationToken cancelToken = new CancellationToken())
        {
            // We cannot Assert(_IsA() == !sync) anymore because we have to connect an implicitMode first.

            if (!IsImplicit)
            {
                Log.Util.DbgAssert(IsConnected() && _IsA(), "FATAL: Password Server Store not asynchronously connected.");
            }

            try
            {
                error = "";

                return _GetItemImplAsync(id, access, usage, false, cancelToken);
            }
            catch (Exception e)
            {
                error = ILog.GetInnerExceptionsString(e, "", "", false, false);

                return null;
            }
        }

        /// <summary>
        /// Get a password.
        /// This overloaded convenience function is a lot different from others: If id is empty and a dialog box popup parameter is given, it supports RESTful idsrv#test scenario.
        /// Non-connection state section.
        /// </summary>
        /// <returns></returns>
        private async Task<CItem> _GetItemImplAsync(string id, CItem access, string usage, bool sync, CancellationToken cancelToken)
        {
            #region Connected client dependant part

            // The client field is read once here, so a client swapped in afterwards is not seen by
            // this call.
            if (sync)
            {
                if (IsImplicit)
                {
                    return _GetItemImplicit(AccessClient, access, id, usage);
                }

                return GetPwdServerData(AccessClient, access, id, usage);
            }

            if (IsImplicit)
            {
                return await _GetItemImplicitAsync(AccessClientA, access, id, usage, cancelToken);
            }

            return await GetPwdServerDataAsync(AccessClientA, access, id, usage, cancelToken);

            #endregion
        }

        /// <summary>
        /// Implicit mode synchronous. Creates client if not present any more, obtains token via implicit access if needed.
        /// </summary>
        private CItem _GetItemImplicit(WebClient client, CItem connect, string id, string usage)
        {
            // Any failure with the cached token leads to one fresh logon and one retry. A failure
            // of the retry propagates to the caller.
            if (_IsImplicitConnected())
            {
                try
                {
                    return GetPwdServerData(client, _ImplicitToken, id, usage);
                }
                catch (Exception e)
                {
                    string msg = ILog.GetInnerExceptionsString(e, "GetPwdServerData exception - will re-connect", "", false, false);

                    Log.Util.WarnFormat(e, msg);
                }
            }

            WebClient connectClient = _CreateConnectClient();

            CItem connectToken = ConnectPwdServer(connectClient, connect);

            // This replaces and disposes the client passed in, which is why the retry below reads
            // the field again instead of using the parameter.
            _SwitchAccess(connectToken, true);

            // We just switched client(s) and accessClient (and access) are invalid any more.

            return GetPwdServerData(AccessClient, _ImplicitToken, id, usage);
        }

        /// <summary>
        /// Implicit mode asynchronous. Creates client if not present any more, obtains token via implicit access if needed.
        /// </summary>
        private async Task<CItem> _GetItemImplicitAsync(HttpClient client, CItem connect, string id, string usage, CancellationToken cancelToken)
        {
            if (_IsImplicitConnected())
            {
                try
                {
                    return await GetPwdServerDataAsync(client, _ImplicitToken, id, usage, cancelToken);
                }
                catch (Exception e)
                {
                    string msg = ILog.GetInnerExceptionsString(e, "GetPwdServerDataAsync exception - will re-connect", "", false, false);

                    Log.Util.WarnFormat(e, msg);
                }
            }

            HttpClient connectClient = _CreateConnectClient(_CreateHttpDefaultHandler());

            CItem connectToken = await ConnectPwdServerAsync(connectClient, connect, cancelToken);

            // This disposes the passed HttpClient, so the retry must read AccessClientA afresh.
            _SwitchAccess(connectToken, false);

            // We just switched client(s) and accessClient (and access) are invalid any more.

            return await GetPwdServerDataAsync(AccessClientA, _ImplicitToken, id, usage, cancelToken);
        }

        #region Password Server Rest API WRAPPER

        /// <summary>
        /// Disconnects from Password Server.
        /// </summary>
        protected override void DisconnectPwdServer(WebClient client, CItem access)
        {
            // These overrides only release the client and send no logoff request.
            if (client != null)
            {
                _DisposeClient(client);
            }
        }

        protected override void DisconnectPwdServer(HttpClient client, CItem access, CancellationToken cancelToken)
        {
            if (client != null)
            {
                _DisposeClient(client);
            }
        }

        #endregion

        #region Web client management

        /// <summary>
        /// Keep in mind, any client in any mode NEEDS default credentials FALSE!
        /// </summary>
        /// <returns></returns>
        private HttpClientHandler _CreateHttpDefaultHandler()
        {
            HttpClientHandler handler = SimpleRestClient.CreateClientHandler();

            // Authentication goes only through the token header, so the handler must not add the
            // process's Windows credentials.
            handler.UseDefaultCredentials = false;

            return handler;
        }

        protected virtual WebClient _CreateConnectClient()
        {
            return SimpleRestClient.CreateWebClient(BaseUri);
        }

        protected virtual HttpClient _CreateConnectClient(HttpClientHandler handler)
        {
            HttpClient client = SimpleRestClient.CreateClient(handler, BaseUri, "application/json");

            // Timeout is in milliseconds and stays -1 unless _InitHttp received a positive value;
            // in that case the HttpClient default applies. WebClient instances do not get this
            // timeout.
            if (Timeout > 0)
            {
                client.Timeout = TimeSpan.FromMilliseconds(Timeout);
            }

            return client;
        }

        protected virtual WebClient _CreateAccessClient(CItem access)
        {
            return SimpleRestClient.CreateWebClient(BaseUri);
        }

        protected virtual HttpClient _CreateAccessClient(HttpClientHandler handler, CItem access)
        {
            HttpClient client = SimpleRestClient.CreateClient(handler, BaseUri, "application/json");

            if (Timeout > 0)
            {
                client.Timeout = TimeSpan.FromMilliseconds(Timeout);
            }

            return client;
        }

        /// <summary>
        /// Cancels pending requests and disposes the client.
        /// </summary>
        /// <param name="client"></param>
        protected void _DisposeClient<T>(T client)
            where T: IDisposable
        {
            if (client != null)
            {
                // In-flight requests on this client are cancelled before it is disposed.
                HttpClient cc = client as HttpClient;

                if (cc != null)
                {
                    cc.CancelPendingRequests();
                }

                client.Dispose();
            }
        }

        #endregion

        #endregion

        #region Utilities

        /// <summary>
        /// For classes implementing this class to initialize HTTP base uri information (invariant code).
        /// </summary>
        protected void _InitHttp(string baseuri, int timeout = 0, bool implicitMode = false)
        {
            BaseUri = baseuri;

            IsImplicit = implicitMode;

            if (IsImplicit)
            {
                Log.Util.InfoFormat("[{0}] Implicit mode.", DisplayName);
            }

            if (timeout > 0)
            {
                // The timeout is given in seconds and stored in milliseconds, so 30 becomes 30000.
                // Zero or a negative value keeps the previous setting.
                Timeout = timeout * 1000;
            }
        }

        private int Timeout = -1;

        // LESSON: Although doku says UseDefaultCredentials is the standard, this is never true. BETTER save username and disco.Credentials more than once.

        public bool IsConnected()
        {
            if (IsImplicit)
            {
                return _IsImplicitConnected();
            }

            return _HasClient();
        }

        private bool _HasClient()
        {
            // This is true if either mode holds an active client, and it serves as the connection
            // state outside implicit mode.
            return AccessClient != null || AccessClientA != null;
        }

        private bool _IsA()
        {
            return AccessClientA != null;
        }

        /// <summary>
        /// Close connection - currently only cleanup after losing connection unexpectedly.
        /// </summary>
        public virtual void Close()
        {
            // The implicit token is dropped unconditionally, so the next implicit request logs on
            // again.
            Interlocked.Exchange(ref _ImplicitToken, null);

            IDisposable discard;

            if (_IsA())
            {
                discard = Interlocked.Exchange(ref AccessClientA, null);
            }
            else
            {
                discard = Interlocked.Exchange(ref AccessClient, null);
            }

            if (discard != null)
            {
                // Since a client is IDisposable we can and have to guarantee no open connections remaining.
                Log.Util.WarnFormat("[{0}] Shutdown: Disposing HttpClient connection without disconnecting!", DisplayName);

                _DisposeClient(discard);
            }
        }

        /// <summary>
        /// Transform HTTP result of exception to generic error message.
        /// Synchronous mode only.
        /// </summary>
        /// <param name="uri"> </param>
        /// <param name="resp"> </param>
        protected static void _ThrowError<T>(string uri, SimpleRestClient.RestResult<T> resp)
        {
            // This always throws, so callers can treat the call as the end of their error branch.
            // The server's error text is used when the response reports an error; a null response
            // or one without an error flag gives "<uri>: No data received".
            throw new Exception(resp != null && resp.IsError ? resp.errormsg : uri + ": No data received");
        }

        #endregion
    }
}
