/*
 * Builds MailKit SMTP clients that are connected and, when a credential applies, logged in, and
 * runs a user-triggered test that connects and can send one test message. CreateClient chains two
 * steps. The connect step picks the socket security mode. The login step first checks that the
 * credential's user name matches the configured one. Each failure is logged through _Log, which
 * also stores the text in _LastError, and turns into a null client. Test reads _LastError after
 * these steps and throws it. The ISmtpKitFactory members let SmtpKitHandler create and close
 * clients for the Connector and Credential set on the instance.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Net.Security;
using MailKit;
using MailKit.Net.Smtp;
using MimeKit;
using MailKit.Security;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using CancellationToken = System.Threading.CancellationToken;

namespace Com.JalteRix.VSR.BE.EMail
{
//-----------------------------------------------------------------------------------
  public class SmtpClientFactory : ISmtpKitFactory
    {
      /// <summary>
      /// Optional; when null, failures go only to the log and _LastError.
      /// </summary>
      private ServiceEventLogger _EventLogger;
      //
      private string _LastError = "";
      //---------------------------------------------------------------------------
      public SmtpClientFactory(ServiceEventLogger eventlogger)
      { 
        _EventLogger = eventlogger;
      }
      //---------------------------------------------------------------------------
      private string _HostPort(EmailOutConnect eoc) { return $"{eoc.Host}:{eoc.Port}"; }
      /// <summary>
      /// A connector counts as anonymous when flagged so or when no credential user is configured;
      /// callers also treat a null credential as anonymous.
      /// </summary>
      private bool _Anonymous(EmailOutConnect eoc) { return eoc.Anonymous || String.IsNullOrEmpty(eoc.CredUser); }
      /// <summary>
      /// Example: host 'mail', port 587, anonymous, no recipient gives "SMTP test 'mail:587'
      /// (anonymous) (MailKit)"; a recipient inserts the sender and recipient before the suffix.
      /// </summary>
      private string _TestDescription(EmailOutConnect eoc, CredBucket cred, string from, string to)
      {
        string HostPort = _HostPort(eoc);
        string user = _Anonymous(eoc) || (cred == null) ? "anonymous" : eoc.CredUser;
        string txt = $"SMTP test '{HostPort}' ({user})";
        if (!String.IsNullOrEmpty(to))
          { txt += $": email '{from}'->'{to}'"; }
        return txt + " (MailKit)";
      }
      //---------------------------------------------------------------------------
      public string Test(EmailOutConnect eoc, CredBucket cred)
      {
        // Connect-and-login check only: the empty recipient skips the send step, and failures
        // surface as the exception thrown by the four-argument overload; this overload returns an
        // empty string rather than the description.
        this.Test(eoc, cred, "", null);
        return "";
      }
      //---------------------------------------------------------------------------
      public string Test(EmailOutConnect eoc, CredBucket cred, string to, Stream stream)
      {
        // Cleared first because CreateClient and _Send report failures by writing here through
        // _Log; a value left from an earlier call would otherwise make this test throw.
        _LastError = "";
        string from = _GetSender(eoc);
        string txt = _TestDescription(eoc, cred, from, to);
        // A non-null stream receives the SMTP protocol transcript of this test.
        SmtpClient client = this.CreateClient(eoc, cred, txt, CancellationToken.None, stream);
        // A null client covers both a failed connect and a failed login; the prefix is put in
        // front of the message that _Log already stored.
        if (client == null)
            { _LastError = "Failed to connect - " + _LastError; }
        else
        {//we are connected, send test email...
          // An empty recipient means only the connection and login are tested.
          if (!String.IsNullOrEmpty(to))
          {
            Log.ASR.Warn($"[SMTP] {txt}...");
            MimeMessage msg = _CreateTestEmail(from, to, eoc.CCSender);
            // Yields an empty string on success, so _LastError stays empty and no exception
            // follows.
            _LastError = _Send(client, msg, txt);//we are in async mode, but user has clicked test!
          }
        }
        if (!String.IsNullOrEmpty(_LastError))
        {
          Log.ASR.Error($"[SMTP] {_LastError}");
          // Callers get the failure as a plain Exception whose message is the logged text.
          throw new Exception(_LastError);
        }
        //...have to disconnect manually, Dispose() is blocking, disconnect is not...
        Log.ASR.Info("[SMTP] ...done.");
        // Sends QUIT and disconnects; the client is disconnected here rather than disposed.
        this.ShutdownSmtpClient(client, true, CancellationToken.None);
        return txt;//return description...
      }
      //===========================================================================
      private MimeMessage _CreateTestEmail(string from, string to, bool ccsender)
        {
          MimeMessage msg = new MimeMessage();
          // The sender address comes from _GetSender, with a fixed display name encoded in UTF-8.
          MailboxAddress addrFrom = new MailboxAddress(Encoding.UTF8, "ScriptRunner", from);
          msg.From.Add(addrFrom);
          // With CCSender set, the sender gets a blind copy, not a visible CC.
          if (ccsender) { msg.Bcc.Add(addrFrom); }
          //---
          MailboxAddress addrTo = MailboxAddress.Parse(to);
          msg.To.Add(addrTo);
          msg.Subject = "ScriptRunner Test Notification Email";
          //---
          BodyBuilder bld = new BodyBuilder();
          bld.TextBody = "ScriptRunner Test Notification Email";
          msg.Body = bld.ToMessageBody();
          //---
          return msg;
        }
      //---------------------------------------------------------------------------
      private string _Send(SmtpClient client, MimeMessage msg, string operationMsg)
      {
        // Returns an empty string on success and the logged error text otherwise, so callers check
        // the result for emptiness instead of catching.
        try 
          { client.Send(msg); 
            return "";
          }
        catch (SmtpCommandException ex)
        {
          // Command errors name the rejected mailbox where MailKit reports one; for example, a
          // refused recipient becomes 'Recipient not accepted: ...' followed by status code,
          // HResult and source.
          string error = _GetErrorString(ex);
          error = $"SMTP error: {error} (StatusCode={ex.StatusCode}, HResult={ex.HResult}, Source={ex.Source})";
          return _Log(ex, error, "", operationMsg);
        }
        catch (SmtpProtocolException ex)
        {
          string error = $"SMTP Protocol error while sending message (HResult={ex.HResult})";
          return _Log(ex, error, "", operationMsg);
        }
        catch (Exception ex)
        {
          string error = $"{ex.GetType().Name} (HResult={ex.HResult})";
          return _Log(ex, error, "", operationMsg);
        }
      }
      //---------------------------------------------------------------------------
      internal string _GetSender(EmailOutConnect eoc)
      {
        // Fallback used when the connector is null or yields no usable address.
        string from = "ScriptRunner@sender.example";
        if (eoc != null)
          {
            string sender = eoc.Sender;
            // UseCredAsSender replaces the configured sender with the credential user name, if one
            // is set.
            if (eoc.UseCredAsSender && !String.IsNullOrEmpty(eoc.CredUser))
              { sender = eoc.CredUser; }
            //
            if (!String.IsNullOrWhiteSpace(sender) && sender.Contains(@"@"))
              { from = sender; }
          }
        // Example: a sender without '@', such as a bare name, is rejected and the fallback is
        // returned; the only check is for the presence of '@'.
        return from;
      }
      //---------------------------------------------------------------------------
      // ISmtpKitFactory: clients for the connector and credential that the notifier configures
      public EmailOutConnect Connector { get; set; }
      public CredBucket Credential { get; set; }
      /// <summary>
      /// Connector and Credential must be set before this runs; it calls CreateClient with the
      /// label 'Notification' and no protocol log.
      /// </summary>
      public SmtpClient CreateSmtpClient() { return this.CreateClient(Connector, Credential, "Notification", CancellationToken.None); }
      /// <summary>
      /// Always disconnects with QUIT and no cancellation.
      /// </summary>
      public void ShutdownSmtpClient(SmtpClient instance) { this.ShutdownSmtpClient(instance, true, CancellationToken.None); }
      //---------------------------------------------------------------------------
      public void ShutdownSmtpClient(SmtpClient instance, bool quit, CancellationToken cancelToken)
      {
        // A null client, as returned by a failed CreateClient, is ignored.
        if (instance != null)
          {
            // The client is disconnected but not disposed.
            instance.Disconnect(quit, cancelToken);
            Log.ASR.Warn("[SMTP] disconnected.");
          }
      }
      //---------------------------------------------------------------------------
      public SmtpClient CreateClient(EmailOutConnect eoc, CredBucket cred, string operationMsg, CancellationToken cancelToken, Stream stream = null)
      {
        //Ref: MailKit/MailKit/Net/Smtp/SmtpClient.cs...
        bool anonymous = _Anonymous(eoc) || (cred == null);
        // PrepareCredential runs only when a login will be attempted.
        if (!anonymous)
          { cred.PrepareCredential(""); }
        //--------------------
        Log.ASR.WarnFormat("[SMTP] Creating MailKit SMTP client... [{0}]", operationMsg);
        // With a stream, MailKit's ProtocolLogger writes the SMTP conversation to it; leaveOpen is
        // false, so the stream is closed when the logger is disposed.
        SmtpClient client = (stream == null) ? new SmtpClient() : new SmtpClient(new ProtocolLogger(stream, false));
        int to = eoc.Timeout;
        // Example: a connector timeout of 30 becomes 30000 ms; zero or negative keeps MailKit's
        // default.
        if (to > 0) { client.Timeout = to*1000; }//UI in seconds, MailKit in ms...
        // Accepts the server certificate only when TLS validation reported no policy errors.
        client.ServerCertificateValidationCallback = (s, c, h, e) => e == SslPolicyErrors.None;
        // Authenticate then picks among the remaining mechanisms the server advertises.
        client.AuthenticationMechanisms.Remove("XOAUTH2");//LOG: Unsupported AuthenticationMechanism 'XOAUTH2' because SASL mechanism is null.
        //---
        if (!_Connect(client, eoc.Host, eoc.Port, eoc.UseTLS, operationMsg, cancelToken))
          {
            // Connect failed and _Connect has already logged and stored the error; there is no
            // session to quit, so the client is dropped without QUIT.
            client.Disconnect(false);
            return null;
          }
        //
        if (!anonymous && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
          {
            // Login is attempted only for a non-anonymous setup whose server advertises AUTH.
            // Otherwise the client is returned unauthenticated and the else branch logs anonymous
            // mode, even when a credential was configured.
            if (!_Login(client, cred, eoc.CredUser, operationMsg, cancelToken))
              {
                // Login failed on an open session, so QUIT is sent before disconnecting and null
                // is returned.
                client.Disconnect(true, cancelToken);
                return null;
              }
          }
        else
          { Log.ASR.WarnFormat("[SMTP] No login, anonymous mode. [{0}]", operationMsg); }
        // The caller owns the connected client and releases it through ShutdownSmtpClient.
        return client;
      }
      //---------------------------------------------------------------------------
      private string _Log(Exception ex, string error, string to, string operationMsg)
      {
        // Event logger first, then a log line; the returned text, such as 'Invalid user name or
        // password ... [Notification]', is also kept in _LastError for Test.
        if (_EventLogger != null)
          { _EventLogger.ESendNotification(error, to, operationMsg, ex); }
        // With an exception, the inner-exception chain is worked into the message text.
        string txt = (ex != null) ? ILog.GetInnerExceptionsString(ex, error) : error;
        string msg = $"{txt} [{operationMsg}]";
        if (ex != null)
          { Log.ASR.Error(ex, $"[SMTP] {msg}"); }
        else
          { Log.ASR.Error($"[SMTP] {msg}"); }
        _LastError = msg;
        return msg;
      }
      //---------------------------------------------------------------------------
      private static string _GetErrorString(SmtpCommandException ex)
        {
          string error = "";
          // Only three error codes get readable text; every other code falls back to the enum
          // name.
          switch (ex.ErrorCode)
              {
                case SmtpErrorCode.RecipientNotAccepted: error = $"Recipient not accepted: {ex.Mailbox}"; break;
                case SmtpErrorCode.SenderNotAccepted: error = $"Sender not accepted: {ex.Mailbox}"; break;
                case SmtpErrorCode.MessageNotAccepted: error = "Message not accepted."; break;
                default: error = ex.ErrorCode.ToString(); break;
              }
          return error;
        }
      //---------------------------------------------------------------------------
      private bool _Login(SmtpClient client, CredBucket cred, string user, string operationMsg, CancellationToken cancelToken)
      {
        // The credential must belong to the configured user, compared case-insensitively; a
        // mismatch fails before any authentication command is sent.
        if (!cred.UserName.Equals(user, StringComparison.OrdinalIgnoreCase))
          {
            _Log(null, $"Logon: Wrong credential ('{user}' vs. '{cred.UserName}')", "", operationMsg);
            return false;
          }
        try
         {
            Log.ASR.InfoFormat("[SMTP] Login as user '{0}'... [{1}]", cred.UserName, operationMsg);
            // Every failure below is logged and mapped to false, so CreateClient never sees an
            // exception from login.
            client.Authenticate(cred, cancelToken);
            return true;
         }
        catch (AuthenticationException ex)
         {
           _Log(ex, "Invalid user name or password", "", operationMsg);
           return false;
         }
        catch (SmtpCommandException ex)
         {
           string error = _GetErrorString(ex);
           _Log(ex, $"Error {ex.StatusCode} trying to authenticate ({error})", "", operationMsg);
           return false;
         }
        catch (SmtpProtocolException ex)
         {
            _Log(ex, "SMTP Protocol error while trying to authenticate", "", operationMsg);
            return false;
          }
        catch (Exception ex)
          {
            string error = $"{ex.GetType().Name} (HResult={ex.HResult})";
            _Log(ex, error, "", operationMsg);
            return false;
          }
      }
      //---------------------------------------------------------------------------
      private bool _Connect(SmtpClient client, string host, int port, bool useSSL, string operationMsg, CancellationToken cancelToken)
      {
        // With the TLS flag set, STARTTLS is required after the greeting, so a server that does
        // not offer it fails the connect; without it, Auto lets MailKit choose from the port and
        // the server's capabilities.
        SecureSocketOptions sso = SecureSocketOptions.None;
        if (useSSL)
          {
            sso = SecureSocketOptions.StartTls;
            Log.ASR.Warn("[SMTP] Forcing StartTLS.");
          }
        else
          { sso = SecureSocketOptions.Auto; }
        //--------------
        try 
          {
            // Failures of every kind are logged with operationMsg and reported as false; the
            // caller then disconnects and returns null.
            client.Connect(host, port, sso, cancelToken);
            return true;
          }
        catch (SmtpCommandException ex)
          {
            string error = _GetErrorString(ex);
            _Log(ex, $"Error {ex.StatusCode} trying to connect ({error})", "", operationMsg);
            return false;
          }
        catch (SmtpProtocolException ex)
          {
            _Log(ex, "SMTP Protocol error trying to connect", "", operationMsg);
            return false;
          }
        catch (Exception ex) 
          {
            string error = $"{ex.GetType().Name} (HResult={ex.HResult})";
            _Log(ex, error, "", operationMsg);
            return false;
          }
      }
      //---------------------------------------------------------------------------
}//eoc
//-----------------------------------------------------------------------------------
}//eons
