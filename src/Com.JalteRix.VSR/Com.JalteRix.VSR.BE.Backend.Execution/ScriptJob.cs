using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Com.JalteRix.VSR.BE.Backend.Execution {

	/// <summary>
	/// This class encapsulates some shared functionality of specialized ScriptJobs
	/// like RemoteScriptJob and LocalScriptJob.
	/// Each runnable action reqest is converted into a ScriptJob instance to execute actions.
	/// </summary>
	internal abstract class ScriptJob {
		/// <summary>
		/// Loads the credentials for a user from the store (depending on mode)
		/// </summary>
		/// <param name="runAs">The UserCredentials object</param>
		/// <param name="tokmgr">The running TokenMgr</param>
		/// <param name="error">A description of any errors occurred</param>
		/// <returns>A clear-text CItem object of the user credentials</returns>
		protected Com.JalteRix.Util.Windows.CItem GetRunAs(Com.JalteRix.VSR.Base.ModelData.UserCredentials runAs, ITokenMgr tokmgr, out string error) {
			Util.Windows.CItem item = null;
			string err = "";
			// REFERENCE credentials come from the token manager. CREDMAN_LOCAL reads Credential
			// Manager with the access password as ctx1.
			if (runAs.StoreMode == PwdSource.REFERENCE) {
				// This is preset so that a null tokmgr reports that there is no password server.
				err = AppStrings.NoPasswordServer;
				if (tokmgr != null) {
					Log.ASR.DbgAssertFormat(SlotStrings.IsCREDSTOREV(runAs.CredManKey), "Unexpected missing PSRemoting CredManKey prefix of {0}: '{1}'", runAs.ToStringD(), runAs.CredManKey);
					using (var token = tokmgr.GetToken(this._Token, out err)) {
						// The lookup goes ahead when a token came back or no error was reported.
						if (token != null || string.IsNullOrEmpty(err)) {
							item = tokmgr.GetItem(runAs, out err, token, AppStrings.ProductName + " RunAs");
						}
					}
				}
			} else if (runAs.StoreMode == PwdSource.CREDMAN_LOCAL) {
				// The store and its secret copies are disposed right after this single read.
				using (var pStore = new CredManStore(this._Access.Password, null)) {
					item = pStore.GetItem(runAs.CredManKey, out err, null, AppStrings.ProductName + " RunAs");
				}
			} else {
				Log.ASR.DbgAssertFormat("Unexpected StoreMode '{0}' in {1} ({2})", runAs.StoreMode, runAs.ToStringD(), runAs.CredManKey);
			}
			// Both a null item and an empty item mark the reference as missing. Only a non-empty
			// item clears err.
			if (ReferenceEquals(item, null)) {
				Log.ASR.ErrorFormat("Failed to read RunAs credential '{0}' ({1}): {2}", runAs.DisplayName, runAs.CredManKey, err);
				runAs.RT_RefMissing = true;
			} else {
				if (item.IsEmpty()) {
					Log.ASR.WarnFormat("???Value read from store seems to be empty: {0} ({1}={2})", runAs.DisplayName, runAs.CredManKey, item.UserName);
					runAs.RT_RefMissing = true;
				} else {
					err = "";
					runAs.RT_RefMissing = false;
				}
			}
			// The entity and the out parameter always receive the same message.
			runAs.RT_RefErrorMsg = err;
			error = err;
			return item;
		}

		/// <summary>
		/// Adds some specific user information to the original Reason from the App client.
		/// </summary>
		/// <param name="root">The app client-specific part of the Reason</param>
		/// <param name="runParams">The RunParams</param>
		/// <param name="action">The executing Action</param>
		/// <returns></returns>
		private string _MergeToReason(string root, RunParams runParams, Com.JalteRix.VSR.Base.ModelData.ActionContextItem action) {
			// A reason from the run options wins. Otherwise the action comment is used, shortened.
			// The result is "[root] reason", and stays "[root] " when both are empty.
			string reason = runParams.Options.getReasonOrEmpty();
			if (string.IsNullOrEmpty(reason)) {
				reason = action.Comment;
				if (!string.IsNullOrEmpty(reason)) {
					reason = StrHelper.Truncate(reason, 100, "...", 3);
				}
			}
			return "[" + root + "] " + reason;
		}

		/// <summary>
		/// Gets the effective user credentials for a target
		/// </summary>
		/// <param name="runParams">The RunParams</param>
		/// <param name="target">The target (null = implicitly use primary target)</param>
		/// <param name="ctx">The context for resolution of target User Overrides</param>
		/// <returns>The UserCredentials</returns>
		public static UserCredentials GetEffectiveUser(RunParams runParams, TargetItem target = null, EntityContext ctx = null) {
			// A zombie target is resolved through ctx by credential ID. Without ctx the result is
			// null, which means no override.
			if (runParams.ActionDummy.PreferMyUserCredential || target == null) {
				return runParams.User;
			}
			UserCredentials user = null;
			if (!target.IsZombie()) {
				user = target.MyDefaultUserCredential;
			} else {
				long decl_id = target.MyDefaultUserCredential_ID;
				if (ReferenceEquals(ctx, null)) {
					Log.ASR.DbgAssertFormat("Missing EntityContext for Container Target credential override! (action = {0})", runParams.ActionDummy.ToStringD());
				} else {
					user = ctx.GetEntity<UserCredentials>(decl_id);
				}
			}
			return user;
		}

		/// <summary>
		/// Handles a job cancellation
		/// </summary>
		/// <param name="msgReason">The reason for cancellation</param>
		/// <param name="ignore">True if the job start error should be ignored (as a precaution for a later backup job)</param>
		/// <returns></returns>
		protected Process CancelStart(string msgReason, bool ignore = false) {
			// Newest message first: previous "A" plus "B" gives "B: A".
			var errmsg = AddErrorMessage(_Job.OutErrorString, msgReason);
			Log.ASR.WarnFormat("[{0}] Cancelling ScriptJob '{1}' (engine {2}): {3}", _Job, this.DisplayName, (this.Engine == _NOENGINE_ ? "-" : this.Engine.ToString()), errmsg);
			// A started runner keeps StartUTC and records the elapsed time. Otherwise StartUTC is
			// reset and the runtime is 0.
			if (this.RunnerRunning) {
				this._Job.OutResultMessage = string.Format("Execution interrupted. ({0}, engine {1})", msgReason, this.Engine);
				_Job.OutRuntime = (int)DateTime.UtcNow.Subtract(_Job.StartUTC).TotalMilliseconds;
			} else if (ignore) {
				this._Job.OutResultMessage = string.Format("Execution ignored. ({0})", msgReason);
				_Job.StartUTC = DateTime.UtcNow;
				_Job.OutRuntime = 0;
			} else {
				this._Job.OutResultMessage = string.Format("Execution cancelled - can't start. ({0})", msgReason);
				_Job.StartUTC = DateTime.UtcNow;
				_Job.OutRuntime = 0;
			}
			// With ignore set, the error fields and the error count stay untouched.
			if (!ignore) {
				_Job.OutErrorString = errmsg;
				_Job.IsError = true;
				// The count is not raised from exactly 1: 0 becomes 1, 1 stays 1, 2 becomes 3.
				if (_Job.OutNumErrors != 1) {
					_Job.OutNumErrors++;
				}
			}
			_Job.Running = false;
			this.IsCanceled = true;
			return null; // no process report
		}

		#region "Virtual Interface"

		/// <summary>
		/// The child-specific part of Start
		/// derived class returns NULL if it doesn't use a Process object to run the job
		/// </summary>
		/// <param name="workdir">The actual working directory to use when executing the action (note action.WorkingDir takes precedence</param>
		/// <returns></returns>
		protected abstract Process DoStart(String workdir, ITokenMgr tokmgr, Util.Windows.CItem access, Util.Windows.CItem token, ScriptItem script, string stagefile);

		/// <summary>
		/// The child-specific part of CancelAsync
		/// </summary>
		/// <param name="workdir"></param>
		/// <returns></returns>
		protected abstract void DoCancelAsync(string workdir, string reason);

		/// <summary>
		/// The child-specific part of GetResults
		/// </summary>
		/// <param name="workdir">The actual working directory to use when executing the action (note action.WorkingDir takes precedence</param>
		/// <param name="eventlog">The centrol event logger</param>
		/// <returns></returns>
		protected abstract Com.JalteRix.VSR.Base.ModelData.JobControl DoGetResults(String workdir, ServiceEventLogger eventlog);

		/// <summary>
		/// Copies the job control entity and initializes the copy for result recording
		/// MUST call skipContext when doing .CopyData, to not overwrite the original back
		/// (is scalar2scalar)
		/// </summary>
		/// <returns></returns>
		protected JobControl CreateJobControl() {
			Log.ASR.DbgAssert(this._Job != null && !this._Job.IsZombie(), "JobControl to copy is NULL or zombie: " + this.DbgName);
			return CopyJobControl(this._Job);
		}

		#endregion

		#region "Attributes"

		protected AppEnv _AppEnv { get; private set; }

		protected IStagingMgr _StageMgr { get; private set; }

		public string DisplayName { get; private set; }

		public string DbgName { get; private set; }

		/// <summary>
		/// If true, the starting thread is not finished yet
		/// </summary>
		public bool RunnerRunning { get; private set; }

		/// <summary>
		/// If true, someone has asked us to cancel during the job start
		/// </summary>
		public bool IsCanceled { get; private set; }

		public byte Engine { get; private set; }

		public long JobID { get; private set; }

		public JobControl _Job { get; private set; }

		/// <summary>
		/// The ActionContext delivered by the client, data kept was copied in the client
		/// </summary>
		public ActionContext AccountingAction { get; private set; }

		/// <summary>
		/// The actual action to execute
		/// </summary>
		public ActionContext ExecutingAction { get; private set; }

		public EntityContext OfficialContext { get; private set; }
		
		public ActionSyncMode SYNCMode { get; protected set; }

		public ActionSyncAction SYNCAction { get; protected set; }

		public TargetContainer TargetParent { get; private set; }

		public string OutResultEmail { get; protected set; }

		public string OutReportEmail { get; protected set; }

		public string OutResultHtml { get; protected set; }

		/// <summary>
		/// Tells us if the underlying action is a query (action.IsQuery)
		/// </summary>
		/// <returns></returns>
		public bool IsQueryJob() {
			return _MyRunParams != null && _MyRunParams.RunFlags.isQueryExec();
		}

		#endregion

		protected RunParams _MyRunParams { get; private set; }

		#region "Private variables"
		private readonly object _lock = new object();
		#endregion

		protected string _ExecRoot { get; private set; }

		protected string _ExecReason { get; private set; }

		protected TargetItem _EffectiveTarget { get; private set; }

		protected UserCredentials _EffectiveUser { get; private set; }

		#region Constructors

		internal ScriptJob(AppEnv appenv, EntityContext officialContext,
				Util.Windows.CItem access, Util.Windows.CItem token, IStagingMgr stamgr,
				JobControl job, RunParams runParams, TargetItem target,
				TargetContainer parent = null) {

			_AppEnv = appenv;
			this._Token = CItemSimple.Duplicate(token);
			this._Access = CItemSimple.Duplicate(access);

			this._StageMgr = stamgr;
			// This needs at least one LocalSettings entity in the context, since FirstOrDefault is
			// dereferenced.
			job.SRInstance = _GetSRInstanceName(officialContext);
			this._Job = job;
			this.JobID = job.ID;
			this.OfficialContext = officialContext;
			this._MyRunParams = runParams;
			this._EffectiveTarget = target;
			var dummy = runParams.ActionDummy;
			// Accounting falls back to the executing action when the job's context is not an
			// ActionContext.
			this.AccountingAction = job.GetMyContext() as ActionContext ?? dummy;
			this.ExecutingAction = dummy;
			this.SYNCMode = dummy.SyncMode;
			this.SYNCAction = dummy.SyncAction;
			this.TargetParent = parent;
			// Backup containers turn a NONE sync mode into parallel with restart. Explicit modes
			// are kept.
			if (TargetParent != null && TargetParent.ContainerMode == TargetContainerMode.AS_BACKUP) {
				if (SYNCMode == ActionSyncMode.NONE) {
					SYNCMode = ActionSyncMode.ALLINPARALLEL;
					SYNCAction = ActionSyncAction.RESTART;
				}
			}
			this._EffectiveUser = null;
			this.OutResultEmail = runParams.Options.getNotisOrEmpty();
			this.OutReportEmail = "";
			this.OutResultHtml = "";

			this.DisplayName = _getName(job);
			this.DbgName = job.ToString();

			this._ExecRoot = job.Reason;
			this._ExecReason = runParams.Options.getReasonOrEmpty();

			// generics
			this.Engine = _NOENGINE_;
			this.RunnerRunning = false;
			this.IsCanceled = false;
			// The job is flagged running from construction on. CancelStart or GetResults clears
			// the flag.
			job.Running = true;
		}

		private static string _GetSRInstanceName(EntityContext ctx) {
			var name = ctx.GetEntities<LocalSettings>().FirstOrDefault()
				.SRInstanceName;
			return name;
		}

		#endregion

		#region Job Start, Run and Result handling

		public static string GetTargetName(TargetItem target) {

			var name = target.DisplayName;
			var host = target is TargetServices ? target.RT_DisplayValue
				: target is TargetConnection ? (target as TargetConnection).ComputerName
				: "";
			if (string.IsNullOrWhiteSpace(host) || target is TargetContainer) {
				return name;
			}
			if (string.IsNullOrWhiteSpace(name)) {
				return host;
			} else {
				// Host "srv1" with name "web" gives "[srv1] web". A name "SRV1-web" is kept, since
				// the prefix check ignores case.
				if (name.StartsWith(host, StringComparison.InvariantCultureIgnoreCase)) {
					return name;
				} else {
					return "[" + host + "] " + name;
				}
			}
		}

		protected void CalcBaseRuntime() {
			var span = (DateTime.UtcNow - _Job.StartUTC);
			Log.ASR.InfoFormat("[{0}]*** Script '{1}' finished ({2}). Getting results...", _Job, DisplayName, span);
			int msRun = (int)span.TotalMilliseconds;
			_Job.OutRuntime = msRun;
			if (!IsQueryJob()) {
				int oldavg = AccountingAction.AvgRuntime;
				// The first run seeds the average with itself. After that, old counts twice: old
				// 900 and new 300 give (1800+300)/3 = 700, with integer division truncating.
				if (oldavg == 0) {
					oldavg = msRun;
				}
				oldavg = 2 * oldavg + msRun;
				oldavg /= 3;
				AccountingAction.AvgRuntime = oldavg;
			}
		}

		public static int CalcBaseRuntime(DateTime startUTC) {
			return (int)(DateTime.UtcNow - startUTC).TotalMilliseconds;
		}

		/// <summary>
		/// Instantiates a new JobControl object on the server
		/// </summary>
		/// <param name="orig"></param>
		/// <returns></returns>
		public static JobControl CopyJobControl(JobControl orig) {
			// skipContext keeps CopyData from writing back into the original. Output fields are
			// cleared before the copy is published.
			var job = orig.GetContext().CreatePrivateEntity<JobControl>();
			JobControl.CopyData(job, orig, skipContext: true);
			job.OutReportString = string.Empty;
			job.OutErrorString = string.Empty;
			job.OutMetaReport = string.Empty;
			job.OutSerializedPSObjects = string.Empty;
			job.InTarget = string.Empty;
			job.MyUsedTarget_ID = 0;// will be set at job .Start
			job.OutNumErrors = 0;
			job.IsError = false;
			job.Publish(doLock: false);
			return job;
		}

		/// <summary>
		/// Initiates the start of the job on the target
		/// </summary>
		/// <returns></returns>
		public Process Start(ITokenMgr tokmgr, byte engineID, string enginedir) {
			Log.ASR.DbgAssertFormat(!this.RunnerRunning, "FATAL: ScriptJob '{0}' to start is already RunnerRunning", this.DisplayName);
			this.Engine = engineID;
			this._WorkEngineDir = enginedir;

			// StartUTC is set before the early cancels, but CancelStart resets it anyway while the
			// runner is not running.
			_Job.StartUTC = DateTime.UtcNow;

			// Set LocalExec according to the request origin
			var flags = _MyRunParams.RunFlags;
			flags = flags.setLocalExec(_MyRunParams.ReqInfo.IsLocal);
			_Job.RunFlags = flags.getFlags();

			// For action state queries
			_Job.MyScriptProxy_ID = this.ExecutingAction.MyScriptProxy_ID;

			// contains origin decl in [root] and user-err prefix in reason
			_Job.Reason = _MergeToReason(_Job.Reason, _MyRunParams, this.ExecutingAction);

			_Job.ExecutionSource = _MyRunParams.ReqInfo.Source;
			_Job.SourceIP = _MyRunParams.ReqInfo.SourceIP;

			// Parameters are recorded before the target check, so a cancelled start still shows
			// them.
			SetInParams();

			// Every early exit goes through CancelStart and returns a null process.
			if (ReferenceEquals(_EffectiveTarget, null)) {
				return CancelStart("Failed to start: No target machine specified");
			}
			_Job.InTarget = GetTargetName(_EffectiveTarget);
			_Job.MyUsedTarget_ID = _EffectiveTarget.ID;

			var script = this.ExecutingAction.GetZombieScript(this.OfficialContext);
			string file = script.FilePath;
			this._EffectiveUser = GetEffectiveUser(_MyRunParams, _EffectiveTarget, this.OfficialContext);
			SetInUser(this._EffectiveUser);

			// take runparams into account for taking the stage or the official script
			Log.ASR.DbgAssertFormat((!_MyRunParams.UseStage || script is PSScript), "Module function is never staged! ({0})", script.ToStringD());
			// Staging applies only with a stage manager and a PSScript. A non-PSScript file is
			// never checked for existence.
			if (_StageMgr != null && _MyRunParams.UseStage && script is PSScript) {
				file = _StageMgr.GetStaged(script as PSScript, _MyRunParams.ReqInfo);
				if (string.IsNullOrEmpty(file)) {
					return CancelStart("Failed to start: Script not checked out for owner '" + _MyRunParams.ReqInfo.Owner + "': " + script.GUID);
				}
				if (!File.Exists(file)) {
					return CancelStart("Failed to start: Script file missing in check-out staging area (" + file + ")");
				}
				Log.ASR.WarnFormat("Script '{0}' is in staged mode - using stage file: {1}", script.GUID, file);
			} else if (script is PSScript && !File.Exists(file)) {
				return CancelStart("Failed to start: Script file missing in script repository (" + file + ")");
			}
			try {
				this._Job.OutResultMessage = "";
				this._Job.OutReportString = "";
				var proc = this.DoStart(enginedir, tokmgr, this._Access, this._Token, script, file);
				// DoStart may call CancelStart itself. RunnerRunning must then stay false.
				if (!this.IsCanceled) // we may have been cancelled right away...
				{
					this.RunnerRunning = true;
				}
				return proc;
			} catch (Exception exc) {
				Log.ASR.ErrorFormat(exc, "Job {0} ({1}) failed to start", this.DbgName, this.DisplayName);
				return CancelStart(exc.GetInnerExceptionsString("Failed to start"));
			}
		}

		/// <summary>
		/// Gets the results from the currently executed script and also aggregates metadata
		/// </summary>
		/// <param name="eventlog"></param>
		/// <returns></returns>
		public JobControl GetResults(ServiceEventLogger eventlog) {
			JobControl apjob = null;
			bool doresults = false;
			// The lock makes DoGetResults run at most once per job, and later calls return the
			// cached job. If DoGetResults returns null, nothing is cached and the next call tries
			// again.
			lock (_lock) {
				if (_finishedJob != null) {
					apjob = _finishedJob;
				} else {
					if (IsCanceled) {
						_finishedJob = _Job;
						apjob = _finishedJob;
					} else {
						_finishedJob = DoGetResults(_WorkEngineDir, eventlog);
						apjob = _finishedJob;
						doresults = true;
					}
				}
			}
			if (apjob != null) {
				apjob.Running = false;
				// Failure is signalled only on the call that actually fetched results, never on
				// cached or cancelled returns.
				if (doresults && apjob.IsError) {
					this.notifyJobFailed();
				}
				return apjob;
			}
			return null;
		}

		private JobControl _finishedJob = null;
		private bool _firstAsked = false;

		/// <summary>
		/// Checks if it is finished and if so, it does not re-finish when reasked later
		/// </summary>
		/// <returns></returns>
		public bool CheckFinished() {
			// A running job gets one call of grace: the first call only logs and returns false,
			// and the next clears RunnerRunning and returns true.
			if (!RunnerRunning) {
				return true;
			}
			if (!_firstAsked) {
				_firstAsked = true;
				Log.ASR.InfoFormat("[{0}] Job finished delay...", this.DbgName);
			} else {
				this.RunnerRunning = false;
			}
			return (!RunnerRunning);
		}

		public void SetFinished() {
			this.RunnerRunning = false;
		}

		/// <summary>
		/// Cancels a running job
		/// </summary>
		public void Cancel(string message = "") {
			// Cancelling a job that is not running still records the cancellation. It only adds a
			// warning.
			if (!RunnerRunning) {
				Log.ASR.WarnFormat("Job to cancel '{0}' has already finished?!", DisplayName);
			}
			if (string.IsNullOrEmpty(message)) {
				CancelStart("Running job cancelled.");
			} else {
				CancelStart("Running job cancelled: " + message);
			}
		}

		public void CancelStarting(string message = "", bool ignore = false) {
			Log.ASR.DbgAssertFormat(!RunnerRunning, "Job to skip '{0}' is already RunnerRunning?!", DisplayName);
			if (string.IsNullOrEmpty(message)) {
				CancelStart("Job cancelled.", ignore);
			} else {
				CancelStart("Job cancelled: " + message, ignore);
			}
		}

		/// <summary>
		/// Cancels a running job
		/// </summary>
		public void CancelAsync(string reason) {
			// Nothing is sent unless the runner is running.
			if (RunnerRunning) {
				DoCancelAsync(_WorkEngineDir, reason);
			}
		}

		#endregion

		#region Aggregation of input parameters for the job

		/// <summary>
		/// Sets the _Job.InParams property
		/// </summary>
		protected virtual void SetInParams() {
			_Job.InParams = GetInParams(this._MyRunParams);
		}

		public static string GetInParams(RunParams runParams) {
			// Only the keys are listed: keys A and B give "$A" and "$B" on separate lines.
			var inp = runParams.RawParams.Select(p => "$" + p.Key);
			return string.Join(Environment.NewLine, inp);
		}

		protected virtual void SetInUser(UserCredentials effectiveUser) {
			SetInUser(_Job, effectiveUser);
		}

		public static void SetInUser(JobControl job, UserCredentials effectiveUser, bool multitarget = false) {
			job.MyUsedUserCredentials = effectiveUser;
			// Without a user, multitarget jobs show an empty user, and others show the service
			// identity in parentheses.
			if (!ReferenceEquals(effectiveUser, null)) {
				job.InUser = effectiveUser.DisplayName;
			} else {
				if (multitarget) {
					job.InUser = "";
				} else {
					// no credentials override; the service will run under its own identity...
					job.InUser = "(" + WinHelper.GetCurrentIdentityName("Service User") + ")";
				}
			}
		}

		#endregion

		#region Private Helpers

		/// <summary>
		/// The name falls back from the job, to the action, to the script, and finally to
		/// job.ToString().
		/// </summary>
		private string _getName(JobControl job) {
			string name = job.DisplayName;
			if (string.IsNullOrEmpty(name)) {
				name = this.ExecutingAction.DisplayName;
			}
			if (string.IsNullOrEmpty(name)) {
				var scr = this.ExecutingAction.GetZombieScript(OfficialContext);
				if (scr != null) {
					name = scr.DisplayName;
				} else {
					name = job.ToString();
				}
			}
			return name;
		}

		/// <summary>
		/// Engine 255 means no engine assigned. CancelStart logs it as "-".
		/// </summary>
		private static readonly byte _NOENGINE_ = 255;

		/// <summary>
		/// Adds a message to the message chain (error or debug)
		/// </summary>
		/// <param name="previous"></param>
		/// <param name="add"></param>
		/// <returns></returns>
		protected static string AddErrorMessage(string previous, string add) {
			// An empty side returns the other side unchanged, so no stray ": " is produced.
			if (string.IsNullOrEmpty(previous)) {
				return add;
			}
			if (string.IsNullOrEmpty(add)) {
				return previous;
			}
			return string.Format("{0}: {1}", add, previous);
		}

		/// <summary>
		/// Adds an error status to a job record
		/// </summary>
		/// <param name="add"></param>
		protected static string AddErrorMessage(JobControl job, string add) {
			string err = AddErrorMessage(job.OutErrorString, add);
			job.OutErrorString = err;
			return err;
		}

		protected void notifyJobFailed() {
			// In AS_ABORT containers each failed job advances ContainerModeLastIdx by one.
			if (this.TargetParent != null && this.TargetParent.ContainerMode == TargetContainerMode.AS_ABORT) {
				this.TargetParent.ContainerModeLastIdx++;
			}
		}

		#endregion

		#region Private or Protected members

		private Com.JalteRix.Util.Windows.CItem _Token;

		private Com.JalteRix.Util.Windows.CItem _Access;

		private string _WorkEngineDir;


		#endregion
	}

}
