/*
 * Builds and owns the service's parts in a fixed order. The constructor sets up the configuration,
 * the licence, the credential access key, the script library, the stages and reports, the optional
 * SQL export and mail notifier, the engine, the queries and the scheduler, and then registers the
 * periodic workers that drive them. Jobs go from RunJob into the _Waiting queue, move to _Running
 * while the engine has a free slot, and are collected by _CheckJobs, which hands each result to
 * _Finish for reporting, export and mail; _jobLock guards both lists. Configuration changes are
 * not written at once: RequestSaving sets a flag that a worker acts on each second, and Dispose
 * ends with a final save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.Backend;
using Com.JalteRix.VSR.BE.Backend.Execution;
using Com.JalteRix.VSR.BE.Backend.ScriptLibrary;
using Com.JalteRix.VSR.BE.DataMgr.SqlClient;
using Com.JalteRix.VSR.BE.DataMgr.SqlCe;
using Com.JalteRix.VSR.BE.EMail;
using Com.JalteRix.VSR.BE.License;
using Com.JalteRix.VSR.BE.Queries;

namespace Com.JalteRix.VSR.BE.ResourceMgr {

    /// <summary>
    /// The core of the service: it owns the configuration, the script library, the engine that runs the jobs, the
    /// scheduler, the queries, the report databases and the e-mail connectors, and does their periodic work.
    /// </summary>
    public class AppSystem : IConfigSaver, IDisposable {
        /// <summary>
        /// Period of the worker that collects finished jobs and starts waiting ones.
        /// </summary>
        private static readonly int _WORKER_MS_ = 500;

        /// <summary>
        /// Guards _Running, _Waiting and the script library reload, so no job starts or is
        /// collected while the library changes.
        /// </summary>
        private readonly object _jobLock = new object();
        private readonly List<ScriptJob> _Running = new List<ScriptJob>();
        private readonly Queue<ScriptJob> _Waiting = new Queue<ScriptJob>();
        private readonly PMWorkerFactory _Workers = new PMWorkerFactory();
        private readonly ScriptMgr _ScriptMgr;
        private readonly ScriptEngine _Engine;
        private readonly BulkReporter _BulkReporter = new BulkReporter();
        private readonly BulkMgr _BulkMgr;
        private readonly QueryHandler _Queries;
        private readonly ScriptLibChecker _LibChecker;
        private readonly SqlClientActionReportMgr _Export;
        private readonly EmailNotifier _Notifier;
        private readonly TokenMgr _Tokens;
        private readonly CItem _Access;
        private readonly string _Runner;
        private LicInfo _License;
        /// <summary>
        /// volatile because request threads set it while the ConfigSaver worker reads and clears
        /// it.
        /// </summary>
        private volatile bool _SaveRequested;

        /// <param name="runner">The SRXPSHost program; by default the one beside this program.</param>
        public AppSystem(AppEnv env, ServiceEventLogger eventLogger, string runner = null) {
            AppEnvCfg = env;
            EventLogger = eventLogger;
            // The default runner is the file name of AppStrings.SRXPSHost without its extension,
            // in this program's base directory.
            _Runner = runner ?? Path.Combine(AppContext.BaseDirectory, Path.GetFileNameWithoutExtension(AppStrings.SRXPSHost));
            LicenseOperations.EventLogger = eventLogger;
            // The configuration loads first: SystemEntityContext and every step below read it.
            ConfigHandler = _LoadConfig();
            var ctx = SystemEntityContext;
            string licerror;
            _License = LicenseOperations.ReadLicense(ctx, out licerror);
            // _LoadConfig granted AppStats 1, so it exists here; with no licence the limit is 0.
            ctx.GetEntity<AppStats>(1).RT_EndUserLimit = _License == null ? 0 : _License.EndUserLimit;   // the statistics report the licence's limit
            // This key opens the Credential Manager items for SetItem, DeleteItem, query
            // credentials and the jobs.
            _Access = new CItemImpl("", "", _GetAccessKey());

            SystemTagHelper = new TagHelper(ctx);
            Directory.CreateDirectory(env.GetScriptMgrFolder());   // a new installation's library is empty
            _ScriptMgr = new ScriptMgr(env.GetScriptMgrFolder(), SystemTagHelper, eventLogger, true);
            StageMgr = new StageMgr(env);
            ReportMgr = new ActionReportMgr(eventLogger, env.GetLocalDataFolder());
            ReportMgr.Init();
            var sql = ctx.GetEntity<SQLConnect>(WellKnownIDs.ID_CONNECT_SQL);
            string sqlConnection = LicenseOperations.GetData(AppStrings.SQLConnect);   // where the PowerShell module keeps it
            // The SQL export is set up only when the connector exists, is active and a connection
            // string is stored; without a CredUser it gets no account.
            if (sql != null && sql.Active && !string.IsNullOrEmpty(sqlConnection)) {
                var sqlAccount = string.IsNullOrEmpty(sql.CredUser) ? null : _GetConnectorItem(LicStore.CREDSTOREKEY_SQL, sql.CredUser);
                _Export = new SqlClientActionReportMgr(eventLogger, sqlConnection, sqlAccount,
                                                       AppStrings.DBVersion, new ExportQueue<JobControl>(eventLogger, new MyQueueElementFactory()));
                _Export.Init();
            }
            _BulkMgr = new BulkMgr(env.GetResultFilesFolder(), "ResultFiles");
            // At startup, result files older than the configured age are removed.
            _BulkMgr.Cleanup(env.GetResultFilesAge());
            _Engine = new ScriptEngine(env.GetEnginesFolder(), env.GetPSEngines());
            var eoc = ctx.GetEntity<EmailOutConnect>(WellKnownIDs.ID_CONNECT_EOUT);
            // The notifier is created whenever the outbound mail connector entity exists.
            if (eoc != null)
                _Notifier = new EmailNotifier(eventLogger, eoc, _GetConnectorItem(LicStore.CREDSTOREKEY_EOUT, eoc.CredUser));
            var pwd = WellKnownIDs.GetPwdConnector(ctx);
            // TokenMgr exists only when the password connector was active at startup; _PwdAccount
            // depends on that.
            if (pwd != null && pwd.Active)
                _Tokens = new TokenMgr(pwd);

            // RunnerService comes before QueryHandler and ActionScheduler, which both take it.
            RunnerService = new RunnerService(this);
            _Queries = new QueryHandler(env, ctx, new CredBucketMulti(_GetQueryCredential), RunnerService, eventLogger);
            _Queries.SyncASRChoiceRefs(true);
            // Runs after _Queries exists, since the reload syncs the query choice references.
            ReloadScriptLibrary();
            _ScriptMgr.MatchScriptProxies(ctx, true);
            // Periods: scheduler 1 second, queries 1 minute, library check 10 seconds, job worker
            // 500 ms, config saver 1 second.
            Scheduler = new ActionScheduler(this, RunnerService).Start(_Workers, 1000);
            _Queries.Start(_Workers, 1000 * 60);
            _LibChecker = new ScriptLibChecker(this, env.GetScriptReloadIntervalMins()).Start(_Workers, 1000 * 10);
            _Notifier?.Start(_Workers, 1000, 10);
            _Workers.StartNewPeriodic((task, obj) => _CheckJobs(), "ScriptEngine", _WORKER_MS_);
            _Workers.StartNewPeriodic((task, obj) => _SaveIfRequested(), "ConfigSaver", 1000);
        }

        #region Members of the service's parts

        public IEntitiesHandler ConfigHandler { get; private set; }
        public EntityContext SystemEntityContext { get { return ConfigHandler.GetCtx(); } }
        public AppEnv AppEnvCfg { get; private set; }
        public ServiceEventLogger EventLogger { get; private set; }
        public RunnerService RunnerService { get; private set; }
        public TagHelper SystemTagHelper { get; private set; }
        public StageMgr StageMgr { get; private set; }
        public ActionReportMgr ReportMgr { get; private set; }
        public ActionScheduler Scheduler { get; private set; }
        public IEmailNotifier Notifier { get { return _Notifier; } }
        public string BEUserName { get { return WinHelper.GetCurrentIdentityName(); } }

        public LicInfo GetCurrentLicense() { return _License; }
        public bool GetStartASREnabled() { return AppEnvCfg.GetStartASREnabled(); }
        public long GetStartASRDynTargetMode() { return AppEnvCfg.GetStartASRDynTargetMode(); }
        public bool GetStartASRDynTargetForce() { return AppEnvCfg.GetStartASRDynTargetForce(); }
        public long GetISEMode() { return AppEnvCfg.GetISEMode(); }
        public bool GetCheckInRequiresComment() { return AppEnvCfg.GetCheckInRequiresComment(); }

        public LicInfo RegisterDemoVersion(RequestInfo reqInfo, LicInfo licDummy) {
            string error;
            if (!LicenseOperations.RegisterDemoVersion(licDummy, out error))
                throw new Exception(error);
            _License = LicenseOperations.ReadLicense(SystemEntityContext, out error);
            SystemEntityContext.GetEntity<AppStats>(1).RT_EndUserLimit = _License == null ? 0 : _License.EndUserLimit;
            return _License;
        }

        #endregion

        #region Configuration

        /// <summary>Loads the configuration as the installer and ConfigHelper keep it: created when missing, backed up, stamped.</summary>
        private IEntitiesHandler _LoadConfig() {
            var env = AppEnvCfg;
            // The model registry is registered on first use and reused afterwards.
            var model = Generated.ModelSchemaRegistry ?? Generated.Register();
            string path = env.GetEntityXMLPath();
            Version version = WinHelper.GetVersion(true);
            EntityXMLHandler handler;
            // An existing file is loaded, checked for this product and service, and backed up; a
            // missing one gets its folder and a new context with the default configs.
            if (File.Exists(path)) {
                handler = ConfigHelper.CreateHandlerAndLoadConfig(env, model, path);
                ConfigHelper.CheckHandlerProduct(handler._CTX, path, AppStrings.ProductRaw, AppStrings.Variant.ServiceName);
                ConfigHelper.BackupConfig(handler, path, env.GetEntityXMLBackupPath());
            } else {
                Log.ASR.WarnFormat("Creating new configuration: {0}", path);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var newctx = new EntityContext(model);
                ConfigHelper.GrantDefaultAppConfigs(newctx, AppStrings.ProductRaw, AppStrings.Variant.ServiceName);
                handler = ConfigHelper.CreateHandlerAndNewConfig(newctx, path, version);
            }
            // Both paths are stamped with this program's version.
            ConfigHelper.VersionStamp(handler, AppStrings.Variant.ServiceName, version);
            var ctx = handler.GetCtx();
            ConfigHelper.GrantDefaultRoles(ctx);
            ConfigHelper.SetupBuiltInConnectors(env, ctx);
            ConfigHelper.SetupBuiltInConnectors_Addon(env, ctx);
            _ApplyAddonConnectors(env, model, ctx);
            bool isNew;
            // __GrantEntity returns the stored entity or creates it, and isNew tells which.
            // Defaults are set only on new entities, so edits survive restarts.
            ctx.__GrantEntity<LocalSettings>(1, out isNew);
            var local = ctx.__GrantEntity<Target>(WellKnownIDs.ID_TARGETITEM_LOCALEXECUTION, out isNew);
            // "." names the local execution target; the loopback target uses "localhost".
            if (isNew) { local.DisplayName = WellKnownStrings.TargetLocalRunAs; local.ComputerName = "."; }
            var loopback = ctx.__GrantEntity<Target>(WellKnownIDs.ID_TARGETITEM_LOCALHOST, out isNew);
            if (isNew) { loopback.DisplayName = WellKnownStrings.TargetLocalLoopback; loopback.ComputerName = "localhost"; }
            ctx.__GrantEntity<GlobalSettings>(1, out isNew);
            // RT_ProductVersion is refreshed at every start, not only when the entity is new.
            ctx.__GrantEntity<AppStats>(1, out isNew).RT_ProductVersion = version.ToString();   // the singletons that the REST API serves
            var admins = ctx.__GrantEntity<RoleAssignment>(WellKnownIDs.ID_ROLEASSIGN_ADMIN, out isNew);
            if (isNew) {
                // the built-in admin account: the local Administrators group (ASRAdmin ADMINS sets another SID)
                admins.DisplayName = AppStrings.RBAC.ROLE_ADMIN_DISPLAYNAME;
                admins.Role_ID = WellKnownIDs.ID_ROLE_ADMIN;
                admins.ClaimType = AppStrings.RBAC.CLAIMTYPE_WINGROUP;
                admins.ClaimValue = AppStrings.RBAC.CLAIMVALUE_WINADMINS;
                admins.Scope = ClaimScope.Computer;
            }
            // the built-in tags that the code refers to by ID
            var builtInTags = new Dictionary<int, string> {
                { WellKnownIDs.ID_TAG_DEV, AppStrings.DEV_TAG_DISPLAYNAME }, { WellKnownIDs.ID_TAG_LIB, AppStrings.LIB_TAG_DISPLAYNAME },
                { WellKnownIDs.ID_TAG_UPLOAD, AppStrings.UPLOAD_TAG_DISPLAYNAME }, { WellKnownIDs.ID_TAG_QUERY, AppStrings.QUERY_TAG_DISPLAYNAME } };
            foreach (var builtIn in builtInTags) {
                var tag = ctx.__GrantEntity<TagItem>(builtIn.Key, out isNew);
                if (isNew)
                    tag.DisplayName = builtIn.Value;
            }
            // Filtering and one save follow all grants, so new entities reach the file.
            ConfigHelper.FilterConfig(ctx);
            handler.SaveChanges(false);
            return handler;
        }

        /// <summary>The connectors that the PowerShell module keeps in the add-on configuration.</summary>
        private static void _ApplyAddonConnectors(AppEnv env, ISchemaRegistry model, EntityContext ctx) {
            string path = env.GetEntityXMLAddonPath();
            if (!File.Exists(path))
                return;
            var addon = ConfigHelper.CreateHandlerAndLoadConfig(env, model, path).GetCtx();
            // Only add-on connectors with negative IDs are applied, each onto the connector with
            // the same ID and exact type; one without a match is skipped, never added.
            foreach (var connector in addon.GetEntities<IConnect>(false).Where(c => c.ID < 0).ToList()) {
                var mine = ctx.GetEntities<IConnect>(false).FirstOrDefault(c => c.ID == connector.ID && c.GetType() == connector.GetType());
                if (mine != null)
                    BaseEntity.CopyData(mine, connector, skipContext: true);
            }
        }

        public void RequestSaving() {
            _SaveRequested = true;
        }

        private void _SaveIfRequested() {
            if (!_SaveRequested)
                return;
            // The flag is cleared before saving, so a request made during the save leaves it set
            // and the next tick saves again.
            _SaveRequested = false;
            ConfigHandler.SaveChanges(false);
        }

        /// <summary>The key that opens the service's credentials: made once, kept DPAPI-protected beside the data.</summary>
        private SecureString _GetAccessKey() {
            string file = Path.Combine(AppEnvCfg.GetLocalDataFolder(), "service.key");
            if (!File.Exists(file)) {
                // 48 random bytes give 64 Base64 characters without padding, of which the first 63
                // are kept. The LocalMachine scope ties the file to this computer.
                var key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)).Substring(0, 63);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(key), null, DataProtectionScope.LocalMachine));
            }
            // The file is read back on every start, so the key stays the same across restarts.
            var raw = ProtectedData.Unprotect(File.ReadAllBytes(file), null, DataProtectionScope.LocalMachine);
            return DPUtils.StringToSecureString(System.Text.Encoding.UTF8.GetString(raw));
        }

        /// <summary>The Password Server Connector's account, which TokenMgr signs in with; null when the connector is off.</summary>
        private CItem _PwdAccount() {
            var pwd = WellKnownIDs.GetPwdConnector(SystemEntityContext);
            // Null when TokenMgr was not created at startup, or when the connector is missing or
            // switched off now.
            return _Tokens != null && pwd != null && pwd.Active ? _GetConnectorItem(LicStore.CREDSTOREKEY_PWD, pwd.CredUser) : null;
        }

        /// <summary>A connector's account with the password that the PowerShell module stored for it.</summary>
        private static CItem _GetConnectorItem(string key, string user) {
            var stored = new LicStore().GetItem(key, null, "Connector");
            // With no stored item the account gets an empty password.
            return new CItemImpl(key, user, stored == null ? new SecureString() : stored.Password);
        }

        #endregion

        #region Credentials

        /// <summary>Stores a credential in the Credential Manager (a new key when key is empty); error says why not.</summary>
        public CItem SetItem(string key, string userName, SecureString password, out string error) {
            if (string.IsNullOrEmpty(key))
                key = Guid.NewGuid().ToString().SetPrefix(SlotStrings.PRAEFIX_CREDSTORE_CURR, SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR);
            var item = new CItemImpl(key, userName, password);
            using (var store = new CredManStore(_Access.Password, null))
                error = store.SetItem(item);
            // When the store refuses, this returns null and error holds its message.
            return string.IsNullOrEmpty(error) ? item : null;
        }

        public string DeleteItem(string key) {
            using (var store = new CredManStore(_Access.Password, null))
                return store.DeleteItem(key);
        }

        /// <summary>The credential that a query names ("usercredentials:ID").</summary>
        private CItem _GetQueryCredential(string name) {
            long id;
            // The ID follows the first colon, e.g. "usercredentials:42" gives 42; a name without a
            // colon is parsed whole, since IndexOf gives -1. A non-numeric or unknown ID gives
            // null.
            var cred = long.TryParse(name.Substring(name.IndexOf(':') + 1), out id) ? SystemEntityContext.GetEntity<UserCredentials>(id) : null;
            if (cred == null)
                return null;
            string error;
            using (var store = new CredManStore(_Access.Password, null))
                return store.GetItem(cred.CredManKey, out error, null, "Query");
        }

        #endregion

        #region Script library

        public void ReloadScriptLibrary() {
            lock (_jobLock)
                _ScriptMgr.ReloadScriptLibrary(SystemEntityContext);
            // Proxy matching, query sync and the save request run after the lock is released.
            _ScriptMgr.MatchScriptProxies(SystemEntityContext, false);
            _Queries?.SyncASRChoiceRefs();
            RequestSaving();
        }

        public PSScript CreateDevScript(string name, byte[] content, long owner) {
            var script = _ScriptMgr.CreateDevScript(SystemEntityContext, name, content, AppStrings.UPLOAD_TAG_DISPLAYNAME, owner);
            RequestSaving();
            return script;
        }

        #endregion

        #region Jobs

        /// <summary>
        /// Starts the jobs of a run, one per target; a run on several targets hands back its summary job instead.
        /// Jobs that find no free engine wait for one.
        /// </summary>
        public IEnumerable<JobControl> RunJob(ref JobControl job, RunParams parms) {
            var script = parms.ActionDummy.GetZombieScript(SystemEntityContext);
            // An empty or missing target list becomes the local execution target.
            if (parms.Targets == null || !parms.Targets.Any())   // an action without targets runs on the local machine
                parms.Targets = new[] { WellKnownIDs.GetLocalExecutionTarget(SystemEntityContext) };
            List<ScriptJob> jobs;
            // VBScript and other non-PowerShell script references get one job, on the first target
            // only; everything else goes through ScriptJobPS.CreateJobs, which can return several.
            if (script is ScriptRef && script.Type == ScriptType.VBScript)
                jobs = new List<ScriptJob> { new ScriptJobVB(AppEnvCfg, SystemEntityContext, _Access, null, StageMgr, job, parms, parms.Targets.FirstOrDefault() as Target) };
            else if (script is ScriptRef && script.Type != ScriptType.PowerShell)
                jobs = new List<ScriptJob> { new ScriptJobUnknown(AppEnvCfg, SystemEntityContext, _Access, null, StageMgr, job, parms, parms.Targets.FirstOrDefault() as Target) };
            else
                jobs = ScriptJobPS.CreateJobs(AppEnvCfg, SystemEntityContext, _Access, _PwdAccount(), StageMgr, _Queries, _Runner, job, parms).Cast<ScriptJob>().ToList();
            // No job: the job is marked failed and not running, and nothing is queued.
            if (jobs.Count == 0) {
                job.OutErrorString = "No target to run on.";
                job.IsError = true;
                job.Running = false;
                return new JobControl[0];
            }
            // With several jobs, a copy of the job is registered with the bulk reporter as their
            // summary and replaces job for the caller; _CheckJobs finishes it once the reporter
            // reports it done.
            if (jobs.Count > 1) {
                var bulk = ScriptJob.CopyJobControl(job);
                _BulkReporter.AddBulkJob(bulk, parms, jobs.Select(j => j._Job).ToList());
                job = bulk;
            }
            // Jobs beyond the engine's free slots stay queued until _CheckJobs starts them.
            lock (_jobLock) {
                foreach (var j in jobs)
                    _Waiting.Enqueue(j);
                _StartWaiting();
            }
            if (job.IsError)   // a job that could not start: its caller reads the reason
                ReportMgr.FillEntryDetails(job);
            RequestSaving();
            // Returns the child jobs' controls, also when job now refers to the summary.
            return jobs.Select(j => j._Job).ToList();
        }

        /// <summary>Cancels a running or waiting job; false if no such job runs.</summary>
        public bool CancelJob(RequestInfo req, long jobID, string reason) {
            lock (_jobLock) {
                var running = _Running.FirstOrDefault(j => j._Job.ID == jobID);
                if (running != null) {
                    // A running job is cancelled asynchronously and this returns at once;
                    // _CheckJobs collects its result after it exits.
                    _Engine.CancelJobAsync(running, reason);
                    return true;
                }
                var waiting = _Waiting.FirstOrDefault(j => j._Job.ID == jobID);
                if (waiting == null)
                    return false;
                // The queue is rebuilt without the job, keeping the order of the rest.
                var rest = _Waiting.Where(j => j != waiting).ToList();
                _Waiting.Clear();
                rest.ForEach(_Waiting.Enqueue);
                waiting.CancelStarting(reason, false);
                _Finish(waiting._Job, waiting);
                return true;
            }
        }

        /// <summary>The load of the engine in percent of its size: running and waiting jobs.</summary>
        public int CanEnqueueJob() {
            lock (_jobLock)
                return (_Running.Count + _Waiting.Count) * 100 / Math.Max(1, (int)_Engine.Size);
        }

        /// <summary>
        /// Both callers hold _jobLock. It stops at an empty queue or a busy engine; a job the
        /// engine refuses to start is finished at once rather than requeued.
        /// </summary>
        private void _StartWaiting() {
            while (_Waiting.Count > 0 && _Engine.IsEngineFree()) {
                var job = _Waiting.Dequeue();
                if (_Engine.StartJob(job, _Tokens))
                    _Running.Add(job);
                else
                    _Finish(job._Job, job);
            }
        }

        /// <summary>Takes the finished jobs: results, report database, mails; then starts waiting ones.</summary>
        private void _CheckJobs() {
            lock (_jobLock) {
                // A copy is iterated because finished jobs are removed from _Running inside the
                // loop.
                foreach (var job in _Running.ToList()) {
                    if (!_Engine.HasJobExited(job))
                        continue;
                    // A job that yields no results is reported with its own control.
                    var result = job.GetResults(EventLogger) ?? job._Job;
                    _Engine.Release(job);
                    _Running.Remove(job);
                    _Finish(result, job);
                }
                _StartWaiting();
            }
            foreach (var bulk in _BulkReporter.GetFinishedBulkJobs())
                _Finish(bulk, null);
        }

        private void _Finish(JobControl result, ScriptJob job) {
            result.Running = false;
            // Export and detail cleanup run only for results the report manager accepted.
            if (ReportMgr.Add(result)) {
                _Export?.Export(new[] { result });
                ReportMgr.CleanEntryDetails(result);
            }
            if (_Notifier != null && job != null) {
                // Addresses are split on commas and semicolons with empty parts dropped, e.g.
                // "a;b," gives two recipients.
                var to = job.OutResultEmail.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                var toReport = job.OutReportEmail.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Details are filled once for both kinds of mail and cleaned after them.
                if (to.Length > 0 || toReport.Length > 0)
                    ReportMgr.FillEntryDetails(result);
                if (to.Length > 0)
                    _Notifier.Notify(to, null, result, false, job.OutResultHtml);
                if (toReport.Length > 0)
                    _Notifier.Notify(toReport, null, result, true);
                ReportMgr.CleanEntryDetails(result);
            }
            RequestSaving();
        }

        #endregion

        #region Queries

        public QueryResult UNSYNC_GetQueryData(RequestInfo req, ActionContextItem action, ISelection sel, string filter, ParamStringValues inputs, bool verbose) {
            // Forwards straight to the query handler without taking _jobLock.
            return _Queries.GetQueryData(req, action, sel, filter, inputs, verbose);
        }

        public void NotifyQueryChanged(long selectionID) {
            var sel = SystemEntityContext.GetEntity<ISelection>(selectionID);
            // An unknown selection ID is ignored; a known one is refreshed as with the flag set.
            if (sel != null)
                _Queries.NotifyQueryChanged(sel, true);
        }

        public void NotifyQueryChanged(ISelection sel) {
            _Queries.NotifyQueryChanged(sel);
        }

        /// <summary>The credential of the query changed: its cache is refreshed.</summary>
        public void NotifyQueryChanged(ISelection sel, CItem item) {
            // Same refresh call as NotifyQueryChanged by ID.
            _Queries.NotifyQueryChanged(sel, true);
        }

        public void NotifyQueryUsed(ISelection sel) {
            // Same call as NotifyQueryChanged without the flag.
            _Queries.NotifyQueryChanged(sel);
        }

        /// <summary>The selections that these parameter values take their choices from are used.</summary>
        public void NotifyQueriesUsed(IEnumerable<ParamValueItem> values) {
            // Only query-reference values with a selection are passed on.
            foreach (var sel in values.OfType<ParamQueryRef>().Select(v => v.MySelection).Where(s => s != null))
                _Queries.NotifyQueryChanged(sel);
        }

        #endregion

        #region E-mail

        public EmailInConnect GetEmailInConnector() {
            return SystemEntityContext.GetEntity<EmailInConnect>(WellKnownIDs.ID_CONNECT_EIN);
        }

        /// <summary>The listener on the inbound connector's mailbox, if the connector is on.</summary>
        public EmailListener CreateEmailIn(IEmailInServices services, CancellationToken cancelToken) {
            var eic = GetEmailInConnector();
            // Null when the inbound connector is missing or off, or when the services disable
            // inbound mail.
            if (eic == null || !eic.Active || !services.GetEmailInEnabled())
                return null;
            var item = _GetConnectorItem(LicStore.CREDSTOREKEY_EIN, eic.CredUser);
            // The password comes from the credential store entry of the inbound connector.
            return new ImapIdleListener(services, new ImapClientFactory(EventLogger), eic, new CredBucket(item), EventLogger, cancelToken);
        }

        #endregion

        public void Dispose() {
            // The order: engine shutdown, workers, release of running jobs under the lock, engine
            // close, notifier, export. The final SaveChanges writes changes even when a save
            // request is still pending.
            _Engine.StartShutdown();
            _Workers.Dispose();
            lock (_jobLock) {
                foreach (var job in _Running.ToList())
                    _Engine.Release(job);
                _Running.Clear();
            }
            _Engine.Close();
            _Notifier?.Close();
            _Export?.Close();
            ConfigHandler.SaveChanges(false);
        }
    }
}
