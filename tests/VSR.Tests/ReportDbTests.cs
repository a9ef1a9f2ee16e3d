/*
 * Exercises the local report database through ActionReportMgr and the export of jobs into an
 * external database through SqlClientActionReportMgr with an ExportQueue, using SQLite files for
 * both. Each test gets its own folder, while one logger is built once by the static initializer,
 * which also opens a first local manager before any test builds its own. The helpers create jobs,
 * run raw SQL, count rows and read the stored schema version, so assertions check the files
 * directly instead of asking the managers. CreateExternal lays down the external tables with a
 * chosen schema version, which lets tests build older, matching or mismatched databases.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.DataMgr.SqlClient;
using Com.JalteRix.VSR.BE.DataMgr.SqlCe;
using Xunit;

namespace VSR.Tests
{
  // the local report database as AppSystem holds it, and the export into the external one (SQL Server, here its SQLite stand-in)
  [Collection("ReportDb")]
  public class ReportDbTests
  {
    /// <summary>
    /// A new GUID per instance, and xUnit creates one instance per test, so every test starts from
    /// its own empty report folder.
    /// </summary>
    readonly string _folder = Path.Combine(TestEnv.WindowsRoot, "reportdb-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Every job built by Job in one test is created in this one context.
    /// </summary>
    readonly EntityContext _ctx = new EntityContext(TestEnv.Model);
    /// <summary>
    /// Because this is a static field initializer, _Events and its first local manager run before
    /// any test constructs a manager of its own.
    /// </summary>
    static readonly ServiceEventLogger Events = _Events();

    // as AppSystem does: the local database first, which sets the process's database configuration
    static ServiceEventLogger _Events()
    {
      // The source is registered before the logger uses it; tests later search the shared
      // application.log for the messages written under it.
      EventlogWriter.RegisterEventSource("VSR ReportDb Test");
      var events = new ServiceEventLogger("VSR ReportDb Test");
      // The instance is thrown away, so only its construction counts; its folder is kept apart
      // from all per-test folders.
      new ActionReportMgr(events, Path.Combine(TestEnv.WindowsRoot, "reportdb-first"));
      return events;
    }

    /// <summary>
    /// The strings are derived from name so jobs can be told apart after a round trip: Job("two",
    /// true) gets "report of two", "it broke" and "done two".
    /// </summary>
    JobControl Job(string name, bool error = false)
    {
      var jc = _ctx.CreatePublishedEntity<JobControl>();
      jc.DisplayName = name;
      jc.StartUTC = DateTime.UtcNow;
      jc.InParams = "$Name";
      jc.InTarget = "local";
      jc.InUser = "tester";
      jc.Owner = "tester";
      jc.OutReportString = "report of " + name;
      // A job without error gets an empty error string, not null.
      jc.OutErrorString = error ? "it broke" : "";
      jc.OutResultMessage = "done " + name;
      jc.IsError = error;
      return jc;
    }

    /// <summary>
    /// Opens a new connection per call and runs the whole text as one command, so the
    /// semicolon-separated batch in CreateExternal runs in one call.
    /// </summary>
    static void Sql(string file, string sql)
    {
      using (var c = new SQLiteConnection("Data Source=" + file))
      {
        c.Open();
        var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// The query is concatenated from table and where, so callers pass literal SQL; SQLite returns
    /// COUNT(*) as a long, hence the cast, and the default 1=1 counts every row.
    /// </summary>
    internal static long Count(string file, string table, string where = "1=1")
    {
      using (var c = new SQLiteConnection("Data Source=" + file))
      {
        c.Open();
        var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM " + table + " WHERE " + where;
        return (long)cmd.ExecuteScalar();
      }
    }

    // the tables of the external database, as a database administrator creates them
    internal static void CreateExternal(string file, int version)
    {
      // The version goes in as text in CfgValue1, which is what _Version reads back; the refusal
      // test writes DBVersion - 1 here.
      Sql(file, "CREATE TABLE BaseEntities_AppConfigSet (Id integer PRIMARY KEY AUTOINCREMENT, CfgType nvarchar(100) NOT NULL, CfgValue1 nvarchar(100), CfgValue2 bigint, " +
                "LastChanged datetime NOT NULL, Created datetime NOT NULL, DisplayName nvarchar(100) NOT NULL, Comment nvarchar(100));" +
                "INSERT INTO BaseEntities_AppConfigSet (CfgType, CfgValue1, LastChanged, Created, DisplayName) VALUES ('SchemaVersion', '" + version + "', '2026-01-01', '2026-01-01', 'SchemaVersion');" +
                "CREATE TABLE BaseEntities_JobControlSet (Id integer PRIMARY KEY AUTOINCREMENT, IsError bit NOT NULL, StartUTC datetime NOT NULL, InParams nvarchar(4000) NOT NULL, " +
                "InTarget nvarchar(4000) NOT NULL, InUser nvarchar(4000) NOT NULL, MyContext_Id bigint NOT NULL, MyUsedTarget_Id bigint, MyUsedUserCredentials_Id bigint, DisplayName nvarchar(256), " +
                "Comment nvarchar(256), Created datetime, LastChanged datetime, OutRuntime int NOT NULL, OutNumErrors bigint NOT NULL, OutReportString ntext NOT NULL, OutSerializedPSObjects nvarchar(4000), " +
                "TagNames nvarchar(4000), OutMetaReport ntext, MyScriptProxy_Id bigint NOT NULL, Owner nvarchar(256) NOT NULL, OutResultMessage nvarchar(4000), RunFlags int, Reason nvarchar(4000), " +
                "AsyncExec bit, OutErrorString nvarchar(4000), SRInstance nvarchar(256), SourceIP nvarchar(256), ExecutionSource int, MyQuery_Id bigint, MyOwner_Id bigint, OutResultLink nvarchar(4000));");
    }

    [Fact]
    public void FinishedJobsAreKeptAndTheirReportsComeBack()
    {
      var mgr = new ActionReportMgr(Events, _folder);
      // On an empty folder Init must create the database and stamp it with AppStrings.DBVersion.
      Assert.True(mgr.Init());
      Assert.Equal(AppStrings.DBVersion.ToString(), _Version(mgr.DatabaseFile));

      var jobs = new[] { Job("one"), Job("two", true), Job("three") };
      // Add must store all three jobs in one call and give each a nonzero RT_DBID.
      Assert.True(mgr.Add(jobs));
      Assert.All(jobs, j => Assert.NotEqual(0, j.RT_DBID));
      // CleanEntryDetails empties the details of the in-memory job, as the empty report string of
      // the second job shows, while its row stays in the file.
      foreach (var j in jobs)
        Assert.True(mgr.CleanEntryDetails(j));
      Assert.Equal("", jobs[1].OutReportString);

      // A second manager on the same folder shows the rows survived, counted straight from the
      // file.
      var again = new ActionReportMgr(Events, _folder);
      Assert.True(again.Init());
      Assert.Equal(3, Count(again.DatabaseFile, "BaseEntities_JobControlSet"));
      // FillEntryDetails restores report, error and result message from the stored row, and
      // returns false for a job that was never added.
      Assert.True(again.FillEntryDetails(jobs[1]));
      Assert.Equal("report of two", jobs[1].OutReportString);
      Assert.Equal("it broke", jobs[1].OutErrorString);
      Assert.Equal("done two", jobs[1].OutResultMessage);
      Assert.False(again.FillEntryDetails(Job("never stored")));
    }

    [Fact]
    public void AnOlderDatabaseIsUpgraded()
    {
      Directory.CreateDirectory(_folder);
      string file = Path.Combine(_folder, AppStrings.ReportDBFile);
      // Builds an older database: the version-5 layout with table names lacking the Set suffix and
      // one job row, so the upgrade has to rename tables and keep data.
      CreateExternal(file, 5);
      Sql(file, "ALTER TABLE BaseEntities_AppConfigSet RENAME TO BaseEntities_AppConfig; ALTER TABLE BaseEntities_JobControlSet RENAME TO BaseEntities_JobControl;" +
                "INSERT INTO BaseEntities_JobControl (IsError, StartUTC, InParams, InTarget, InUser, MyContext_Id, OutRuntime, OutNumErrors, OutReportString, MyScriptProxy_Id, Owner) " +
                "VALUES (0, '2026-01-01', '', '', '', 1, 0, 0, 'old report', 1, 'x')");
      var mgr = new ActionReportMgr(Events, _folder);
      Assert.True(mgr.Init());
      // After Init the old row is found under the renamed table, and a SchemaVersionMin entry has
      // been added to the config table.
      Assert.Equal(1, Count(file, "BaseEntities_JobControlSet"));
      Assert.Equal(1, Count(file, "BaseEntities_AppConfigSet", "CfgType = 'SchemaVersionMin'"));
      // New jobs then land in the renamed table beside the old row, giving two.
      Assert.True(mgr.Add(Job("new")));
      Assert.Equal(2, Count(file, "BaseEntities_JobControlSet"));
    }

    [Fact]
    public void JobsAreExportedAndWaitInTheQueueWhileTheExternalDatabaseIsAway()
    {
      // The external folder does not exist yet, so the first Init cannot read a schema version.
      string dir = Path.Combine(_folder, "external");
      string file = Path.Combine(dir, "ext.db");
      var queue = new ExportQueue<JobControl>(Events, new MyQueueElementFactory());
      var export = new SqlClientActionReportMgr(Events, "Data Source=" + file, null, AppStrings.DBVersion, queue);
      Assert.True(export.Init());   // "may not be operational": the version could not be read
      // The reason is checked in the shared event log file the logger writes.
      Assert.Contains("Unable to read schema version", File.ReadAllText(Path.Combine(TestEnv.WindowsRoot, "eventlog", "application.log")));
      var local = new ActionReportMgr(Events, _folder);
      Assert.True(local.Init());
      var jobs = new[] { Job("a"), Job("b") };
      // Jobs are stored locally first; Export queues them, and while the database is unreachable
      // they stay queued, so HasNext turns true within 20 seconds.
      local.Add(jobs);   // exported jobs are those of the local database
      export.Export(jobs);
      Assert.True(SpinWait.SpinUntil(() => queue.HasNext(), 20000));

      // Creating the folder and the tables with the matching version and calling Init again lets
      // the queue drain: both queued rows arrive without a second Export.
      Directory.CreateDirectory(dir);
      CreateExternal(file, AppStrings.DBVersion);
      Assert.True(export.Init());
      Assert.True(SpinWait.SpinUntil(() => Count(file, "BaseEntities_JobControlSet") == 2, 20000));
      // A later job goes through the working connection and is found by its DisplayName.
      var c = Job("c");
      local.Add(c);
      export.Export(new[] { c });
      Assert.True(SpinWait.SpinUntil(() => Count(file, "BaseEntities_JobControlSet", "DisplayName = 'c'") == 1, 20000));
      export.Close();
    }

    [Fact]
    public void AnExternalDatabaseOfAnotherVersionIsRefused()
    {
      Directory.CreateDirectory(_folder);
      string file = Path.Combine(_folder, "other.db");
      // One version below the expected one makes Init return false, unlike the unreadable case,
      // which returns true.
      CreateExternal(file, AppStrings.DBVersion - 1);
      var export = new SqlClientActionReportMgr(Events, "Data Source=" + file, null, AppStrings.DBVersion,
                                                new ExportQueue<JobControl>(Events, new MyQueueElementFactory()));
      Assert.False(export.Init());
      // The message names the found version first, then the expected one: with a DBVersion of 7 it
      // reads "SchemaVersion 6 expected 7".
      Assert.Contains(string.Format("SchemaVersion {0} expected {1}", AppStrings.DBVersion - 1, AppStrings.DBVersion),
                      File.ReadAllText(Path.Combine(TestEnv.WindowsRoot, "eventlog", "application.log")));
    }

    /// <summary>
    /// Reads the version row as text; when no row matches, ExecuteScalar returns null and the cast
    /// gives null.
    /// </summary>
    static string _Version(string file)
    {
      using (var c = new SQLiteConnection("Data Source=" + file))
      {
        c.Open();
        var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT CfgValue1 FROM BaseEntities_AppConfigSet WHERE CfgType = 'SchemaVersion'";
        return (string)cmd.ExecuteScalar();
      }
    }
  }
}
