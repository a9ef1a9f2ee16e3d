/*
 * Writes job control reports into an external SQL Server database through Entity Framework,
 * keeping each report in an ExportQueue until its write is committed or failed. Init turns the
 * provider connection string and optional account into an entity connection string, reads the
 * schema version, and on a match starts draining the queue. Export clones incoming reports, queues
 * them and writes them on a background task; each Add opens its own connection, optionally under
 * impersonation, commits saved reports and fails the rest. A fully successful Add pulls the next
 * queued report, so retries run one at a time in a chain.
 */
using System;
using System.Collections.Generic;
using Com.JalteRix.VSR.Base.ModelData;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.BE.DataMgr.Base;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.DataMgr.SqlClient
{
    public class SqlClientActionReportMgr
    {
        /// <summary>
        /// Entity Framework metadata: conceptual and mapping models plus the SqlClient-specific
        /// store model, loaded from embedded resources; set as the Metadata of the entity
        /// connection string in Init.
        /// </summary>
        private static readonly string _dBMeta = "res://*/ActionReportModel.csdl|" +
                                                 "res://*/Com.JalteRix.VSR.BE.DataMgr.Base.ActionReportModel.SqlClient.ssdl|" +
                                                 "res://*/ActionReportModel.msl";
        /// <summary>
        /// Schema version the code expects; Init compares it with the SchemaVersion row read from
        /// the database.
        /// </summary>
        private int          _dbVersion;     // external database version
        
        /// <summary>
        /// Optional; with integrated security its UserName in DOMAIN\Account form is impersonated,
        /// otherwise its name and password replace the SQL credentials. Null keeps the connection
        /// string as given.
        /// </summary>
        private CItem        _dbAccount;     // account for DB access
        private bool         _dbIntegrated;  // use integarted security

        /// <summary>
        /// Static, so shared by all instances; fed with each batch's write time in milliseconds to
        /// produce the average counter.
        /// </summary>
        private static AverageEMA _WriteTimeAvg = new AverageEMA(0.3);

        /// <summary>
        /// Holds reports from Export until _ReportSuccs commits them or Export/_ReportFails fails
        /// them; GetNext supplies the reports that StartRetry writes again.
        /// </summary>
        private ExportQueue<JobControl> _myExportQueue;

        /// <summary>
        /// Set only in Init, so OpenConnection needs Init to have run first.
        /// </summary>
        private string ConnectionString { get; set; }            // build from Provider + ConnectionString

        private string ProviderConnectionString { get; set; }    // ADO.Net connect string used for external database (native SQL Server connect)

        private ServiceEventLogger   EventLogger { get; set; }
        private bool IsInitialized { get; set; }
        private int ItemCount { get; set; }

        /// <summary>
        /// Connection string with any password replaced by *****, used in log and event log text;
        /// empty if the string could not be parsed.
        /// </summary>
        public string ConnectionInfo { get; private set; }

        private string _connectionString = string.Empty;


        /// <summary>
        /// Stores settings and a masked ConnectionInfo only; no database access happens until Init.
        /// </summary>
        public SqlClientActionReportMgr(ServiceEventLogger eventlogger, string connectionString,
                                        CItem item, int dbVersion,
                                        ExportQueue<JobControl> queue)
        {
            _dbVersion          = dbVersion;
            _dbAccount          = item;
            _myExportQueue      = queue;
            EventLogger         = eventlogger;
            ProviderConnectionString = connectionString;
            SetConnectionInfo(ProviderConnectionString, true);
            IsInitialized       = false;
        }


        /// <summary>
        /// Returns true when the manager accepts writes. A version of -1 still returns true with an
        /// error logged, a mismatch returns false, and an exception while building the connection
        /// strings returns false. Example: CfgValue1 "3" with dbVersion 3 sets the perf counters,
        /// reports initialization and starts the retry chain.
        /// </summary>
        public bool Init()
        {
            try
            {
                Log.ASR.Info("Init external database connection...");
                // Cleared first; set to 1 here only after a matching schema version.
                PerfMon.SCRDatabase.ExternalDbIsOpened.Reset();

                var sqlConnectBuilder    = new System.Data.SqlClient.SqlConnectionStringBuilder(ProviderConnectionString);
                _dbIntegrated            = sqlConnectBuilder.IntegratedSecurity;
                // Integrated security keeps the string's own credentials and uses the account only
                // for impersonation later; with SQL authentication the account's name and
                // plain-text password are written into the builder.
                if (_dbIntegrated)
                {
                    if (_dbAccount != null)
                        Log.ASR.InfoFormat("Using Windows Integrated user '{0}' for external database connection.", _dbAccount.UserName);
                    else
                        Log.ASR.Info      ("Using Windows Integrated for external database connection.");
                }
                else if (_dbAccount != null)
                {
                    sqlConnectBuilder.UserID   = _dbAccount.UserName;
                    sqlConnectBuilder.Password = DPUtils.SecureStringToString(_dbAccount.Password);
                    Log.ASR.InfoFormat("Using SQL credential 'User ID={0}' for external database connection.", sqlConnectBuilder.UserID);
                }


                // Wraps the SqlClient string for Entity Framework; the provider name is the
                // SqlClientFactory namespace, System.Data.SqlClient.
                var entityConnectBuilder = new EntityConnectionStringBuilder();
                entityConnectBuilder.ProviderConnectionString = sqlConnectBuilder.ConnectionString;
                entityConnectBuilder.Provider                 = typeof (System.Data.SqlClient.SqlClientFactory).Namespace;
                entityConnectBuilder.Metadata                 = _dBMeta;
                ConnectionString = entityConnectBuilder.ConnectionString;


                // Recomputed from the final string so ConnectionInfo shows the injected user with
                // the password masked.
                SetConnectionInfo(sqlConnectBuilder.ConnectionString);


                var rt = new ASRuntime();

                // The queue is initialized before the version check, so its elements are loaded
                // even when the database later proves unusable.
                var cnt = _myExportQueue.Init();
                Log.ASR.InfoFormat("ExportQueue: {0} initial elements read from queue ({1}).", cnt, rt.Elapsed);


                var version = GetVersion();
                // -1 means the version could not be read or parsed; the manager is still marked
                // initialized, but no retry chain starts here.
                if (version < 0)
                {
                    IsInitialized = true;
                    Log.ASR.ErrorFormat("Init external database connection failed - could not read database schema version. " + "The database may not be operational!");
                }
                else if (_dbVersion == version)
                {
                    IsInitialized = true;
                    Log.ASR.InfoFormat("External database connection initialized successfully. DbSchemaVersion: {0}.", version);
                    PerfMon.SCRDatabase.ExternalDbIsOpened.Set(1);
                    PerfMon.SCRDatabase.ExternalDbErrors.Reset();
                    EventLogger.IDatabaseInitialized(ConnectionInfo);

                    StartRetry();
                }
                else
                {
                    // A mismatched schema stops all writes: Export fails new reports at once and
                    // StartRetry skips.
                    IsInitialized = false;
                    // write to log and event log
                    EventLogger.EExternalDatabaseError(ConnectionInfo, string.Format("Init external database connection failed. " +
                                                                                     "SchemaVersion {0} expected {1}. The database will NOT be operational!", version, _dbVersion));
                }
                
            }
            catch (Exception e)
            {
                IsInitialized = false;
                Log.ASR.Error(e, "Could not build connection string for external database. ");
                EventLogger.EExternalDatabaseError(e, ConnectionInfo,
                                                   "Could not build connection string for external database. The database will NOT be operational!");
            }
            return IsInitialized;
        }



        /// <summary>
        /// Reads the SchemaVersion row and parses CfgValue1 as an integer; returns -1 when the
        /// value is not a number or on any exception, which is also counted as a database error. A
        /// missing row makes First throw and also ends as -1.
        /// </summary>
        private int GetVersion()
        {
            int version = -1;
            try
            {
                BaseEntities_AppConfig d = null;


                // Integrated security with an account runs the query under that account's Windows
                // identity; the Impersonator and RuntimeLogger are disposed once the query
                // returns.
                if (_dbIntegrated && (_dbAccount != null))
                {
                    // impersonate service account for ExtDB access name format: "DOMAIN\Account"
                    var impersonationUser   = StrHelper.GetWinUsername(_dbAccount.UserName);
                    var impersonationDomain = StrHelper.GetWinDomain  (_dbAccount.UserName);
                    using (new RuntimeLogger(Log.ASR, "Impersonating ExtDB access as '{0}' in '{1}'",
                                             impersonationUser, impersonationDomain, true))
                    {
                        using (var imp = new Impersonator(impersonationUser, impersonationDomain, _dbAccount.Password))
                        {
                            d = _ExecuteGetVersion();
                        }
                    }
                }
                else
                    d = _ExecuteGetVersion();


                if (d != null)
                {
                    if (!int.TryParse(d.CfgValue1, out version))
                        version = -1;
                }
            }
            catch (Exception e)
            {
                Log.ASR.Error(e, "Failed to read external database version");
                PerfMon.SCRDatabase.ExternalDbErrors.Inc();
                PerfMon.SCRDatabase.ExternalDbIsOpened.Reset();
                EventLogger.EExternalDatabaseError(e, ConnectionInfo, "Failed to connect to the external database! Unable to read schema version");
            }
            return version;
        }

        private BaseEntities_AppConfig _ExecuteGetVersion()
        {
            BaseEntities_AppConfig result = null;
            // The context is told not to own the connection, so the outer using closes it.
            using (var connection = OpenConnection())
                using (var dbcontext = new ActionReportSqlClientEntities(connection, false))
                    result = dbcontext.BaseEntities_AppConfigSet.First(d => (d.CfgType == "SchemaVersion"));
            return result;
        }


        /// <summary>
        /// Parses the string, masks any password as *****, and stores the result in ConnectionInfo.
        /// isInitial is true only from the constructor, where a missing password is expected before
        /// Init adds the account's credentials, so the warning is skipped there.
        /// </summary>
        private void SetConnectionInfo(string connectionString, bool isInitial = false)
        {
            try
            {
                var sqlConnectBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);

                if (string.IsNullOrEmpty(sqlConnectBuilder.Password))
                {
                    if (!isInitial)
                        Log.ASR.Warn("No password defined in connection string.");
                }
                else
                    sqlConnectBuilder.Password = "*****";

                ConnectionInfo = sqlConnectBuilder.ConnectionString;
                Log.ASR.InfoFormat("Init external database ConnectionString: {0}", ConnectionInfo);
            }
            catch (Exception e)
            {
                Log.ASR.Error(e, "Could not build connectionstring for external database.");
                ConnectionInfo = string.Empty;
            }
        }


        /// <summary>
        /// After Close, Export fails every new report and StartRetry stops the chain, since both
        /// check IsInitialized.
        /// </summary>
        public void Close()
        {
            IsInitialized = false;
            PerfMon.SCRDatabase.ExternalDbIsOpened.Reset();
            _myExportQueue.Close();
        }






        /// <summary>
        /// Builds new JobControl instances with copied data and the same ID, returned as a
        /// materialized list so the queue, the background Add and the failure filter all see the
        /// same objects.
        /// </summary>
        private IEnumerable<JobControl> _MakePrivateClones(IEnumerable<JobControl> jobControls)
        {
            var result = new List<JobControl>();
            foreach (var jc in jobControls)
            {
                var clone = new JobControl();
                BaseEntity.CopyData(clone, jc);
                clone.ID = jc.ID;
                result.Add(clone);
            }
            return result;
        }




        /// <summary>
        /// The return value only says whether a background write was started, not whether it
        /// succeeded. Reports are queued first in both branches; when not initialized they are
        /// failed right away.
        /// </summary>
        public bool Export(IEnumerable<JobControl> jobControls)
        {
            jobControls = _MakePrivateClones(jobControls);

            _myExportQueue.AddElements(jobControls);

            if (IsInitialized)
                System.Threading.Tasks.Task.Run(() => { Add(jobControls); });
            else
            {
                Log.ASR.ErrorFormat("External database not operational - {0} reports failing.", jobControls.Count());
                _myExportQueue.Fail(jobControls);
            }

            return IsInitialized;
        }




        /// <summary>
        /// Takes one report from the queue and writes it on a new task; Add calls back here after a
        /// fully successful write, so queued reports are retried one after another until GetNext
        /// returns null or a write fails.
        /// </summary>
        private void StartRetry()
        {
            if (!IsInitialized)
            {
                Log.ASR.Warn("Skipping next retry: database not operational!");
                return;
            }

            var jobControl = _myExportQueue.GetNext();
            if (jobControl != null)
            {
                Log.ASR.InfoFormat("ExportQueue: Retrying {0}, RT_DBID={1}...", jobControl, jobControl.RT_DBID);
                System.Threading.Tasks.Task.Run(() => { Add(jobControl); });
            }
        }




        private void Add(JobControl jobControl)
        {
            Add(new[]{jobControl}.AsEnumerable());
        }




        /// <summary>
        /// Writes a batch, times it, then commits each saved report and fails the rest with the
        /// exception text, if any. Example: three reports where the second throws on save leave one
        /// success in jobSucc and two failures.
        /// </summary>
        private void Add(IEnumerable<JobControl> jobControls)
        {
            var rt = new ASRuntime();

            var error2 = "";
            
            var jobSucc = new List<JobControl>();
            try
            {
                if (_dbIntegrated && (_dbAccount != null))
                {
                    // impersonate service account for ExtDB access name format: "DOMAIN\Account"
                    var impersonationUser   = StrHelper.GetWinUsername(_dbAccount.UserName);
                    var impersonationDomain = StrHelper.GetWinDomain  (_dbAccount.UserName);
                    using (new RuntimeLogger(Log.ASR, string.Format("Impersonated ExtDB access as '{0}' in domain '{1}'",
                                             impersonationUser, impersonationDomain), true))
                    {
                        using (var imp = new Impersonator(impersonationUser, impersonationDomain, _dbAccount.Password))
                        {
                            _ExportEntries(jobControls, rt, jobSucc);
                        }
                    }
                }
                else
                    _ExportEntries(jobControls, rt, jobSucc);


                // Elapsed time covers impersonation and all saves; it feeds the last-write and
                // average counters only when no exception occurred.
                var rt1 = (int) rt.Elapsed.TotalMilliseconds;
                PerfMon.SCRDatabase.ExternalDbWriteTime.Set(rt1);
                PerfMon.SCRDatabase.ExternalDbWriteTimeAvg.Set(_WriteTimeAvg.AddValue(rt1));

            }
            catch (Exception e)
            {
                PerfMon.SCRDatabase.ExternalDbIsOpened.Reset();

                // No rethrow: the exception text goes into the failure report, and reports saved
                // before it still count as successes.
                error2 = e.GetInnerExceptionsString("Exception");
            }


            _ReportSuccs(rt, jobSucc);

            // With no successes every report fails; otherwise jobSucc entries are matched against
            // the same cloned instances enumerated here.
            var jobFails = (jobSucc.Count != 0) ? jobControls.Where(j => !jobSucc.Contains(j)).ToList() : jobControls;


            // Any failure ends the retry chain here; a later fully successful Add starts it again.
            if (jobFails.Count() > 0)
            {
                _ReportFails(rt, jobFails, error2);
            }
            else
            {
                StartRetry();
            }

        }



        /// <summary>
        /// Each report is saved with its own SaveChanges, so earlier reports stay written if a
        /// later one throws; the exception then leaves the loop and propagates to Add.
        /// </summary>
        private void _ExportEntries(IEnumerable<JobControl> jobControls, ASRuntime rt, List<JobControl> jobSucc)
        {
            using (var connection = OpenConnection())
            {
                // The opened flag is 1 while the connection is in use and cleared after it is
                // disposed; an exception skips the reset below, and Add resets it in its catch.
                PerfMon.SCRDatabase.ExternalDbIsOpened.Set(1);

                using (var dbcontext = new ActionReportSqlClientEntities(connection, false))
                {
                    foreach (var jc in jobControls)
                    {
                        var bejc = ConvertToExtDb(jc);

                        // use Add - copies the values of the JobControl
                        bejc = dbcontext.BaseEntities_JobControlSet.Add(bejc);

                        // save changes
                        if (dbcontext.SaveChanges() > 0)
                            jobSucc.Add(jc); // trace saved
                    }

                    // update perfmon counter for external DB
                    if (jobSucc.Count > 0)
                    {
                        // Counts all rows in the table, not just this batch, and runs only when
                        // something was saved.
                        ItemCount = dbcontext.BaseEntities_JobControlSet.Count();
                        PerfMon.SCRDatabase.ExternalDbTotal.Set(ItemCount);
                    }
                }
            }
            PerfMon.SCRDatabase.ExternalDbIsOpened.Reset();
        }



        /// <summary>
        /// Logs the failed reports by their RT_DBID list, adds their count to the error counter,
        /// and hands them back to the queue through Fail. A non-empty error gets a " - " prefix so
        /// it reads as a suffix to the count text.
        /// </summary>
        private void _ReportFails(ASRuntime rt, IEnumerable<JobControl> jobFails, string error)
        {
            var reftrace = _GetAddFailedRefs(jobFails);

            PerfMon.SCRDatabase.ExternalDbErrors.Inc(jobFails.Count());
            if (!string.IsNullOrEmpty(error))
                error = " - " + error;
            Log.ASR.ErrorFormat("Failed to write {0} reports{1}: {2} ({3})", jobFails.Count(), error, reftrace, rt.Elapsed);
            EventLogger.EExternalDatabaseError(ConnectionInfo, string.Format("Failed to write {0} reports to the external database{1} ({2})", jobFails.Count(), error, reftrace));

            _myExportQueue.Fail(jobFails);
        }



        /// <summary>
        /// Commits each saved report to the queue, logs it with the masked connection info, and
        /// counts it in ExternalDbAdded.
        /// </summary>
        private void _ReportSuccs(ASRuntime rt, IEnumerable<JobControl> jobSuccs)
        {
            foreach (var j in jobSuccs)
            {
                Log.ASR.InfoFormat("Report written to external database: {0}, {1}, '{2}', {3} ({4}). {5}",
                                   j, j.RT_DBID, j.DisplayName, j.StartUTC, rt.Elapsed, ConnectionInfo);
                PerfMon.SCRDatabase.ExternalDbAdded.Inc();

                _myExportQueue.Commit(j);
            }
        }



        private IEnumerable<BaseEntities_JobControl> ConvertToExtDb(IEnumerable<JobControl> jobControls)
        {
            var result = new List<BaseEntities_JobControl>();
            foreach (var jobControl in jobControls)
            {
                var bejc = ConvertToExtDb(jobControl);
                result.Add(bejc);
            }
            return result;
        }



        /// <summary>
        /// Stores the report's RT_DBID in the Comment column so the external row carries it; e.g.
        /// RT_DBID 42 gives Comment "42".
        /// </summary>
        private BaseEntities_JobControl ConvertToExtDb(JobControl jobControl)
        {
            var result = JobControlConvert.ToDbJobControl(jobControl);
            result.Comment = jobControl.RT_DBID.ToString();
            return result;
        }



        /// <summary>
        /// Comma-joined RT_DBID values, e.g. "12,15", used in failure messages.
        /// </summary>
        private string _GetAddFailedRefs(IEnumerable<JobControl> jobControls)
        {
            var refs = jobControls.Select(jc => jc.RT_DBID.ToString());
            return string.Join(",", refs);
        }



        /// <summary>
        /// Opens a new entity connection per call; the caller owns and disposes it. Failures are
        /// logged with the masked ConnectionInfo and rethrown.
        /// </summary>
        private EntityConnection OpenConnection()
        {
            try
            {
                var result = new EntityConnection(ConnectionString);
                result.Open();
                return result;
            }
            catch (Exception e)
            {
                Log.ASR.ErrorFormat(e, "Exception opening external database ({0})", ConnectionInfo);
                throw;
            }
        }
    }
}
