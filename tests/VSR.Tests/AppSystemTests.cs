/*
 * Starts whole AppSystem instances, each on settings, folders and a script library of its own, and
 * drives work through their runner service. The tests cover a plain run, refusal without a
 * licence, two runs side by side with a cancel, export to an external report database, a scheduled
 * run, a scripted query, and a run started by mail. Start, Action, Run and Done are shared
 * helpers, and BLLayerTests uses Start as well. Start installs the licence before it builds the
 * system, Action publishes an action over a library script, Run starts it with name and value
 * pairs, and Done waits until the job has finished and has been stored. Every system started goes
 * into _systems, so Dispose shuts all of them down and then sets the licence reset flag. The
 * "Service" collection keeps these tests from running in parallel with the other tests in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.ResourceMgr;
using Xunit;

namespace VSR.Tests
{
  // AppSystem and RunnerService as the service's start creates them, on a ProgramData folder and script library of the test's own
  [Collection("Service")]
  public class AppSystemTests : IDisposable
  {
    readonly MailServers _mail;
    readonly List<AppSystem> _systems = new List<AppSystem>();
    /// <summary>
    /// Static, so the event source is registered once for all tests of the class, on first use.
    /// </summary>
    internal static readonly ServiceEventLogger Events = _Events();

    static ServiceEventLogger _Events()
    {
      EventlogWriter.RegisterEventSource("VSR AppSystem Test");
      return new ServiceEventLogger("VSR AppSystem Test");
    }

    public AppSystemTests(MailServers mail)
    {
      _mail = mail;
    }

    public void Dispose()
    {
      foreach (var sys in _systems)
        sys.Dispose();
      // The licence reset flag is set only after every system of the test has been disposed.
      LicenseOperations_Reset();
    }

    static void LicenseOperations_Reset() { Com.JalteRix.VSR.BE.License.LicenseOperations.Reset = true; }

    // a new installation: settings, a script library with the given scripts; started behind the given licence
    internal static AppSystem Start(string name, bool licensed, Dictionary<string, string> scripts, List<AppSystem> started = null, AppEnv env = null)
    {
      // Passing env lets a test start a second system on the same settings and folders as an
      // earlier one, as the restart in the first test does.
      env = env ?? TestEnv.ServiceEnv(name);
      Directory.CreateDirectory(env.GetScriptMgrFolder());
      // A null dictionary writes nothing, and files already in the library stay, so a restart with
      // null keeps the earlier scripts.
      foreach (var s in scripts ?? new Dictionary<string, string>())
        File.WriteAllText(Path.Combine(env.GetScriptMgrFolder(), s.Key), s.Value);
      // The licence is installed before the AppSystem is constructed, so the new system starts
      // under it.
      TestLicCode.Install(licensed);
      var sys = new AppSystem(env, Events, ExecutionTests.Runner);
      started?.Add(sys);
      return sys;
    }

    internal static ActionContext Action(AppSystem sys, string scriptFile, string name)
    {
      var ctx = sys.SystemEntityContext;
      var action = ctx.CreatePrivateEntity<ActionContext>();
      action.DisplayName = name;
      // The script entity is found by a display name equal to its file name. Single throws if the
      // library holds no such script or more than one.
      action.SetMyScriptProxy(ctx.GetEntities<PSScript>().Single(s => s.DisplayName == scriptFile).MyScriptProxy);
      action.Publish();
      return action;
    }

    internal static JobControl Run(AppSystem sys, ActionContext action, params string[] namesAndValues)
    {
      // The arguments alternate between names and values: ("Name", "World") gives names ["Name"]
      // and values ["World"]. With an odd count, the last name gets no value.
      var names = namesAndValues.Where((v, i) => i % 2 == 0).ToArray();
      var values = namesAndValues.Where((v, i) => i % 2 == 1).ToArray();
      var para = new ActionParams(new RequestInfo("tester", true), action, false, null, values, null, names);
      return sys.RunnerService.RunJob(para, RunOptionsHelper.Create("", "test"));
    }

    internal static JobControl Done(AppSystem sys, JobControl job, int seconds = 60)
    {
      // A job counts as done only when it is no longer running and has an RT_DBID, that is, once
      // its record has been written. ToDetailed then loads the report fields from that record.
      Assert.True(SpinWait.SpinUntil(() => !job.Running && job.RT_DBID != 0, seconds * 1000), "job did not finish");
      return sys.RunnerService.ToDetailed(job);
    }

    static readonly Dictionary<string, string> Scripts = new Dictionary<string, string>
    {
      { "Greet.ps1", "param([string]$Name)\n\"Hello $Name\"\n$SRXEnv.ResultMessage = \"Greeted $Name\"\n" },
      { "Sleep.ps1", "param([int]$Seconds)\nStart-Sleep -Seconds $Seconds\n'slept'\n" },
    };

    [Fact]
    public void AnActionRunsThroughTheRunnerAndItsReportIsKept()
    {
      var sys = Start("sys-run", true, Scripts, _systems);
      var job = Done(sys, Run(sys, Action(sys, "Greet.ps1", "Greet"), "Name", "World"));
      Assert.False(job.IsError, job.OutErrorString);
      Assert.Contains("Hello World", job.OutReportString);
      Assert.Equal("Greeted World", job.OutResultMessage);
      Assert.NotEqual(0, job.RT_DBID);
      var kept = sys.SystemEntityContext.GetEntity<JobControl>(job.ID);
      // The job entity in the context keeps an empty report, so the text must be read through
      // ToDetailed.
      Assert.Equal("", kept.OutReportString);   // the report stays in the report database only

      sys.Dispose();
      _systems.Remove(sys);
      // the start removes result files older than ResultAge days
      var env = TestEnv.ServiceEnv("sys-run");
      env.INI.SetLong(AppStrings.INI.General.Section, AppStrings.INI.General.ResultAge, 0);
      // The file is named after the month following the current one: in March, 3 % 12 + 1 gives
      // "04_result.txt"; in December, 12 % 12 + 1 gives "01". With ResultAge set to 0, the next
      // start must delete it.
      string old = Path.Combine(env.GetResultFilesFolder(), (DateTime.Now.Month % 12 + 1).ToString("d2") + "_result.txt");
      Directory.CreateDirectory(env.GetResultFilesFolder());
      File.WriteAllText(old, "of an earlier month");
      var again = Start("sys-run", true, null, _systems, env);
      // The job is found again either by its record ID or by the action's name.
      var reloaded = again.SystemEntityContext.GetEntities<JobControl>().Single(j => j.RT_DBID == job.RT_DBID || j.DisplayName == "Greet");
      Assert.Contains("Hello World", again.RunnerService.ToDetailed(reloaded).OutReportString);
      Assert.False(File.Exists(old));
    }

    [Fact]
    public void WithoutALicenceRunJobAnswersNotLicensed()
    {
      var sys = Start("sys-nolic", false, Scripts, _systems);
      // Without a licence, RunJob throws instead of returning a job, and the exception message is
      // exactly AppStrings.NotLicensed.
      var error = Assert.ThrowsAny<Exception>(() => Run(sys, Action(sys, "Greet.ps1", "Greet"), "Name", "x"));
      Assert.Equal(AppStrings.NotLicensed, error.Message);
    }

    [Fact]
    public void TwoActionsRunSideBySideAndCancelStopsOne()
    {
      var sys = Start("sys-two", true, Scripts, _systems);
      var sleep = Action(sys, "Sleep.ps1", "Sleep");
      var first = Run(sys, sleep, "Seconds", "60");
      var second = Run(sys, sleep, "Seconds", "3");
      // RunJob returns while the scripts are still running, so both jobs run at the same time.
      Assert.True(first.Running && second.Running);
      Assert.Equal(20, sys.CanEnqueueJob());   // two of ten engines
      // The two-second wait lets the long sleep start before it is cancelled. The short job must
      // still finish normally with its output.
      Thread.Sleep(2000);
      Assert.True(sys.RunnerService.CancelJob(new RequestInfo("tester", true), first, "Stopped by test"));
      Assert.Contains("Execution cancelled", Done(sys, first, 40).OutErrorString);
      var done = Done(sys, second);
      Assert.False(done.IsError, done.OutErrorString);
      Assert.Contains("slept", done.OutReportString);
    }

    // the SQL connector as Set-AsrSqlConnector leaves it: active in the add-on configuration, no account, the connection string
    // in the licence's data; a job finished while the external database is away waits and arrives with the next one
    [Fact]
    public void FinishedJobsReachTheExternalDatabaseThatTheModuleConfigured()
    {
      var env = TestEnv.ServiceEnv("sys-export");
      string dir = Path.Combine(TestEnv.WindowsRoot, "export-" + Guid.NewGuid().ToString("N")), file = Path.Combine(dir, "reports.db");
      var addon = new EntityContext(TestEnv.Model);
      bool isNew;
      var sql = addon.__GrantEntity<SQLConnect>(WellKnownIDs.ID_CONNECT_SQL, out isNew);
      sql.Active = true;
      sql.CredUser = "";
      EntityXMLHandler.SaveEntityXML(addon, new EntityXMLFileStreamProvider(), env.GetEntityXMLAddonPath());
      Directory.CreateDirectory(env.GetScriptMgrFolder());
      File.WriteAllText(Path.Combine(env.GetScriptMgrFolder(), "Greet.ps1"), Scripts["Greet.ps1"]);
      // The connection string points at a file whose folder does not exist yet, so the first
      // finished job cannot reach the external database.
      TestLicCode.Install(true).Data[AppStrings.SQLConnect] = "Data Source=" + file;
      var sys = new AppSystem(env, Events, ExecutionTests.Runner);
      _systems.Add(sys);
      var greet = Action(sys, "Greet.ps1", "Greet");

      Done(sys, Run(sys, greet, "Name", "While away"));
      Directory.CreateDirectory(dir);
      // The database is created only after the first job has finished. Both reports must then
      // arrive within 20 seconds each, which shows that the earlier report was held back and sent
      // along with the later one.
      ReportDbTests.CreateExternal(file, AppStrings.DBVersion);
      Done(sys, Run(sys, greet, "Name", "Back"));
      Assert.True(SpinWait.SpinUntil(() => ReportDbTests.Count(file, "BaseEntities_JobControlSet", "OutReportString LIKE '%Hello Back%'") == 1, 20000));
      Assert.True(SpinWait.SpinUntil(() => ReportDbTests.Count(file, "BaseEntities_JobControlSet", "OutReportString LIKE '%Hello While away%'") == 1, 20000));
    }

    [Fact]
    public void AScheduledActionRunsAtItsTime()
    {
      var sys = Start("sys-sched", true, Scripts, _systems);
      var action = Action(sys, "Greet.ps1", "Scheduled");
      var at = DateTime.Now.AddMinutes(1);
      // The schedule is built as hour;minute;days;; for one minute from now. At 14:07:30 it reads
      // "14;7;1,2,3,4,5,6,7;;", listing days 1 through 7.
      action.Schedule = string.Format("{0};{1};1,2,3,4,5,6,7;;", at.Hour, at.Minute);
      action.IsScheduled = true;
      sys.Scheduler.UpdateAction(action);
      // The wait allows up to 130 seconds for the scheduled minute to arrive and for the job to
      // finish. The two seconds that follow give a second start time to appear, which the Single
      // below would then reject.
      Assert.True(SpinWait.SpinUntil(() => sys.SystemEntityContext.GetEntities<JobControl>().Any(j => j.MyContext_ID == action.ID && !j.Running), 130000));
      Thread.Sleep(2000);
      var job = sys.SystemEntityContext.GetEntities<JobControl>().Single(j => j.MyContext_ID == action.ID);
      Assert.Equal(ExecutionSource.Scheduler, job.ExecutionSource);
      // The start may not come before the scheduled minute, less one second of tolerance. For at =
      // 14:07:30, that minute is 14:07:00 local time, converted to UTC and then moved back to
      // 14:06:59.
      Assert.True(job.StartUTC >= at.AddSeconds(-at.Second).ToUniversalTime().AddSeconds(-1));
    }

    [Fact]
    public void AScriptedQueryRunsItsScriptAndANewScriptAppearsOnReload()
    {
      // The query script appends each item to ResultList, and the result's KeySet joins them with
      // newlines.
      var scripts = new Dictionary<string, string>(Scripts) { { "QRY_Colours.ps1", "'red','green' | ForEach-Object { $SRXEnv.ResultList += $_ }\n" } };
      var sys = Start("sys-query", true, scripts, _systems);
      var query = sys.SystemEntityContext.CreatePrivateEntity<QueryScripted>();
      query.DisplayName = "Colours";
      query.SetMyScriptProxy(sys.SystemEntityContext.GetEntities<PSScript>().Single(s => s.DisplayName == "QRY_Colours.ps1").MyScriptProxy);
      query.Realtime = true;
      query.Publish();
      var result = sys.UNSYNC_GetQueryData(new RequestInfo("tester", true), null, query, "", null, false);
      Assert.False(result.HasError, result.ErrorMsg);
      Assert.Equal(new[] { "red", "green" }, result.KeySet.Split('\n'));

      // A script written into the library after start appears as a PSScript entity only once
      // ReloadScriptLibrary has run.
      File.WriteAllText(Path.Combine(sys.AppEnvCfg.GetScriptMgrFolder(), "Later.ps1"), "'later'");
      sys.ReloadScriptLibrary();
      Assert.Contains(sys.SystemEntityContext.GetEntities<PSScript>(), s => s.DisplayName == "Later.ps1");
    }

    // what the listener needs of the service, answered by the AppSystem's own runner
    class MailServices : IEmailInServices
    {
      readonly AppSystem _sys;
      public MailServices(AppSystem sys) { _sys = sys; }
      public bool GetEmailInEnabled() { return true; }
      public EmailInInstance VerifyEmailIn(ActionContextItem me, IEnumerable<EmailInInstance> eins, RequestInfo req, out string error) { error = ""; return null; }
      public IEnumerable<EmailInInstance> CheckEInInstance(RequestInfo req) { return new EmailInInstance[0]; }
      public IRunner GetRunner() { return _sys.RunnerService; }
      public ActionContextItem NameToAction(string name) { return _sys.RunnerService.NameToAction(name); }
      public bool IsStartActionLicensed() { return true; }
    }

    [Fact]
    public void AMailStartsItsActionAndTheResultIsMailedBack()
    {
      var code = TestLicCode.Install(true);
      // The sending and receiving mailbox credentials go into LicStore under the outgoing and
      // incoming keys before the AppSystem is created.
      new LicStore().SetItem(new CItemImpl(LicStore.CREDSTOREKEY_EOUT, MailServers.Address("sender"), MailServers.Password("sender").StringToSecureString()));
      new LicStore().SetItem(new CItemImpl(LicStore.CREDSTOREKEY_EIN, MailServers.Address("actions"), MailServers.Password("actions").StringToSecureString()));
      var env = TestEnv.ServiceEnv("sys-mail");
      Directory.CreateDirectory(env.GetScriptMgrFolder());
      File.WriteAllText(Path.Combine(env.GetScriptMgrFolder(), "Greet.ps1"), Scripts["Greet.ps1"]);
      var sys = new AppSystem(env, Events, ExecutionTests.Runner);
      _systems.Add(sys);
      Action(sys, "Greet.ps1", "Greet");
      var eoc = sys.SystemEntityContext.GetEntity<EmailOutConnect>(WellKnownIDs.ID_CONNECT_EOUT);
      // The outgoing connector uses the local test server's submission port, without TLS, and logs
      // in as the sender account.
      eoc.Host = "127.0.0.1"; eoc.Port = _mail.SubmissionPort; eoc.UseTLS = false; eoc.Anonymous = false;
      eoc.CredUser = MailServers.Address("sender"); eoc.Active = true;
      var eic = sys.GetEmailInConnector();
      // Empty folder and marker values are set on the inbound connector before the listener is
      // created from it.
      eic.Host = "127.0.0.1"; eic.Port = _mail.ImapPort; eic.UseSSL = false; eic.InFolder = ""; eic.DoneFolder = ""; eic.InMarker = "";
      eic.CredUser = MailServers.Address("actions"); eic.Active = true;
      var listener = sys.CreateEmailIn(new MailServices(sys), CancellationToken.None);
      try
      {
        // The listener gets three seconds to run before the mail is sent.
        Thread.Sleep(3000);
        // The subject names the action to start, and the body carries its parameter as Name=Mail.
        _mail.Send("alice", "actions", "Greet", "Name=Mail");
        MimeKit.MimeMessage reply = null;
        // The reply must reach the original sender's inbox within 60 seconds, with a subject
        // ending in "Success: Greet" and the script's result message in its body.
        Assert.True(SpinWait.SpinUntil(() => (reply = _mail.Inbox("alice", 0).FirstOrDefault(m => m.Subject == "ScriptRunner Success: Greet")) != null, 60000));
        Assert.Contains("Greeted Mail", reply.TextBody);
      }
      finally
      {
        // The shutdown runs in finally, so the listener stops even when an assert fails. It is
        // told to start closing, then closed, then disposed, in that order.
        listener.StartClosing();
        listener.Close();
        listener.Dispose();
      }
    }
  }
}
