using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.EMail
{
    /// <summary>
    /// Builds connected, optionally logged-in IMAP clients for listeners and the connection test.
    /// CurrentHost and _LastError are shared instance state, so with concurrent callers they hold
    /// whichever call wrote last.
    /// </summary>
    public class ImapClientFactory
    {
        ServiceEventLogger _EventLogger;

        public ImapClientFactory(ServiceEventLogger eventlogger)
        {
            _EventLogger = eventlogger;
        }

        public string CurrentHost { get; private set; }

        string _LastError = "";

        //
        // Connect, login, check Inbox, shutdown. Only to be used from the Control App in Test()
        //
        public string Test(EmailInConnect eic, CredBucket cred)
        {
            // Cleared so that an error from an earlier call is not returned.
            _LastError = "";

            // A default token is never cancelled, so the test runs until it finishes or the client
            // times out.
            CancellationToken token = new CancellationToken();
            ImapFolder fld = null;
            ImapClient client = null;

            try
            {
                client = CreateClient(eic, cred, token);
                // Null means connect or login failed and _Log has filled _LastError. Other
                // exceptions leave Test uncaught, after the finally shuts the client down.
                if (client == null)
                    return _LastError;

                // Without a folder, connecting and logging in is the whole test.
                if (string.IsNullOrEmpty(eic.InFolder))
                    return "";

                var inbox = client.Inbox as ImapFolder;
                try
                {
                    fld = inbox.GetSubfolder(eic.InFolder, token) as ImapFolder;

                    // Opening read-write checks that the account may change the folder, not just
                    // that the folder exists.
                    fld.Open(FolderAccess.ReadWrite, token);
                }
                catch (FolderNotFoundException fnfex)
                {
                    // Lists all direct subfolders of the Inbox, subscribed or not, so the error
                    // names the folders that do exist.
                    var folds = inbox.GetSubfolders(false, token);
                    var foldarr = folds.Select(f => f.Name).ToArray();

                    return fnfex.GetInnerExceptionsString(string.Format("[IMAP4] Error getting Inbox subfolder '{0}'", fnfex.FolderName), "", false, false)
                        + string.Format(" Available Inbox subfolders: {0} - {1}", folds.Count(), string.Join(", ", foldarr));
                }

            }
            finally
            {
                // Close(true) also expunges messages marked deleted.
                if (fld != null && fld.IsOpen)
                    fld.Close(true, token);

                // This runs on every path, including the early returns above.
                if (client != null)
                    ShutdownClient(client, token);
            }

            return "";
        }
        //
        // Executed from EmailListener.Deactivate() only
        //
        public void ShutdownClient(ImapClient instance, CancellationToken cancelToken)
        {
            if (instance != null)
            {
                // Passing true sends LOGOUT before the socket closes.
                instance.Disconnect(true, cancelToken);
                Log.ASR.Warn("[IMAP4] Listener disconnected.");
            }
        }
        //
        // Connect, login, return client.
        // NOTE This method may be called from MULTIPLE THREADS concurrently
        // when there is more than one listener configured. 
        //
        public ImapClient CreateClient(EmailInConnect eic, CredBucket cred, CancellationToken cancelToken)
        {
            string host = eic.Host;
            int port = eic.Port;

            string hostport = string.Format("{0}:{1}", host, port);
            CurrentHost = hostport;

            int timeout = eic.Timeout;

            bool useSSL = eic.UseSSL;
            // An empty CredUser means no authentication is attempted.
            bool noLogin = string.IsNullOrEmpty(eic.CredUser);
            //
            // The thread that listens to this connection contains 
            // a process-unique cred bucket for this connection.
            // We can't store it in a central place, though, because
            // only this thread has access to it.
            // Here we re-prepare (possible overwrite) the cred bucket
            // which holds the user name and password so the login
            // will have everything in place for the authentication
            // process.
            //
            if (!noLogin)
                cred.PrepareCredential("");
            //
            // Connect and, if required, login
            //
            Log.ASR.WarnFormat("[IMAP4] Creating IMAP4 client for '{0}'...", hostport);

            var instance = new ImapClient();
            //
            // Configure client:
            // 1. Infinite timeout is hazardous
            // 2. Accept only valid server certificates
            // 3. Prevent OAuth2 from writing a browser window
            //
            if (timeout > 0)
                instance.Timeout = timeout * 1000;

            // Any certificate policy error, such as a name mismatch or an unknown root, rejects
            // the connection.
            var validate = new RemoteCertificateValidationCallback((s, c, h, e) => { return e == SslPolicyErrors.None; });
            instance.ServerCertificateValidationCallback = validate;

            instance.AuthenticationMechanisms.Remove("XOAUTH2");
            //
            // These methods may fail
            //
            if (!_Connect(instance, host, port, useSSL, cancelToken))
            {
                // No LOGOUT is sent after a failed connect, since there is no session to end.
                instance.Disconnect(false, default(CancellationToken));
                return null;
            }

            if (!noLogin)
            {
                if (!_Login(instance, cred, eic.CredUser, hostport, cancelToken))
                {
                    instance.Disconnect(true, cancelToken);
                    return null;
                }
            }
            else
            {
                Log.ASR.Warn("[IMAP4] No login, anonymous mode.");
            }

            return instance;
        }

        private void _Log(Exception ex, string error, string from)
        {
            // The stored text carries the inner exceptions and the failing host. The log gets only
            // the short error.
            _LastError = string.Format("{0} ({1})",
                                       ex.GetInnerExceptionsString(error, "", false, false),
                                       from);

            Log.ASR.ErrorFormat(ex, error);

            if (_EventLogger != null)
                _EventLogger.EIMAPError(error, from, ex);
        }

        private bool _Login(ImapClient client, CredBucket cred, string user, string hostport, CancellationToken cancelToken)
        {
            // A user mismatch throws instead of returning false, so it leaves CreateClient without
            // setting _LastError. Case is ignored in the comparison.
            if (!cred.UserName.Equals(user, System.StringComparison.OrdinalIgnoreCase))
                throw new Exception(string.Format("[IMAP4] Login: Can't access credential, may be about to change ({0} vs. {1}).",
                                                  user, cred.UserName));

            // Only SASL, authentication and protocol errors become false. Socket and I/O errors
            // propagate.
            try
            {
                Log.ASR.InfoFormat("[IMAP4] Login to '{0}' as user '{1}'...", hostport, cred.UserName);
                //
                // Don't pass a cookie to Authenticate, it doesn't do anything.
                //
                client.Authenticate(cred, cancelToken);
                // Logged after login, because servers may list more capabilities then than before
                // it.
                Log.ASR.InfoFormat("[IMAP4] Capabilities: {0}", client.Capabilities);
            }
            catch (SaslException saslex)
            {
                _Log(saslex,
                     string.Format("[IMAP4] SASL error {0} on mechanism '{1}'", saslex.ErrorCode, saslex.Mechanism),
                     hostport);

                return false;
            }
            catch (AuthenticationException authex)
            {
                _Log(authex, "[IMAP4] Invalid user name or password", hostport);

                return false;
            }
            catch (ProtocolException proex)
            {
                _Log(proex, "[IMAP4] Protocol error while trying to authenticate", hostport);
                
                return false;
            }

            return true;
        }

        private bool _Connect(ImapClient client, string host, int port, bool useSSL, CancellationToken cancelToken)
        {
            string hostport = string.Format("{0}:{1}", host, port);

            // Auto is used when useSSL is off, as in the table below.
            SecureSocketOptions sslopts = SecureSocketOptions.Auto;
            // MODES
            //
            // use secure - on autoassert - ssl opts
            // ---------     ----------      --------
            // false         false           auto  
            // true          false           starttls
            // false/true    true            ssl    
            //
            if (useSSL)
            {
                if (client.Capabilities.HasFlag(ImapCapabilities.StartTLS))
                {
                    //
                    // Apply StartTLS, connect unsecured and upgrade
                    //
                    sslopts = SecureSocketOptions.StartTls;
                    Log.ASR.Warn("[IMAP4] Using StartTLS.");
                }
                else
                {
                    //
                    // Use SSL for all traffic
                    //
                    sslopts = SecureSocketOptions.SslOnConnect;
                }
            }

            try
            {
                try
                {
                    client.Connect(host, port, sslopts, cancelToken);
                }
                catch (SslHandshakeException) when (sslopts == SecureSocketOptions.SslOnConnect)
                {
                    //
                    // Server may offer StartTLS on a plain port, connect unsecured and upgrade
                    //
                    Log.ASR.Warn("[IMAP4] Using StartTLS.");
                    // This is a second attempt on the same port with StartTLS, after the implicit
                    // TLS handshake failed. A failure here is not retried.
                    client.Connect(host, port, SecureSocketOptions.StartTls, cancelToken);
                }
                Log.ASR.InfoFormat("[IMAP4] Capabilities: {0}", client.Capabilities);

                return true;
            }
            catch (ProtocolException proex)
            {
                // Only protocol errors turn into false here. Other connect errors propagate to the
                // caller.
                _Log(proex, "[IMAP4] Protocol error trying to connect", hostport);
            }

            return false;
        }
    }
}
