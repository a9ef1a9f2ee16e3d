/*
 * Offers the same test and client creation as the MailKit factory, but with System.Net.Mail.
 * CreateClient only configures host, port, SSL, timeout and credentials and opens no connection,
 * so connect or login problems appear first when Test sends its message. Failures go through _Log,
 * which reports to the event logger, writes the log and stores the text in _LastError. Test then
 * throws that text as an Exception. TruncateDictToShortString condenses an exception's Data
 * entries for the error text.
 */
using System;
using System.Net.Mail;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using CancellationToken = System.Threading.CancellationToken;

namespace Com.JalteRix.VSR.BE.EMail
{

  //##################################################################################################################
  public class SmtpDotNetFactory
    {
      private ServiceEventLogger _EventLogger;
      //
      private string _LastError = "";
      //---------------------------------------------------------------------------
      public SmtpDotNetFactory(ServiceEventLogger eventlogger)
      { 
        _EventLogger = eventlogger;
      }
      //---------------------------------------------------------------------------
      private string _HostPort(EmailOutConnect eoc) { return $"{eoc.Host}:{eoc.Port}"; }
      private bool _Anonymous(EmailOutConnect eoc) { return eoc.Anonymous || String.IsNullOrEmpty(eoc.CredUser); }
      /// <summary>
      /// Same description as the MailKit variant, ending in ' (.NET)' instead.
      /// </summary>
      private string _TestDescription(EmailOutConnect eoc, CredBucket cred, string from, string to)
      {
        string HostPort = _HostPort(eoc);
        string user = _Anonymous(eoc) || (cred == null) ? "anonymous" : eoc.CredUser;
        string txt = $"SMTP test '{HostPort}' ({user})";
        if (!String.IsNullOrEmpty(to))
          { txt += $": email '{from}'->'{to}'"; }
        return txt + " (.NET)";
      }
      //---------------------------------------------------------------------------
      public string Test(EmailOutConnect eoc, CredBucket cred, string to)
      {
        // Reset so that only this run's errors are thrown below.
        _LastError = "";
        string from = _GetSender(eoc);
        string txt = _TestDescription(eoc, cred, from, to);
        //---
        SmtpClient client = this.CreateClient(eoc, cred, txt, CancellationToken.None);
        // Null here only comes from a credential whose user name differs from the configured one,
        // since CreateClient performs no network step.
        if (client == null)
          { _LastError = "Failed to create SMTP client - " + _LastError; }
        else
         {//we are connected, send test email...
          Log.ASR.Warn($"[SMTP] {txt}...");
          // Unlike the MailKit test, a message is always sent, because sending is the only step
          // that reaches the server.
          MailMessage msg = _CreateTestEmail(from, to, eoc.CCSender);
          _LastError = _Send(client, msg, txt);//we are in async mode, but user has clicked test!
         }
        if (!String.IsNullOrEmpty(_LastError))
         {
          Log.ASR.Error($"[SMTP] {_LastError}");
          // The error text from _Log reaches the caller as a plain Exception.
          throw new Exception(_LastError);
         }
        //...have to disconnect manually, Dispose() is blocking, disconnect is not...
        Log.ASR.Info("[SMTP] ...done.");
        this.ShutdownSmtpClient(client, true, CancellationToken.None);
        return txt;//return description...
      }
      //===========================================================================
      private MailMessage _CreateTestEmail(string from, string to, bool ccsender)
        {
          // Subject and body carry the same fixed text.
          MailMessage msg = new MailMessage(from, to, "ScriptRunner Test Notification Email", "ScriptRunner Test Notification Email");
          // Here the sender is added as a visible CC.
          if (ccsender)
            { msg.CC.Add(from); }
          return msg;
        }
      //---------------------------------------------------------------------------
      private string _Send(SmtpClient client, MailMessage msg, string operationMsg)
      {
        // An empty string means sent; anything else is the logged error text.
        try 
          { client.Send(msg);
            return "";
          }
        catch (SmtpException ex)
        {
          // Exception Data entries, limited by maxlen 200, are worked into the message so whatever
          // the exception carries there is visible.
          string iestr = TruncateDictToShortString(ex.Data, 200, ",", "...", 3);
          string error = $"SMTP error (StatusCode={ex.StatusCode}, HResult={ex.HResult}, Source={ex.Source}, SmtpException[{iestr}])";
          return _Log(ex, error, "", operationMsg);
        }
        catch (Exception ex)
        {
          string error = $"{ex.GetType().Name} (HResult={ex.HResult})";
          return _Log(ex, error, "", operationMsg);
        }
      }
      //---------------------------------------------------------------------------
      public static string TruncateDictToShortString(IDictionary dict, int maxlen, string separator = ",", string substr = "...", int minSub = 3)
        {
          List<string> strlist = new List<string>();
          // Example: Data holding keys A and B with values 1 and 2 gives the list 'A=1', 'B=2',
          // which goes to StrHelper with the separator, maxlen, ellipsis text and minSub; an empty
          // dictionary passes an empty list.
          foreach (object item in dict.Keys)
            {
              string str = $"{item}={dict[item]}";
              strlist.Add(str);
            }
          return StrHelper.TruncateListToShortString(strlist, maxlen, separator, substr, minSub);
        }
      //---------------------------------------------------------------------------
      private string _GetSender(EmailOutConnect eoc)
      {
        // Fallback when the connector is null or gives no sender containing '@'; UseCredAsSender
        // prefers the credential user name.
        string from = "ScriptRunner@sender.example";
        if (eoc != null)
          {
            string sender = eoc.Sender;
            if (eoc.UseCredAsSender && !String.IsNullOrEmpty(eoc.CredUser))
              { sender = eoc.CredUser; }
            //
            if (!String.IsNullOrWhiteSpace(sender) && sender.Contains(@"@"))
              { from = sender; }
          }
        return from;
      }
      //---------------------------------------------------------------------------
      public void ShutdownSmtpClient(SmtpClient instance, bool quit, CancellationToken cancelToken)
      {
        if (instance != null)
          {
            instance = null;
            Log.ASR.Warn("[SMTP] disconnected.");
          }
      }
      //---------------------------------------------------------------------------
      public SmtpClient CreateClient(EmailOutConnect eoc, CredBucket cred, string operationMsg, CancellationToken cancelToken)
      {
        bool anonymous = _Anonymous(eoc) || (cred == null);
        if (!anonymous)
          { cred.PrepareCredential(""); 
          }
        //--------------------
        Log.ASR.WarnFormat("[SMTP] Creating .NET SMTP client... [{0}]", operationMsg);
        // Only stores host and port; no connection is made until Send.
        SmtpClient client = new SmtpClient(eoc.Host, eoc.Port);
        // UseTLS maps to EnableSsl, which System.Net.Mail applies as STARTTLS on the connection.
        client.EnableSsl = eoc.UseTLS;
        int to = eoc.Timeout;
        // Seconds from the connector become milliseconds, so 30 gives 30000; zero or less keeps
        // the .NET default.
        if (to > 0) 
          { client.Timeout = to*1000; }//UI in seconds, .NET in ms...
        //---
        if (!anonymous)
          { if (!cred.UserName.Equals(eoc.CredUser, StringComparison.OrdinalIgnoreCase))
                {
                  // A credential for a different user than the configured one ends creation with
                  // null before any credentials are set.
                  _Log(null, $"Logon: Wrong credential ('{eoc.CredUser}' vs. '{cred.UserName}')", "", operationMsg);
                  return null;
                }
            Log.ASR.InfoFormat("[SMTP] Login as user '{0}'... [{1}]", cred.UserName, operationMsg);
            // Default credentials are turned off so that only the credential bucket's user is
            // used.
            client.UseDefaultCredentials = false;
            // GetCredential(null, null) yields the NetworkCredential handed to the client.
            System.Net.NetworkCredential nc = cred.GetCredential(null, null);
            client.Credentials = nc;
          }
        else 
          { Log.ASR.WarnFormat("[SMTP] No login, anonymous mode. [{0}]", operationMsg); }
        // In anonymous mode the client has no credentials set.
        return client;
      }
      //---------------------------------------------------------------------------
      private string _Log(Exception ex, string error, string to, string operationMsg)
      {
        if (_EventLogger != null) 
          { _EventLogger.ESendNotification(error, to, operationMsg, ex); }
        // Same reporting as the MailKit factory: event logger, then a log line with the operation
        // label in brackets, then _LastError.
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
}//eoc
}//eons
