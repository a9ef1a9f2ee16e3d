/*
 * Integration tests that run PowerShell scripts through ScriptEngine and the real script host.
 * Each test instance gets its own AppEnv folders and EntityContext. Action writes a script into
 * the library, reloads the library and builds a published action linked to targets. Jobs turns
 * that action and positional values into ScriptJobPS jobs. Finish polls the engine until a job
 * exits, then takes its results and releases it. The Schedule test at the end uses none of this
 * setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.Backend;
using Com.JalteRix.VSR.BE.Backend.Execution;
using Com.JalteRix.VSR.BE.Backend.ScriptLibrary;
using Xunit;

namespace VSR.Tests
{
  // runs jobs through the engine as the service does: CreateJobs, StartJob, HasJobExited, GetResults, Release; the real SRXPSHost
  public class ExecutionTests
  {
    /// <summary>
    /// A Guid in the name gives every test instance separate data and engine folders.
    /// </summary>
    readonly AppEnv _env = TestEnv.ServiceEnv("exec-" + Guid.NewGuid().ToString("N"));
    readonly EntityContext _ctx = new EntityContext(TestEnv.Model);
    readonly string _lib;
    /// <summary>
    /// The run-as test opens its credential store with this same password, and CreateJobs receives
    /// this item.
    /// </summary>
    readonly CItem _access = new CItemImpl("", "", "access-key".StringToSecureString());

    /// <summary>
    /// The host program's path comes from ASRAdminTests.Program with ".dll" removed, so the engine
    /// receives the name without that extension.
    /// </summary>
    internal static string Runner { get { return ASRAdminTests.Program("SRXPSHost").Replace(".dll", ""); } }

    public ExecutionTests()
    {
      _lib = Path.Combine(_env.GetDataFolder(), "lib");
      Directory.CreateDirectory(_lib);
      _ctx.CreatePublishedEntity<LocalSettings>().SRInstanceName = "test";
      bool isNew;
      // __GrantEntity returns the entity with the well-known local-execution ID, creating it if
      // needed, and isNew says which happened. Naming it "Local" gives jobs on the default target
      // a display name.
      _ctx.__GrantEntity<Target>(WellKnownIDs.ID_TARGETITEM_LOCALEXECUTION, out isNew).DisplayName = "Local";
    }

    ActionContext Action(string name, string script, params TargetItem[] targets)
    {
      // Every call writes its script and reloads the whole library. The new PSScript is then found
      // by file name, and Single fails unless exactly one matches.
      File.WriteAllText(Path.Combine(_lib, name + ".ps1"), script);
      new ScriptMgr(_lib, new TagHelper(_ctx), null).ReloadScriptLibrary(_ctx);
      var action = _ctx.CreatePrivateEntity<ActionContext>();
      action.DisplayName = name;
      action.SetMyScriptProxy(_ctx.GetEntities<PSScript>().Single(s => s.DisplayName == name + ".ps1").MyScriptProxy);
      action.Publish();
      // With no targets given, the action is linked to the local execution target. Each target
      // gets its own MNActionTarget link.
      foreach (var t in targets.DefaultIfEmpty(WellKnownIDs.GetLocalExecutionTarget(_ctx)))
      {
        var mn = _ctx.CreatePrivateEntity<MNActionTarget>();
        mn.SetToM(action);
        mn.SetToN(t);
        mn.Publish();
      }
      return action;
    }

    List<ScriptJobPS> Jobs(ActionContext action, params string[] values)
    {
      var script = action.GetZombieScript(_ctx) as ScriptRef;
      var parms = new Dictionary<string, ScriptValue>(StringComparer.OrdinalIgnoreCase);
      // Values are matched by position to the script's parameters sorted by Order, so there must
      // not be more values than parameters. For Greet, "World" goes to Name and "3" to Count.
      var scriptParams = script.GetMyScriptParameters().OrderBy(p => p.Order).ToList();
      for (int i = 0; i < values.Length; i++)
        parms[scriptParams[i].Name] = new ScriptValue(scriptParams[i].Name, scriptParams[i], values[i]);
      var run = new RunParams(new RequestInfo("tester", true), action, parms, new string[0], RunFlagsHelper.InitFlagsNonInteractive());
      var job = JobControl.CreateFromStartingAction(_ctx, action, "tester");
      // CreateJobs builds one job per resolved target, so a fanout container yields several.
      return ScriptJobPS.CreateJobs(_env, _ctx, _access, null, null, null, Runner, job, run);
    }

    static JobControl Finish(ScriptEngine engine, ScriptJob job, int seconds = 60)
    {
      var until = DateTime.UtcNow.AddSeconds(seconds);
      // The loop polls every 200 ms and fails the test once the deadline passes. Results are taken
      // before Release hands the job's slot back to the engine.
      while (!engine.HasJobExited(job))
      {
        Assert.True(DateTime.UtcNow < until, "job did not finish");
        Thread.Sleep(200);
      }
      var result = job.GetResults(null);
      engine.Release(job);
      return result;
    }

    ScriptEngine Engine(byte size = 1)
    {
      // The size is how many jobs the engine runs at once; size 1 runs them one at a time.
      return new ScriptEngine(_env.GetEnginesFolder(), size);
    }

    [Fact]
    public void AJobRunsItsScriptAndBringsBackReportAndResultMessage()
    {
      // The pipeline output "Hello World x3" goes into the report. $SRXEnv.ResultMessage becomes
      // the job's result message.
      var action = Action("Greet", "param([string]$Name, [int]$Count)\n\"Hello $Name x$Count\"\n$SRXEnv.ResultMessage = \"Greeted $Name\"\n");
      var jobs = Jobs(action, "World", "3");
      var engine = Engine();
      Assert.True(engine.StartJob(jobs.Single(), null));
      var job = Finish(engine, jobs.Single());

      Assert.Contains("Hello World x3", job.OutReportString);
      Assert.Equal("Greeted World", job.OutResultMessage);
      Assert.False(job.IsError, job.OutErrorString);
      Assert.True(job.OutRuntime > 0);
      Assert.False(job.Running);
    }
  
    [Fact]
    public void AThrowingScriptGivesAnErrorWithItsReport()
    {
      var action = Action("Fail", "'before'\nthrow 'it broke'\n");
      var job = Jobs(action).Single();
      var engine = Engine();
      engine.StartJob(job, null);
      var result = Finish(engine, job);
      Assert.True(result.IsError);
      // The thrown text ends up in the job's error string, which marks the job as failed.
      Assert.Contains("it broke", result.OutErrorString);
    }

    [Fact]
    public void CancelStopsALongScript()
    {
      var action = Action("Sleep", "Start-Sleep -Seconds 60\n");
      var job = Jobs(action).Single();
      var engine = Engine();
      engine.StartJob(job, null);
      // The three-second wait lets the script start. Finish allows only 40 s while the script
      // sleeps 60, so the job must end through the cancel. The error carries both the given reason
      // and the engine's cancellation text.
      Thread.Sleep(3000);
      engine.CancelJobAsync(job, "Stopped by test");
      var result = Finish(engine, job, 40);
      Assert.True(result.IsError);
      Assert.Contains("Stopped by test", result.OutErrorString);
      Assert.Contains("Execution cancelled", result.OutErrorString);
    }

    [Fact]
    public void AnEngineOfOneRunsTwoJobsOneAfterTheOther()
    {
      var action = Action("Quick", "'quick'\n");
      var first = Jobs(action).Single();
      var second = Jobs(action).Single();
      var engine = Engine();
      Assert.True(engine.StartJob(first, null));
      // With an engine of size 1, a running job keeps the engine busy. It is free again once
      // Finish has released the first job.
      Assert.False(engine.IsEngineFree());
      Assert.Contains("quick", Finish(engine, first).OutReportString);
      Assert.True(engine.IsEngineFree());
      Assert.True(engine.StartJob(second, null));
      Assert.Contains("quick", Finish(engine, second).OutReportString);
    }

    [Fact]
    public void AContainerFansOutIntoAJobPerTargetAndOneSummary()
    {
      var container = _ctx.CreatePublishedEntity<TargetContainer>();
      container.DisplayName = "Both";
      container.ContainerMode = TargetContainerMode.fanout;
      // One container in fanout mode with two targets whose computer names are "" and ".". Each
      // target is linked through MNContainerTarget.
      foreach (var name in new[] { "", "." })
      {
        var t = _ctx.CreatePublishedEntity<Target>();
        t.DisplayName = "T" + name;
        t.ComputerName = name;
        var mn = _ctx.CreatePrivateEntity<MNContainerTarget>();
        mn.SetToM(container);
        mn.SetToN(t);
        mn.Publish();
      }
      var action = Action("Where", "'ran'\n", container);
      var jobs = Jobs(action);
      Assert.Equal(2, jobs.Count);
      // A copy of the first job's control becomes the summary job. The reporter tracks the two
      // child jobs under it.
      var bulk = ScriptJob.CopyJobControl(jobs[0]._Job);
      var reporter = new BulkReporter();
      reporter.AddBulkJob(bulk, new RunParams(null, action, new Dictionary<string, ScriptValue>(), null, null), jobs.Select(j => j._Job));
      // Size 2 lets both child jobs run at once.
      var engine = Engine(2);
      foreach (var job in jobs)
        Assert.True(engine.StartJob(job, null));
      // The reporter yields nothing while children are unfinished. After both finish, it returns
      // the same summary object with one "+ " report line per target.
      Assert.Empty(reporter.GetFinishedBulkJobs());
      foreach (var job in jobs)
        Finish(engine, job);
      var summary = reporter.GetFinishedBulkJobs().Single();
      Assert.Same(bulk, summary);
      Assert.Contains("(2 targets)", summary.InTarget);
      Assert.False(summary.IsError, summary.OutErrorString);
      Assert.Equal(2, summary.OutReportString.Split('\n').Count(l => l.StartsWith("+ ")));
    }

    [Fact]
    public void ARemoteTargetIsTriedOverWSManAndItsFailureReported()
    {
      var remote = _ctx.CreatePublishedEntity<Target>();
      remote.DisplayName = "Remote";
      // The ".invalid" top-level domain is reserved and never resolves, so the remote connection
      // must fail.
      remote.ComputerName = "remote.invalid";
      var job = Jobs(Action("Remote", "'remote'\n", remote)).Single();
      var engine = Engine();
      engine.StartJob(job, null);
      var result = Finish(engine, job);
      Assert.True(result.IsError);
      // The job's target shows the computer name in brackets before the target's display name.
      Assert.Equal("[remote.invalid] Remote", result.InTarget);
      Assert.Contains("WSMan", result.OutErrorString);
    }

    [Fact]
    public void ARunAsWithAWrongPasswordFailsWithTheLogonError()
    {
      // The users file under the test Windows root receives the account with its right password.
      // The credential store holds a different one, so the logon must fail.
      File.AppendAllText(Path.Combine(TestEnv.WindowsRoot, "users"), "DOM\\runner:right\n");
      using (var store = new Com.JalteRix.Shared.CredStore.CredManStore(_access.Password, null))
        Assert.True(string.IsNullOrEmpty(store.SetItem(new CItemImpl("ASR0:runner", @"DOM\runner", "wrong".StringToSecureString()))));
      var cred = _ctx.CreatePublishedEntity<UserCredentials>();
      cred.DisplayName = "Runner";
      cred.Username = @"DOM\runner";
      cred.CredManKey = "ASR0:runner";
      cred.StoreMode = PwdSource.CREDMAN_LOCAL;
      var action = Action("RunAs", "'as runner'\n");
      action.PreferMyUserCredential = true;
      action.SetMyUserCredential(cred);
      var job = Jobs(action).Single();
      // The logon happens inside StartJob, which returns false and leaves the error on the job.
      // The message names the credential by its display name.
      Assert.False(Engine().StartJob(job, null));
      Assert.True(job._Job.IsError);
      Assert.Contains("Unable to start SRXPSHost process as user 'Runner'", job._Job.OutErrorString);
    }

    [Fact]
    public void ScheduleGivesTheNextRunTimeOrItsParseError()
    {
      var now = new DateTime(2026, 12, 10, 10, 30, 0);   // a Thursday
      // Every pattern is evaluated from the same start time against its asserted next run.
      Assert.Equal(new DateTime(2026, 12, 10, 12, 15, 0), new Schedule("12;15;1,2,3,4,5,6,7;;").NextSchedule(now));
      Assert.Equal(new DateTime(2026, 12, 10, 10, 45, 0), new Schedule("M;15").NextSchedule(now));
      Assert.Equal(new DateTime(2027, 1, 1, 6, 0, 0), new Schedule("X;6;0;1").NextSchedule(now));
      Assert.Equal(new DateTime(2027, 3, 1, 6, 0, 0), new Schedule("6;0;;6;3").NextSchedule(now));   // once, on the first day of March
      // An empty or non-numeric minutes part leaves the schedule inactive. An inactive schedule
      // returns DateTime.MinValue, and its parse error names the Minutes field.
      Assert.False(new Schedule("M;").Active);
      var broken = new Schedule("M;abc");
      Assert.False(broken.Active);
      Assert.Equal(DateTime.MinValue, broken.NextSchedule(now));
      Assert.Contains("Minutes", broken.DbgParseError);
    }
  }
}
