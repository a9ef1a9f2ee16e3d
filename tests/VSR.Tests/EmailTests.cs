/*
 * Integration tests for the e-mail connectors against the MailServers fixture. They cover an IMAP
 * idle listener that turns mails into job starts, the notifier that mails a job result over SMTP,
 * and the connection tests of the SMTP and IMAP client factories. Connectors are built in one
 * EntityContext from the fixture's ports and user credentials. Results are read back from fixture
 * mailboxes and from the event log file under the test Windows root. Tests in the "Service"
 * collection don't run in parallel with each other.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.BE.EMail;
using Xunit;

namespace VSR.Tests
{
  // the e-mail connectors against the mail servers on loopback, set as the service sets them
  [Collection("Service")]
  public class EmailTests
  {
    readonly MailServers _mail;
    readonly EntityContext _ctx = new EntityContext(TestEnv.Model);
    /// <summary>
    /// Static, so the event source is registered and the logger created once for all tests of the
    /// class.
    /// </summary>
    static readonly ServiceEventLogger Events = _Events();

    static ServiceEventLogger _Events()
    {
      EventlogWriter.RegisterEventSource("VSR Email Test");
      return new ServiceEventLogger("VSR Email Test");
    }

    public EmailTests(MailServers mail)
    {
      _mail = mail;
    }

    // what the listener needs of the service: the actions by name, a licence, and the runner (here recording its calls)
    class Services : IEmailInServices, IRunner
    {
      /// <summary>
      /// The lookup ignores case, so the action name taken from a subject matches whatever its
      /// case.
      /// </summary>
      public readonly Dictionary<string, ActionContext> Actions = new Dictionary<string, ActionContext>(StringComparer.OrdinalIgnoreCase);
      /// <summary>
      /// RunJob is called on the listener's thread while the test dequeues, hence a concurrent
      /// queue.
      /// </summary>
      public readonly ConcurrentQueue<Tuple<ActionParams, string[]>> Started = new ConcurrentQueue<Tuple<ActionParams, string[]>>();
      public bool GetEmailInEnabled() { return true; }
      public EmailInInstance VerifyEmailIn(ActionContextItem me, IEnumerable<EmailInInstance> eins, RequestInfo ReqInfo, out string error) { error = ""; return null; }
      public IEnumerable<EmailInInstance> CheckEInInstance(RequestInfo req) { return new EmailInInstance[0]; }
      public IRunner GetRunner() { return this; }
      public ActionContextItem NameToAction(string name) { ActionContext a; return Actions.TryGetValue(name, out a) ? a : null; }
      public bool IsStartActionLicensed() { return true; }
      public JobControl RunJob(ActionParams para, string[] options, int[] runflags = null, ActionContextItem accountingAction = null, SelectionQuery query = null)
      {
        Started.Enqueue(Tuple.Create(para, options));
        return new JobControl();
      }
      public bool CancelJob(RequestInfo req, JobControl job, string reason) { return false; }
      public int CanEnqueueJob() { return 0; }
      /// <summary>
      /// IRunner wants an ActionContext, while the public method returns the wider
      /// ActionContextItem, so the explicit implementation casts the result.
      /// </summary>
      ActionContext IRunner.NameToAction(string name) { return NameToAction(name) as ActionContext; }
      public JobControl ToDetailed(JobControl job) { return job; }
    }

    EmailInConnect InConnector(string password = null)
    {
      var eic = _ctx.CreatePublishedEntity<EmailInConnect>();
      eic.Host = "127.0.0.1";
      eic.Port = _mail.ImapPort;
      eic.CredUser = MailServers.Address("actions");
      // With ActionFromSubject set, the text after this marker in a subject is the action name,
      // e.g. "[SR] Greet" names Greet.
      eic.InMarker = "[SR]";
      eic.ActionFromSubject = true;
      eic.IdleMinutes = 9;
      eic.Active = true;
      return eic;
    }

    CredBucket Cred(string user, string password = null)
    {
      // Passing a password overrides the fixture's, which is how the tests build refused logins
      // with "wrong".
      return new CredBucket(new CItemImpl("", MailServers.Address(user), (password ?? MailServers.Password(user)).StringToSecureString()));
    }

    EmailOutConnect OutConnector(string user)
    {
      var eoc = _ctx.CreatePublishedEntity<EmailOutConnect>();
      eoc.Host = "127.0.0.1";
      eoc.Port = _mail.SubmissionPort;
      eoc.CredUser = MailServers.Address(user);
      // The credential's user address is also the sender of outgoing mail.
      eoc.UseCredAsSender = true;
      eoc.Active = true;
      return eoc;
    }

    static string EventLog()
    {
      // The service event logger writes to this file under the test Windows root, so tests poll it
      // for messages.
      return File.ReadAllText(Path.Combine(TestEnv.WindowsRoot, "eventlog", "application.log"));
    }

    [Fact]
    public void AMailNamingAnActionBecomesACommandAndTheListenerReconnects()
    {
      var services = new Services();
      var action = _ctx.CreatePublishedEntity<ActionContext>();
      action.DisplayName = "Greet";
      services.Actions["Greet"] = action;
      var cancel = new CancellationTokenSource();
      var listener = new ImapIdleListener(services, new ImapClientFactory(Events), InConnector(), Cred("actions"), Events, cancel.Token);
      // Mails are only sent once the listener reports listening, so the first mail doesn't arrive
      // before the IDLE session exists.
      Assert.True(SpinWait.SpinUntil(() => EventLog().Contains("Listening on '127.0.0.1:" + _mail.ImapPort), 20000));

      // Body lines "key = value" become parameters, with spaces around "=" trimmed. The second
      // mail names an action that doesn't exist, so it must only produce the "No action" log entry
      // and no job.
      _mail.Send("alice", "actions", "[SR] Greet", "Name = World\nCount=3\n");
      _mail.Send("alice", "actions", "[SR] Nothing", "");
      Tuple<ActionParams, string[]> started = null;
      Assert.True(SpinWait.SpinUntil(() => services.Started.TryDequeue(out started), 20000));
      Assert.Same(action, started.Item1.Action);
      Assert.Equal(new[] { "Name", "Count" }, started.Item1.ParamNames);
      Assert.Equal(new[] { "World", "3" }, started.Item1.Values);
      // The mail's sender becomes both the request owner and the notification recipient of the
      // started job.
      Assert.Equal(MailServers.Address("alice"), started.Item1.ReqInfo.Owner);
      Assert.Equal(MailServers.Address("alice"), started.Item2.getNotisOrEmpty());
      Assert.True(SpinWait.SpinUntil(() => EventLog().Contains("No action 'Nothing'"), 20000));
      Assert.True(SpinWait.SpinUntil(() => _mail.Inbox("actions", 0).Length == 0, 20000));   // received mails are deleted

      // Dropping the IMAP sessions forces a reconnect. The pause and the longer 30 s wait give the
      // listener time to log in again before the next mail must be picked up.
      _mail.KickImapSessions("actions");
      Thread.Sleep(1500);
      _mail.Send("bob", "actions", "[SR] Greet", "Name=Again");
      Assert.True(SpinWait.SpinUntil(() => services.Started.TryDequeue(out started), 30000));
      Assert.Equal(new[] { "Again" }, started.Item1.Values);

      // The listener is shut down with StartClosing, Close and Dispose, in that order.
      listener.StartClosing();
      listener.Close();
      listener.Dispose();
    }

    [Fact]
    public void TheNotifierMailsAJobResultToTwoRecipients()
    {
      var job = _ctx.CreatePublishedEntity<JobControl>();
      job.DisplayName = "Nightly";
      job.OutResultMessage = "All fine";
      job.OutReportString = "line one of the report";
      using (var notifier = new EmailNotifier(Events, OutConnector("sender"), new CItemImpl("", MailServers.Address("sender"), MailServers.Password("sender").StringToSecureString())))
        Assert.True(notifier.Notify(new[] { MailServers.Address("bob"), MailServers.Address("carol") }, null, job, true));
      foreach (var user in new[] { "bob", "carol" })
      {
        var mail = _mail.Inbox(user, 1).Single(m => m.Subject.Contains("Nightly"));
        // The subject is the fixed prefix, the outcome word and the job name. The body carries
        // both the report and the result message.
        Assert.Equal("ScriptRunner Success: Nightly", mail.Subject);
        Assert.Contains("line one of the report", mail.TextBody);
        Assert.Contains("All fine", mail.TextBody);
      }
    }

    [Fact]
    public void ConnectorTestsAnswerForAGoodAndABadSetting()
    {
      var smtp = new SmtpClientFactory(Events);
      smtp.Test(OutConnector("sender"), Cred("sender"), MailServers.Address("alice"), null);
      Assert.Contains(_mail.Inbox("alice", 1), m => m.Subject == "ScriptRunner Test Notification Email");
      // With a wrong password, the SMTP test throws and the server's refusal text is carried in
      // the message.
      var refused = Assert.ThrowsAny<Exception>(() => smtp.Test(OutConnector("sender"), Cred("sender", "wrong"), MailServers.Address("alice"), null));
      Assert.Contains("Invalid user name or password", refused.Message);

      var imap = new ImapClientFactory(Events);
      // The IMAP test reports differently: it returns an empty string on success and the error
      // text on failure.
      Assert.Equal("", imap.Test(InConnector(), Cred("actions")));
      Assert.Contains("Invalid user name or password", imap.Test(InConnector(), Cred("actions", "wrong")));
    }
  }
}
