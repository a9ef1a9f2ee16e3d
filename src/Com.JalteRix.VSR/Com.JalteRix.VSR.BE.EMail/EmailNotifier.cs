/*
 * Sends notification mails through the e-mail notification connector, using an SmtpKitHandler
 * built from one SmtpClientFactory that holds the connector and the credential. ResetConfiguration
 * swaps in a new handler and tries to close the old one. Start registers a periodic worker that
 * lets the handler check and close its connections. After a failed send, that worker skips a set
 * number of runs. The job overload of Notify only builds a body and a subject and hands them to
 * the plain overload.
 */
using System;
using System.Linq;
using System.Text;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using MimeKit;

namespace Com.JalteRix.VSR.BE.EMail
{
//-----------------------------------------------------------------------------
  /// <summary>
  /// Mails job results and other notifications through the e-mail notification connector, over one pooled MailKit
  /// client (SmtpKitHandler) that a periodic worker closes when idle (after a send error it skips errorSkip runs).
  /// </summary>
  public class EmailNotifier : IEmailNotifier
    {
      private readonly SmtpClientFactory _Factory;
      private readonly ServiceEventLogger _EventLogger;
      private SmtpKitHandler _Handler;
      private CItem _Item;
      /// <summary>
      /// _ErrorSkip is the count given to Start. _Skipping counts down the worker runs still to
      /// skip after a failed send.
      /// </summary>
      private int _ErrorSkip;
      private int _Skipping;
      //---------------------------------------------------------------------------
      public EmailNotifier(ServiceEventLogger eventlogger, EmailOutConnect eoc, CItem item)
      {
        _EventLogger = eventlogger;
        _Factory = new SmtpClientFactory(eventlogger);
        this.ResetConfiguration(eoc, item);
      }
      //---------------------------------------------------------------------------
      /// <summary>Takes a changed connector or credential; the next mail connects anew.</summary>
      public void ResetConfiguration(EmailOutConnect eoc = null, CItem item = null)
      {
        if (eoc != null) { _Factory.Connector = eoc; }
        // Dropping the credential makes the next Notify build it again from this item and the
        // connector's user.
        if (item != null) { _Item = item; _Factory.Credential = null; }
        var old = _Handler;
        // Every call replaces the handler, even one with no arguments, so the next mail connects
        // anew.
        _Handler = new SmtpKitHandler(_Factory);
        if (old != null) { old.TryClose(); }
      }
      //---------------------------------------------------------------------------
      public IEmailNotifier Start(PMWorkerFactory workerFactory, int msInterval, int errorSkip)
      {
        _ErrorSkip = errorSkip;
        // For example, with errorSkip 3 and a failed send, the next three runs only count 3, 2, 1
        // down to 0. The fourth run calls CheckCloseConnections again.
        workerFactory.StartNewPeriodic((task, obj) => { if (_Skipping > 0) { _Skipping--; } else { _Handler.CheckCloseConnections(); } }, "EmailNotifier", msInterval);
        return this;
      }
      //---------------------------------------------------------------------------
      public bool Notify(string[] to, string subject, string bodyText, string bodyHtml = "")
      {
        var eoc = _Factory.Connector;
        if (eoc == null || !eoc.Active)
          { Log.ASR.Warn($"[SMTP] Notification connector off: '{subject}' not sent."); return false; }
        // The credential is rebuilt when none exists yet or when the connector names another user
        // than the cached one. The password always comes from the stored item. Without an item,
        // the factory's credential is left unchanged.
        if (_Item != null && (_Factory.Credential == null || _Factory.Credential.UserName != eoc.CredUser))
          {//the connector's account, with the password stored for it
            _Factory.Credential = new CredBucket(new CItemImpl(_Item.TargetName, eoc.CredUser, _Item.Password));
            // Replaces the handler so that no connection made with the old account is reused.
            this.ResetConfiguration();
          }
        var msg = new MimeMessage();
        msg.From.Add(new MailboxAddress(Encoding.UTF8, "ScriptRunner", _Factory._GetSender(eoc)));
        foreach (var addr in to.Where(a => !string.IsNullOrWhiteSpace(a)))
          { msg.To.Add(MailboxAddress.Parse(addr.Trim())); }
        // With CCSender set, the sender gets a blind copy that the recipients don't see.
        if (eoc.CCSender) { msg.Bcc.Add(msg.From.Mailboxes.First()); }
        msg.Subject = subject;
        var bld = new BodyBuilder { TextBody = bodyText };
        if (!string.IsNullOrEmpty(bodyHtml)) { bld.HtmlBody = bodyHtml; }
        msg.Body = bld.ToMessageBody();
        // Joined from every given entry, blank ones included; used only for log and event text.
        string recipients = string.Join(",", to);
        try
          {
            using (var holder = new SmtpKitHandlerHolder(_Handler))
              {
                var client = holder.GetSmtpClient();
                if (client == null)
                  { throw new Exception("No connection to the SMTP server."); }
                client.Send(msg);
              }
            Log.ASR.Info($"[SMTP] '{subject}' sent to {recipients}.");
            return true;
          }
        catch (Exception ex)
          {
            _Skipping = _ErrorSkip;
            Log.ASR.Error(ex, $"[SMTP] Failed to send '{subject}' to {recipients}.");
            _EventLogger?.ESendNotification(ex.GetInnerExceptionsString(), recipients, subject, ex);
            // The failed handler is closed and replaced, so the next Notify starts from a new
            // connection.
            _Handler.Close();
            _Handler = new SmtpKitHandler(_Factory);
            return false;
          }
      }
      //---------------------------------------------------------------------------
      /// <summary>Mails a job's result: its result message, and with detailed also its report and errors.</summary>
      public bool Notify(string[] to, string subject, JobControl jobresult, bool detailed, string resultHtml = null)
      {
        var body = new StringBuilder();
        body.AppendLine($"{jobresult.DisplayName}: {(jobresult.IsError ? "failed" : "succeeded")} ({jobresult.StartUTC:u}, {jobresult.InTarget})");
        if (!string.IsNullOrEmpty(jobresult.OutResultMessage)) { body.AppendLine().AppendLine(jobresult.OutResultMessage); }
        if (detailed)
          {
            body.AppendLine().AppendLine(jobresult.OutReportString);
            if (!string.IsNullOrEmpty(jobresult.OutErrorString)) { body.AppendLine().AppendLine(jobresult.OutErrorString); }
          }
        string prefix = jobresult.IsError ? AppStrings.EmailSubjectError : AppStrings.EmailSubjectSuccess;
        // An empty subject becomes the error or success prefix followed by the job name. A null
        // resultHtml is passed as empty, so no HTML part is added.
        return this.Notify(to, string.IsNullOrEmpty(subject) ? prefix + jobresult.DisplayName : subject, body.ToString(), resultHtml ?? "");
      }
      //---------------------------------------------------------------------------
      public void TryClose() { _Handler.TryClose(); }
      public void Close() { _Handler.Close(); }
      /// <summary>
      /// Dispose only closes the current handler.
      /// </summary>
      public void Dispose() { this.Close(); }
    }//eoc
//-----------------------------------------------------------------------------
}//eons
