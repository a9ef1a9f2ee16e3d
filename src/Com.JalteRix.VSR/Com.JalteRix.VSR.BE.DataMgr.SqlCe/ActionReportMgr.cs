/*
 * Keeps finished jobs with their reports in a local SQLite database through Entity Framework 6.
 * The constructor builds one entity connection string and sets the process-wide EF configuration,
 * and Init must create or upgrade the schema before the other calls are useful. Add writes jobs
 * and gives each its row ID in RT_DBID. FillEntryDetails and CleanEntryDetails take that ID as the
 * sign that a job is stored. Each call opens its own short-lived context, and HandleDbCeError
 * moves a damaged file aside so initialization can try again.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.IO;
using System.Linq;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.DataMgr.Base;

namespace Com.JalteRix.VSR.BE.DataMgr.SqlCe
{
    /// <summary>
    /// The local action-report database: finished jobs are added with their reports, which are then taken out of the
    /// entities (CleanEntryDetails) and put back on demand (FillEntryDetails).
    /// </summary>
    public class ActionReportMgr : IActionReportMgr
    {
        /// <summary>
        /// These are the embedded Entity Framework metadata resources (conceptual model, storage
        /// model and mapping), joined by '|' as entity connection strings require.
        /// </summary>
        private static readonly string _dBMeta = "res://*/ActionReportModel.csdl|" +
                                                 "res://*/Com.JalteRix.VSR.BE.DataMgr.Base.ActionReportModel.SqlCe.ssdl|" +
                                                 "res://*/ActionReportModel.msl";
        /// <summary>
        /// Serializes the database work of Init, Add and FillEntryDetails on this instance.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ServiceEventLogger _eventLogger;
        private readonly string _connectionString;

        public string DatabaseFile { get; private set; }

        public ActionReportMgr(ServiceEventLogger eventLogger, string dbFolder)
        {
            _eventLogger = eventLogger;
            Directory.CreateDirectory(dbFolder);
            DatabaseFile = Path.Combine(dbFolder, AppStrings.ReportDBFile);
            var builder = new EntityConnectionStringBuilder
            {
                Provider = "System.Data.SQLite.EF6",
                ProviderConnectionString = "Data Source=" + DatabaseFile,
                Metadata = _dBMeta
            };
            _connectionString = builder.ConnectionString;
            // This is a static member, so the logger of the manager constructed last is the one
            // the initializer uses.
            ActionReportDBInitializer.EventLogger = eventLogger;
            try
            {
                // EF6 takes one code-based configuration per app domain. When one is already set
                // or in use, the InvalidOperationException is only logged, and the earlier
                // configuration stays in force.
                DbConfiguration.SetConfiguration(new SqlCeDbConfiguration(dbFolder, builder.ProviderConnectionString));
            }
            catch (InvalidOperationException ex)
            {
                Log.ASR.DebugFormat("Database configuration of this process set already: {0}", ex.Message);
            }
        }

        /// <summary>Creates or upgrades the database (ActionReportDBInitializer); false if it can't be used.</summary>
        public bool Init()
        {
            try
            {
                lock (_lock)
                    using (var ctx = _Open())
                    {
                        // Passing true runs the initializer even if the database was already
                        // initialized in this app domain, so creation or upgrade errors land in
                        // the catch below.
                        ctx.Database.Initialize(true);
                        PerfMon.SCRDatabase.LocalDbEntries.Set(ctx.BaseEntities_JobControlSet.Count());
                    }
                Log.ASR.InfoFormat("Local database initialized: {0}", DatabaseFile);
                return true;
            }
            catch (Exception ex)
            {
                Log.ASR.Error(ex, "Local database initialization failed.");
                _eventLogger?.ELocalDatabaseError(ex, DatabaseFile, "Local database initialization failed");
                return false;
            }
        }

        public bool Add(JobControl jobControl)
        {
            return Add(new[] { jobControl });
        }

        /// <summary>Stores the jobs with their reports; each gets the ID of its row (RT_DBID).</summary>
        public bool Add(IEnumerable<JobControl> jobControls)
        {
            var rt = new ASRuntime();
            try
            {
                lock (_lock)
                    using (var ctx = _Open())
                    {
                        // ToList runs the conversion and the Add once, before SaveChanges; a lazy
                        // query would add the entities again when the loop below enumerates it.
                        // Each job is paired with its tracked row so that the row's key can be
                        // copied back.
                        var rows = jobControls.Select(jc => new { jc, row = ctx.BaseEntities_JobControlSet.Add(JobControlConvert.ToDbJobControl(jc)) }).ToList();
                        ctx.SaveChanges();
                        // SaveChanges has filled each row's store-generated Id, and copying it
                        // into RT_DBID marks the job as stored. If saving throws, no job gets an
                        // ID and false is returned. With no jobs, nothing is written and true is
                        // returned.
                        foreach (var r in rows)
                            r.jc.RT_DBID = r.row.Id;
                        PerfMon.SCRDatabase.LocalDbAddSinceRestart.Inc(rows.Count);
                        PerfMon.SCRDatabase.LocalDbWriteTime.Set((int)rt.Elapsed.TotalMilliseconds);
                    }
                return true;
            }
            catch (Exception ex)
            {
                Log.ASR.Error(ex, "Failed to write reports to the local database.");
                _eventLogger?.ELocalDatabaseError(ex, DatabaseFile, "Failed to write reports");
                return false;
            }
        }

        /// <summary>Puts the stored report, errors and output objects back into the job.</summary>
        public bool FillEntryDetails(JobControl jc)
        {
            if (jc == null || jc.RT_DBID == 0)
                return false;
            lock (_lock)
                using (var ctx = _Open())
                {
                    var row = ctx.BaseEntities_JobControlSet.Find(jc.RT_DBID);
                    JobControlConvert.FillJobControl(row, jc);
                    // The result tells whether a row with that ID exists. Unlike Add, errors here
                    // are not caught and reach the caller.
                    return row != null;
                }
        }

        /// <summary>Takes the report out of a job that is stored.</summary>
        public bool CleanEntryDetails(JobControl jc)
        {
            if (jc == null || jc.RT_DBID == 0)
                return false;
            // Only the job in memory is cleared; its row stays, so FillEntryDetails can restore
            // the report later through RT_DBID.
            JobControlConvert.CleanJobControl(jc);
            return true;
        }

        private ActionReportEntities _Open()
        {
            // Passing true hands ownership of the EntityConnection to the context, so disposing
            // the context also disposes the connection.
            return new ActionReportEntities(new EntityConnection(_connectionString), true);
        }

        /// <summary>
        /// Handles an error of the database initialization: a file that is no database is moved aside (".bad") so that
        /// the initialization can start over with a new one; true if it should be tried again.
        /// </summary>
        public static bool HandleDbCeError(ActionReportEntities context, Exception x)
        {
            var file = new System.Data.SQLite.SQLiteConnectionStringBuilder(context.Database.Connection.ConnectionString).DataSource;
            // The text is searched across all inner exceptions. Any other error, or a file that
            // doesn't exist, returns false and is not retried.
            bool notADatabase = x.GetInnerExceptionsString().IndexOf("not a database", StringComparison.OrdinalIgnoreCase) >= 0;
            if (!notADatabase || !File.Exists(file))
                return false;
            context.Database.Connection.Close();
            // Closing the connection and clearing the pools leaves no pooled connection holding
            // the file open while it is moved.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Log.ASR.WarnFormat("Local database damaged, moved aside: {0}", file);
            // The overwrite flag replaces a .bad file left by an earlier move.
            File.Move(file, file + ".bad", true);
            return true;
        }
    }
}
