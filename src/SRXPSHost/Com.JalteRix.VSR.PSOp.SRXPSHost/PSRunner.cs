/*
 * Runs one PowerShell job in an in-process runspace and turns its outcome into a ScriptResult.
 * Execute checks the task, may impersonate a local RunAs account, and calls _RunScript1.
 * _RunScript1 builds the session state and runspace. _Operate then opens the runspace and fills
 * the pipeline through _FillPipeline1: variables, optional cloud connects, then dot-sourcing
 * srxlocal1.ps1. It invokes the pipeline while live output is collected, and reads results back
 * from the shared $SRX hashtable. During a run another thread may call ASYNC_GetStartTime and
 * ASYNC_Cancel, which depend on _RunningFlag, _runspace and _SRX. Output from the host UI and from
 * the pipeline is merged into _Output under _sync, then written into reports, followed by
 * error-stream and $Error reporting.
 */
namespace Com.JalteRix.VSR.PSOp.SRXPSHost
{
    using Com.JalteRix.Util.Entities.Helper;
    using Com.JalteRix.Util.INI;
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.Util.RestClient;
    using Com.JalteRix.Util.Util;
    using Com.JalteRix.Util.Windows;
    using Com.JalteRix.Util.Windows.Crypto;
    using Com.JalteRix.VSR.Base.ModelData;
    using Microsoft.PowerShell.Commands;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Language;
    using System.Management.Automation.Remoting;
    using System.Management.Automation.Runspaces;
    using System.Security;
    using System.Text;

    /// <summary>
    /// Uses System.Management.Automation (SMA assembly) to invoke PowerShell scripts and cmdlets.
    /// </summary>
    internal sealed class PSRunner : IDisposable
    {
        #region Construction

        /// <summary>
        /// Default length limit for result messages, used when the Report/MaxReportMessage option
        /// is absent; it becomes _maxmessage, which caps OutMessage, per-host message reports and
        /// most result strings.
        /// </summary>
        private static readonly int _MAXREPORTMESSAGE    = 3500;
        /// <summary>
        /// Default length limit used when Report/MaxResultFile is absent; it becomes _maxresult,
        /// which caps only the large result (ResultHtml) in _GetResultString.
        /// </summary>
        private static readonly int _MAXRESULTFILE  = 10000000;

        /// <summary>
        /// Fixed sentinel lower bound: a SRXPayloadStarted value not later than this counts as not
        /// set, and _LAST starts here so the first real value is logged as a change.
        /// </summary>
        private static DateTime _Latest = new DateTime(2010, 1, 1);

        /// <summary>
        /// Ctor - store hosting application template
        /// </summary>
        public PSRunner(Version version, string baseDir, IINI options, bool debug = false)
        {
            _version = version;
            _baseDir = baseDir;
            _options = options;
            _debug = debug;

            // GetLong returns a long, so each configured value is cast to int; the width goes to
            // the host config, the other two limits to the truncation helpers.
            _reportWidth = (int)options.GetLong("Report", "ReportWidth", MyPSHostConsts.MyPSHostWidth);

            _maxmessage = (int)options.GetLong("Report", "MaxReportMessage", (long)_MAXREPORTMESSAGE);

            _maxresult = (int)options.GetLong("Report", "MaxResultFile", _MAXRESULTFILE);
        }

        /// <summary>
        /// Cancellable execution flag
        /// </summary>
        GuardedFlag _RunningFlag = new GuardedFlag(false);
        /// <summary>
        /// Last start time reported by ASYNC_GetStartTime; kept per instance so only changes of the
        /// value get logged.
        /// </summary>
        DateTime _LAST = _Latest;

        /// <summary>
        /// Output collection handed to Invoke; its DataAdded handler drains it into _Output as
        /// objects arrive.
        /// </summary>
        PSDataCollection<PSObject> _LiveOutput = new PSDataCollection<PSObject>();
        /// <summary>
        /// Merged stream of host text lines and pipeline objects, written only under _sync and
        /// rendered afterwards by _ReportOutput.
        /// </summary>
        PSDataCollection<PSObject> _Output = new PSDataCollection<PSObject>();

        /// <summary>
        /// Placeholder start time one hour ahead of the current UTC time. It seeds
        /// $SRX.SRXPayloadStarted and is the default answer of ASYNC_GetStartTime.
        /// </summary>
        private static DateTime _Later()
        {
            return DateTime.UtcNow + TimeSpan.FromHours(1);
        }

        /// <summary>
        /// Polled from another thread: returns the payload start time in UTC while the pipeline
        /// runs and $SRX holds a start later than the sentinel, otherwise the one-hour-ahead
        /// placeholder.
        /// </summary>
        internal DateTime ASYNC_GetStartTime()
        {
            // Start from the placeholder; it is replaced only inside the running window, when
            // _RunningFlag is raised and $SRX exists.
            DateTime result = _Later();
            if (_SRX != null)
            {
                if (_RunningFlag.Flag)
                {
                    // Reads the entry seeded by _PrepareSRX; the value can arrive wrapped in a
                    // PSObject, so the base object is unwrapped before the cast.
                    var o = _SRX["SRXPayloadStarted"];

                    if (o is PSObject) { o = (o as PSObject).BaseObject; }
                    // The cast throws if the entry holds anything other than a DateTime.
                    var now = (DateTime)o;
                    if (now > _Latest)
                    {
                        // Converted to UTC; a value of Unspecified kind is treated as local time
                        // by ToUniversalTime. While the seeded placeholder is still in place, this
                        // returns that placeholder unchanged.
                        result = now.ToUniversalTime();
                        // Only changes are logged, so polling repeatedly with the same value
                        // writes nothing.
                        if (result != _LAST)
                        {
                            Log.JobO.InfoFormat("***SRXPayloadStarted change {0} -> {1} UTC", _LAST, result);
                            _LAST = result;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called from another thread to stop a run. The flag is set first, so _Operate skips
        /// filling or invoking the pipeline even when the cancel arrives before Invoke starts.
        /// </summary>
        internal void ASYNC_Cancel()
        {
            _isCancelled = true;
            if (_RunningFlag.Flag)
            {
                // Copied to a local because _RunScript1 clears _runspace on its own thread; the
                // copy keeps the value stable between the null check and the close call.
                Runspace runspace = _runspace;
                if (runspace != null)
                {
                    Console.WriteLine("*** SRX: Cancelling execution (PowerShell session state: {0}, {1})", runspace.RunspaceStateInfo.State, DateTime.Now);
                    // Hands the runspace to PSRunspace.CloseAsync; once Invoke returns, _Operate
                    // sees _isCancelled and reports through _RunspaceNotOpenError instead of
                    // reading results.
                    PSRunspace.CloseAsync(runspace);
                }
            }
            else
            {
                // Even here _isCancelled is already set, so a run that has not reached Invoke yet
                // will skip it.
                Log.JobO.Warn("Ignoring Cancel since the script is not running.");
            }
        }

        /// <summary>
        /// Disposes both output collections and nulls the fields; the null checks make a second
        /// call do nothing.
        /// </summary>
        public void Dispose()
        {
            IDisposable d = this._LiveOutput;
            if (d != null)
            {
                d.Dispose();
                this._LiveOutput = null;
            }

            d = this._Output;
            if (d != null)
            {
                d.Dispose();
                this._Output = null;
            }
        }
        #endregion

        #region Execute
        /// <summary>
        /// Checks the task in a fixed order. The first failure writes one pre-report line and
        /// leaves Success false and IsValid unset. Otherwise it runs the script, under
        /// impersonation for local RunAs. Exceptions from the run become report and error text
        /// instead of propagating. Elapsed time is recorded on every path except the early return
        /// for an unresolvable credential.
        /// </summary>
        public void Execute(PSJob job, ScriptResult result, bool fromStdIN)
        {
            // Failure is the default; only a completed _RunScript1 sets it to true.
            result.Success = false;
            SRXRequest task = job.Task;
            // Captured before any check so the final log line works even when the task is missing.
            string jobTitle = (task == null) ? "" : task.jobTitle;
            ASRuntime elapsed = new ASRuntime();

            if (task == null)
            {
                result.Report.GetPreReport().AppendLine("Can't run PowerShell - missing or invalid task!");
            }
            else if (task.MyEffectiveTarget == null)
            {
                result.Report.GetPreReport().AppendLine("Can't run PowerShell - no target setting.");
            }
            else if (!((task.MyEffectiveTarget is TargetConnection) || (task.MyEffectiveTarget is TargetServices)))
            {
                result.Report.GetPreReport().AppendLine("Can't run PowerShell - unexpected target type ({0}).", task.MyEffectiveTarget);
            }
            else if (string.IsNullOrWhiteSpace(task.pldSRXPayload))
            {
                result.Report.GetPreReport().AppendLine("Can't run PowerShell - payload is empty.");
            }
            else if (PayloadKind.Script == task.pldSRXPayloadKind && !task.pldSRXPayload.EndsWith(".ps1"))
            {
                // Script payloads are file paths; the extension is checked before File.Exists, so
                // a wrong extension is reported even when the file exists.
                result.Report.GetPreReport().AppendLine("Can't run script - invalid script file name extension, must be '.ps1': {0}.", task.pldSRXPayload);
            }
            else if (PayloadKind.Script == task.pldSRXPayloadKind && !File.Exists(task.pldSRXPayload))
            {
                result.Report.GetPreReport().AppendLine("Can't run script - specified script file does not exist: {0}.", task.pldSRXPayload);
            }
            else
            {
                // Target flags are derived once per run and read by most later steps. Example: a
                // TargetConnection with ImplicitRemoting true and a remoting URI counts as local
                // (_isLocal true). It still gets the remoting entries in _PrepareSRX, whose test
                // is !islocal || isImplicit.
                TargetConnection tgt = job.Task.MyEffectiveTarget as TargetConnection;
                _isImplicit = (tgt != null) ? tgt.ImplicitRemoting : false;
                _isLocal = string.IsNullOrWhiteSpace(job.Task.MyEffectiveTarget.SRXRemotingURI) || _isImplicit;
                // _isSingle is set true for every run, so _SetResultMessage takes its
                // single-target branch for a plain PSObject message.
                _isSingle = true;
                _isConnectService = job.Task.MyEffectiveTarget is TargetServices;

                Log.JobO.InfoFormat("Start working on action '{0} : {1}'...", task.jobID, task.jobTitle);

                string subsIn = "";

                result.Report.GetPreReport().AppendLine("Starting action '{0}' at {1}{2}...", task.jobTitle, DateTime.Now, subsIn);

                try
                {
                    string traceBuffer;
                    // Resolves the RunAs credential; traceBuffer carries the reason when it cannot
                    // be resolved.
                    PSCredential runAs = job.GetRunAs(out traceBuffer);
                    // A configured credential reference that cannot be resolved aborts the job
                    // before any runspace exists. The connector label depends only on the target
                    // kind and shapes the message.
                    if (!string.IsNullOrEmpty(job.Task.MyEffectiveTarget.SRXRemotingCred) && runAs == null)
                    {
                        string connector;
                        if (_isConnectService) { connector = job.Task.MyEffectiveTarget.RT_DisplayValue; }
                        else if (_isImplicit) { connector = "PSRemoting"; }
                        else if (_isLocal) { connector = "RunAs"; }
                        else { connector = "PSRemoting"; }

                        Log.JobO.ErrorFormat("Invalid {0} credential reference '{1}': {2}", connector, job.Task.MyEffectiveTarget.SRXRemotingCred, traceBuffer);
                        result.Report.GetPreReport().AppendLine("Can't run PowerShell - can't retrieve {0} credential: {1} ('{2}')", connector, traceBuffer, job.Task.MyEffectiveTarget.SRXRemotingCred);
                        return;
                    }

                    // Impersonation applies only to direct local execution; remoting, implicit
                    // remoting and cloud service targets keep the credential in $SRX or pass it to
                    // the connect commands instead.
                    if (_isLocal && !_isImplicit && !_isConnectService && runAs != null)
                    {
                        // Logon type and provider come from the [Impersonate] INI section as
                        // numbers cast straight to the Impersonator enums, so configured values
                        // must match those enum members.
                        Impersonator.LogonType logonType = (Impersonator.LogonType)_options.GetLong("Impersonate", "LogonType", (long)Impersonator.LogonType.Batch);
                        Impersonator.LogonProvider logonProvider = (Impersonator.LogonProvider)_options.GetLong("Impersonate", "LogonProvider", (long)Impersonator.LogonProvider.Default);
                        bool delegation = _options.GetBool("Impersonate", "Delegate", false);
                        bool accessFull = _options.GetBool("Impersonate", "FullAccess", false);
                        string xtra = string.Concat(delegation ? " Level=Delegate" : "", accessFull ? " Access=Full" : "");

                        // Must be set before _RunScript1: it makes the runspace use the current
                        // thread, makes Invoke flow impersonation, changes the RunAs text in
                        // ReportPSRemoting, and makes _PrepareSessionOption ignore a proxy
                        // credential.
                        _isImpersonate = true;
                        job.GetSRXCredsAsPSCredentials(result.Report.GetPreReport());
                        string user = StrHelper.GetWinUsername(runAs.UserName);
                        string domain = StrHelper.GetWinDomain(runAs.UserName);
                        Log.JobO.WarnFormat("Impersonating local execution as '{0}' in domain '{1}' ({2} {3}{4})...", user, domain, logonType, logonProvider, xtra);
                        // The script runs inside both using blocks, so the Impersonator and the
                        // runtime logger are disposed even when _RunScript1 throws.
                        using (new RuntimeLogger(Log.JobO, "Impersonated", defaultTreshold: 0))
                        {
                            using (new Impersonator(user, domain, runAs.Password, logonType, delegation, accessFull, logonProvider))
                            {
                                result.Success = _RunScript1(job, result);
                            }
                        }
                    }
                    else
                    {
                        result.Success = _RunScript1(job, result);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from credential lookup, impersonation or the run land here. The
                    // full text goes to the local report and an inner-exception summary to the
                    // errors report; the job is marked failed but still valid.
                    result.Report.GetLocalReport().AppendLine("*** SRX: Exception in PowerShell host: ");
                    result.Report.GetLocalReport().AppendLine(ex.ToString());

                    Log.JobO.ErrorFormat(ex, "Exception in PowerShell host");
                    result.Errors.GetLocalReport().AppendLine(ILog.GetInnerExceptionsString(ex, "Exception in PowerShell host"));
                    result.Success = false;
                }

                // IsValid marks that the run got past validation, whatever its success.
                result.IsValid = true;
            }

            // Write elapsed time to protocol and tracing
            result.ElapsedTime = elapsed.Elapsed;
            Log.JobO.InfoFormat("...done with job '{0}' ({1})", jobTitle, elapsed.Elapsed);
            Console.WriteLine("...done at {0} ({1}).", DateTime.Now, elapsed.Elapsed);
            result.Report.GetPostReport().AppendLine("...done at {0} ({1}).", DateTime.Now, elapsed.Elapsed);
        }

        /// <summary>
        /// Builds the session state, wraps it with the custom host in a PSRunspace, and hands both
        /// to _Operate. _runspace is published only while _Operate runs, so ASYNC_Cancel can reach
        /// it. The finally block clears it and disposes the runspace on every exit. Exceptions are
        /// logged and rethrown to Execute.
        /// </summary>
        private bool _RunScript1(PSJob job, ScriptResult result)
        {
            bool success = false;
            // The host carries version, report width and the stream flag; its UI's LiveOutput is
            // drained later by _initLiveOutputCollector.
            MyPSHost myPSHost = new MyPSHost(new MyPSHostConfig(_version, _reportWidth, _useStreams));
            InitialSessionState iss = InitialSessionState.CreateDefault();
            if (iss == null) { throw new Exception("Runtime mismatch - InitialSessionState.CreateDefault() returning NULL!"); }

            Log.JobO.Warn("Disabling ExecutionPolicy check (AuthorizationManager).");
            // Replaces the default manager with a plain AuthorizationManager for the session;
            // _LogSessionState recognizes this exact type when it logs the session state.
            iss.AuthorizationManager = new AuthorizationManager("ScriptRunner.PSHost");

            // Modules are imported into the session state only for local runs. For non-implicit
            // remoting they are passed as SRXImports in $SRX.SRXEnv by _PrepareSRX.
            if (_isLocal)
            {
                string[] imports = job.ImportsArray;
                string[] snapins = job.SnapInsArray;
                if (imports.Length > 0)
                {
                    Log.JobO.WarnFormat("Loading Modules: {0}", string.Join(",", imports));
                    iss.ImportPSModule(imports);
                }

                // Snap-ins are never loaded; each requested one produces a warning in the log and
                // a line in the pre-report.
                foreach (string snapin in snapins)
                {
                    PSSnapInException warning = new PSSnapInException("PowerShell 7 has no snap-ins, not loaded");
                    if (warning != null)
                    {
                        Log.JobO.WarnFormat(warning, "Loading PSSnapIn: {0}", snapin);
                        result.Report.GetPreReport().AppendLine("Warning loading PSSnapIn '{0}': {1}.", snapin, warning.Message);
                    }
                }

                // With impersonation, UseCurrentThread keeps pipeline execution on the thread that
                // entered the Impersonator block.
                if (_isImpersonate) { iss.ThreadOptions = PSThreadOptions.UseCurrentThread; }
            }

            // For cloud service targets, errors while opening the runspace throw. _Operate unpacks
            // a RunspaceOpenModuleLoadException to report its first record.
            if (_isConnectService) { iss.ThrowOnRunspaceOpenError = true; }

            _LogSessionState(iss);
            PSRunspace runspace = new PSRunspace(myPSHost, iss);
            try
            {
                // Published for ASYNC_Cancel; cleared right after _Operate and again in finally,
                // so it is null outside this window.
                _runspace = runspace.Runspace;
                success = _Operate(runspace, myPSHost, job, result);
                _runspace = null;
            }
            catch (Exception ex)
            {
                Log.JobO.Error(ex, "Error from PSRunner._Operate");
                throw;
            }
            finally
            {
                _runspace = null;
                if (runspace != null)
                {
                    Console.WriteLine("*** SRX: Disposing PowerShell Runspace...");
                    ((IDisposable)runspace).Dispose();
                }
            }

            Console.WriteLine("*** SRX: PowerShell Runspace closed.");
            return success;
        }

        /// <summary>
        /// Guards _Output and _hostbuffer, which the DataAdded handlers of two separate collections
        /// write to.
        /// </summary>
        object _sync = new object();

        /// <summary>
        /// Holds a trailing partial line of host text until a later write completes it or a flush
        /// emits it as its own item.
        /// </summary>
        string _hostbuffer = "";
        /// <summary>
        /// Drains host output written before Invoke into the log only, so it does not reach the job
        /// output. That includes output from the setup statements run by _PreExecute.
        /// </summary>
        void _clearHost(MyHostUserInterface hostUI)
        {
            var output1 = hostUI.LiveOutput.ReadAll();
            foreach (PSObject item in output1)
            {
                var info = item.ToString();
                Log.JobO.Info("Pre-execute Host stream: " + info);
            }
        }
        /// <summary>
        /// Splits host text at line breaks and moves every complete line into _Output, keeping the
        /// unterminated tail in _hostbuffer. Example: buffer "ab" and input "c\nde" split into "c"
        /// and "de". The prefix makes "abc", which is added, and "de" is held. An empty last piece
        /// leaves the buffer empty.
        /// </summary>
        private void _AddHostString(string output)
        {
            var lines = StrHelper.SplitAtLinebreaks(output, false);
            if (lines.Length > 0)
            {
                lock (_sync)
                {
                    string prefix = _hostbuffer;
                    _hostbuffer = "";
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        lines[0] = prefix + lines[0];
                    }

                    // All pieces but the last are complete lines; the last piece has no
                    // terminating break yet.
                    int cnt1 = lines.Length - 1;
                    for (int i = 0; i < cnt1; i++)
                    {
                        _Output.Add(new PSObject(lines[i]));
                    }

                    string last = lines.Last();
                    if (!string.IsNullOrEmpty(last))
                    {
                        _hostbuffer = last;
                    }
                }
            }
        }

        /// <summary>
        /// Emits the held partial line as its own item. It is called before each pipeline object
        /// and after Invoke, so host text keeps its place relative to pipeline output.
        /// </summary>
        private void _FlushHostStream()
        {
            lock (_sync)
            {
                string last = _hostbuffer;
                _hostbuffer = "";
                if (!string.IsNullOrEmpty(last))
                {
                    _Output.Add(new PSObject(last));
                }
            }
        }

        /// <summary>
        /// Universal sync access to output
        /// </summary>
        /// <param name="item"></param>
        private void _AddOutput(PSObject item)
        {
            // Pipeline objects take the same lock as host lines, so items from the two sources
            // interleave safely in _Output.
            lock(_sync)
            {
                _Output.Add(item);
            }
        }

        /// <summary>
        /// Filter is used to exclude debugging 'Information' output
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool _filterRecord(PSObject item)
        {
            // Returns true only for a non-null item whose base object's type name is
            // InformationRecord, compared case-insensitively; the caller drops items for which it
            // returns true.
            if (item == null) { return false; }
            if (item.BaseObject == null) { return false; }
            string typename = item.BaseObject.GetType().Name;
            if (!typename.Equals("InformationRecord", StringComparison.OrdinalIgnoreCase)) { return false; }
            return true;
        }

        /// <summary>
        /// Attaches two DataAdded handlers. Host UI text becomes lines in _Output, and objects from
        /// _LiveOutput are appended after any pending host text is flushed. It must run before
        /// Invoke, and each call adds another pair of handlers.
        /// </summary>
        private void _initLiveOutputCollector(PowerShell powershell, MyPSHost myPSHost)
        {
            MyHostUserInterface hostUI = myPSHost.UI as MyHostUserInterface;

            // Earlier host output is drained first, so only text written during Invoke is
            // captured.
            _clearHost(hostUI);

            hostUI.LiveOutput.DataAdded += (object sender, DataAddedEventArgs dataAddedEventArgs) =>
            {
                // ReadAll takes everything buffered so far, so one event can deliver several
                // items.
                var output1 = hostUI.LiveOutput.ReadAll();
                foreach (PSObject item in output1)
                {
                    if (item != null)
                    {
                        var info = item.ToString();

                        _AddHostString(info);
                        // Written without a line break because the host text carries its own
                        // breaks.
                        if (_outStreams) { Console.Write(info); }
                    }
                }
            };

            _LiveOutput.DataAdded += (object sender, DataAddedEventArgs dataAddedEventArgs) =>
            {
                var output2 = _LiveOutput.ReadAll();
                foreach (PSObject item in output2)
                {
                    if (item != null)
                    {
                        // InformationRecords are dropped only for non-local runs with _useStreams
                        // on; local or non-streamed runs keep every item. Example: a local run
                        // keeps everything, while a streamed remote run drops the
                        // InformationRecord and keeps the other objects.
                        if (_isLocal || (!_useStreams || !_filterRecord(item)))
                        {
                            // Pending host text is flushed first so it comes before the object
                            // that follows it.
                            _FlushHostStream();

                            _AddOutput(item);
                            if (_outStreams) { Console.WriteLine(item.ToString()); }
                        }
                    }
                }
            };
        }
        #endregion

        #region Internals
        /// <summary>
        /// Echoes collected host text and pipeline objects to the console.
        /// </summary>
        private bool _outStreams = true;  // To record or not to record
        /// <summary>
        /// Streamed mode: errors and output go to the local report, Write-Host is not replaced, and
        /// InformationRecords from non-local runs are filtered out.
        /// </summary>
        private bool _useStreams = true;  // To record or not to record

        private Version _version;
        private string _baseDir;
        private IINI _options;
        private bool _debug;
        /// <summary>
        /// Target flags set by Execute for the current job and read by session setup, $SRX
        /// preparation and reporting.
        /// </summary>
        private bool _isLocal;
        private bool _isImplicit;
        private bool _isSingle;
        private bool _isImpersonate;
        private bool _isConnectService;

        /// <summary>
        /// Report limits read from the [Report] options section in the constructor.
        /// </summary>
        private int _reportWidth;
        private int _maxmessage;
        private int _maxresult;

        /// <summary>
        /// Cancellable runspace
        /// </summary>
        private Runspace _runspace = null;
        /// <summary>
        /// Set by ASYNC_Cancel from another thread. Nothing in this class resets it, so once set,
        /// every later stage of _Operate on this instance treats the run as cancelled.
        /// </summary>
        private bool _isCancelled = false;
        /// <summary>
        /// Shared with the script as $SRX: built in _Operate and read by ASYNC_GetStartTime.
        /// Cleared after a normal finish, but left set after an exception so _CleanupOnError runs.
        /// </summary>
        private Hashtable _SRX = null;

        /// <summary>
        /// Runs one job on the runspace in timed stages: open, fill the pipeline, invoke, read
        /// results, report output, check errors. Cancellation is checked before filling and before
        /// invoking, and after invoking it forces failure. Terminating errors are caught and
        /// written to the reports. When the normal path did not finish, $SRX is still set and
        /// _CleanupOnError removes sessions and disconnects services.
        /// </summary>
        private bool _Operate(PSRunspace runspace, MyPSHost myPSHost, PSJob job, ScriptResult result)
        {
            ASRuntime elapsed = new ASRuntime();
            bool success = false;

            // With SRXSensitive, any $Error entry turns an otherwise successful run into a
            // failure.
            bool sensitiveError = job.HasOption(PSJob.SRXSensitive);

            using (var myps = PowerShell.Create())
            {
                try
                {
                    using (new RuntimeLogger(Log.JobO, "opening local PS Runspace"))
                    {
                        runspace.Runspace.Open();
                        // The PowerShell instance shares this runspace, so variables set through
                        // SessionStateProxy are visible to its commands.
                        myps.Runspace = runspace.Runspace;
                    }

                    // Case-insensitive keys, like PowerShell's own hashtables, so the script can
                    // use any letter case.
                    _SRX = new Hashtable(StringComparer.OrdinalIgnoreCase);
                    using (new RuntimeLogger(Log.JobO, "filling pipeline for execution"))
                    {
                        if (_isCancelled) { Log.JobO.Error("Can't fill pipeline - execution was cancelled."); }
                        else
                        {
                            _FillPipeline1(myps, _SRX, job, result.Report);
                        }
                    }

                    using (new RuntimeLogger(Log.JobO, "executing PowerShell pipeline"))
                    {
                        // _RunningFlag, which ASYNC_Cancel and ASYNC_GetStartTime read, is held by
                        // a FlagGuard only around collector setup and Invoke.
                        using (new FlagGuard(_RunningFlag))
                        {
                            if (_isCancelled) { Log.JobO.Error("Can't invoke PowerShell - execution was cancelled."); }
                            else
                            {
                                _initLiveOutputCollector(myps, myPSHost);

                                PSInvocationSettings pso = new PSInvocationSettings();
                                // Impersonation flows into the pipeline only when Execute entered
                                // an Impersonator block.
                                pso.FlowImpersonationPolicy = _isImpersonate;

                                // Empty input; results go to _LiveOutput instead of a returned
                                // collection, so its DataAdded handler sees them as they arrive.
                                IEnumerable input = new List<string>() { };
                                myps.Invoke(input, _LiveOutput, pso);
                                // Emits any host text left without a final line break after the
                                // pipeline ends.
                                _FlushHostStream();
                            }
                        }
                    }

                    Console.WriteLine("SRX: ...back from PowerShell at {0} ({1}).", DateTime.Now, elapsed.Elapsed);

                    using (new RuntimeLogger(Log.JobO, "creating output reports"))
                    {
                        // A cancelled run fails without reading SRXEnv.
                        if (_isCancelled) { success = false; }
                        else { success = _RetrieveResults(job, _SRX, result); }

                        // Output is rendered even for failed or cancelled runs; _Output is null
                        // only after Dispose.
                        if (_Output != null && _Output.Count > 0)
                        {
                            _ReportOutput(myPSHost, _Output, result.Report);
                        }
                    }

                    using (new RuntimeLogger(Log.JobO, "error checking"))
                    {
                        // Error-stream records are reported first; the returned count does not
                        // affect success.
                        GetErrorStreamErrors(myps, result.Report, result.Errors);
                        // A cancel, or a runspace no longer Opened (closed or broken), marks
                        // failure. It reports the state's reason instead of reading $Error, which
                        // needs an open runspace.
                        if (_isCancelled || (runspace.Runspace.RunspaceStateInfo.State != RunspaceState.Opened))
                        {
                            _RunspaceNotOpenError(runspace, result);
                            success = false;
                        }
                        else
                        {
                            if (sensitiveError) { Log.JobO.Warn("Sensitive error handling!"); }
                            // For a sensitive run false is passed, so _ReportErrors logs its
                            // summary at error level instead of warning.
                            int cntE = _ReportErrors(runspace, (success && !sensitiveError), result.Errors);
                            Log.JobO.DebugFormat("PS PowerShell error report created for {0} errors ({1}).", cntE, elapsed.Elapsed);
                            // Example: success true, SRXSensitive set and 2 $Error entries turn
                            // the result false; with 0 entries it stays true.
                            if (success & sensitiveError && cntE > 0)
                            {
                                success = false;
                            }
                        }
                    }

                    // Clearing and nulling $SRX marks the normal finish, which skips
                    // _CleanupOnError below.
                    _SRX.Clear();
                    _SRX = null;
                }
                catch (RuntimeException rex)
                {
                    // Takes the exception's own record unless the runspace open failed on module
                    // loads, in which case the first module-load record is used.
                    ErrorRecord erec = rex.ErrorRecord;
                    RunspaceOpenModuleLoadException omle = rex as RunspaceOpenModuleLoadException;
                    if (omle != null && omle.ErrorRecords != null && omle.ErrorRecords.Count > 0) { erec = omle.ErrorRecords[0]; }
                    ActionPreferenceStopException aext = rex as ActionPreferenceStopException;
                    string info;
                    // Stop-preference errors show message, category text and error id. Records
                    // with invocation info show command name, message and script position.
                    // Anything else falls back to the inner-exception chain.
                    if (aext != null)
                    {
                        ErrorCategoryInfo ei = erec.CategoryInfo;
                        info = string.Format("{0}: {1}\n{2}", aext.Message, ei != null ? ei.GetMessage() : "at ", erec.FullyQualifiedErrorId);
                    }
                    else if (erec.InvocationInfo != null && erec.Exception != null && !string.IsNullOrEmpty(erec.Exception.Message))
                    {
                        info = string.Format("Runtime exception: {0}: {1}\n{2}", erec.InvocationInfo.InvocationName, erec.Exception.Message, erec.InvocationInfo.PositionMessage);
                    }
                    else
                    {
                        info = ILog.GetInnerExceptionsString(rex, "Runtime exception");
                    }
                    result.Report.GetLocalReport().AppendLine("Terminating error from PowerShell execution: ");
                    result.Report.GetLocalReport().AppendLine(info);

                    Log.JobO.ErrorFormat(rex, "Terminating runtime exception from PowerShell execution");
                    result.Errors.GetLocalReport().AppendLine("Terminating error from PowerShell execution: {0}", info);
                    success = false;
                }
                catch (Exception ex)
                {
                    result.Report.GetLocalReport().AppendLine("Exception from PowerShell: ");
                    result.Report.GetLocalReport().AppendLine(ILog.GetInnerExceptionsString(ex));

                    Log.JobO.ErrorFormat(ex, "Exception from PowerShell");
                    result.Errors.GetLocalReport().AppendLine(ILog.GetInnerExceptionsString(ex, "Exception from PowerShell"));
                    success = false;
                }

                // Signal positive error(s) cleanup attempt, if not when cancelled...
                if (_SRX != null) { _CleanupOnError(myps, _SRX, result.Report.GetLocalReport()); }
            }

            Log.JobO.InfoFormat("...done with PowerShell (success = {0}, {1}).", success, elapsed.Elapsed);
            Console.WriteLine("...done with PowerShell (success = {0}, {1}) [{2}].", success, elapsed.Elapsed, DateTime.Now);

            return success;
        }

        /// <summary>
        /// Builds one message from the runspace state: "cancelled" when the state has no Reason,
        /// otherwise the Reason's exception chain. It writes the message to every host report,
        /// every host errors report, and the local report and errors.
        /// </summary>
        private static void _RunspaceNotOpenError(PSRunspace runspace, ScriptResult result)
        {
            string info = "";
            var reason = runspace.Runspace.RunspaceStateInfo.Reason;
            if (reason == null)
            {
                info = string.Format("*** SRX: Execution cancelled (PowerShell session state: {0})",
                    runspace.Runspace.RunspaceStateInfo.State);
            }
            else
            {
                info = ILog.GetInnerExceptionsString(reason,
                    string.Format("*** SRX: Execution stopped (PowerShell session state: {0})",
                    runspace.Runspace.RunspaceStateInfo.State));
            }

            Log.JobO.Warn(info);
            foreach (var host in result.Report.GetHosts())
            {
                result.Report.GetHostReport(host).AppendLine(info);
                result.Errors.GetHostReport(host).AppendLine(info);
            }

            result.Report.GetLocalReport().AppendLine(info);
            result.Errors.GetLocalReport().AppendLine(info);
        }

        /// <summary>
        /// Runs after a terminating error. It removes all PSSessions and, for cloud targets, calls
        /// the disconnect cmdlet for each service whose SRXConnected* key holds a non-empty value.
        /// It is skipped when the runspace is no longer Opened. Errors here are reported, not
        /// thrown, because _PostExecute passes stop = false.
        /// </summary>
        private void _CleanupOnError(PowerShell powershell, Hashtable srx, IReport report)
        {
            if (srx == null) { return; }

            if (powershell.Runspace.RunspaceStateInfo.State != RunspaceState.Opened)
            {
                Log.JobO.Warn("Error cleanup: Runspace closed, error cleanup skipped.");
                return;
            }

            using (RuntimeLogger rt = new RuntimeLogger(Log.JobO, "cleaning up session"))
            {
                // Commands and streams left from the failed run are cleared, so only cleanup
                // commands run and only their messages are reported.
                powershell.Commands.Clear();
                powershell.Streams.ClearStreams();
                // Get-PSSession piped into Remove-PSSession removes every session in this
                // runspace, including those opened by the Exchange and Skype wrapper functions.
                powershell.AddStatement().AddCommand("Get-PSSession").AddCommand("Remove-PSSession");

                if (_isConnectService)
                {
                    // ToString is called on the stored value, so these keys hold the cloud names
                    // or URLs set by _ConnectO365Service.
                    if (srx.ContainsKey("SRXConnectedAAD") && !string.IsNullOrEmpty(srx["SRXConnectedAAD"].ToString()))
                    {
                        powershell.AddStatement().AddCommand("Disconnect-AADService");
                    }

                    if (srx.ContainsKey("SRXConnectedSPO") && !string.IsNullOrEmpty(srx["SRXConnectedSPO"].ToString()))
                    {
                        powershell.AddStatement().AddCommand("Disconnect-SPOService");
                    }

                    if (srx.ContainsKey("SRXConnectedARM") && !string.IsNullOrEmpty(srx["SRXConnectedARM"].ToString()))
                    {
                        powershell.AddStatement().AddCommand("Disconnect-AzureRMAccount");
                    }

                    if (srx.ContainsKey("SRXConnectedAZ") && !string.IsNullOrEmpty(srx["SRXConnectedAZ"].ToString()))
                    {
                        powershell.AddStatement().AddCommand("Disconnect-AzAccount");
                    }
                }

                Log.JobO.WarnFormat("Error cleanup: Start {0}...", rt.BlockName);
                _PostExecute(powershell, report, rt.BlockName);
            }
        }

        /// <summary>
        /// Reads what the script left in $SRX.SRXEnv. Messages, e-mail texts and HTML are taken
        /// even after a failure; lists, legacy output strings and JSON only when SRXTermError is
        /// false. Returns false when SRXTermError is true or missing, or when SRXEnv itself is
        /// missing.
        /// </summary>
        private bool _RetrieveResults(PSJob job, Hashtable srx, ScriptResult result)
        {
            Hashtable srxVars = (srx.ContainsKey("SRXEnv")) ? (Hashtable)srx["SRXEnv"] : new Hashtable(StringComparer.OrdinalIgnoreCase);

            // Defaults to true: a missing or non-bool SRXTermError counts as failure.
            bool termError = _GetBoolFromPS(srxVars.ContainsKey("SRXTermError") ? srxVars["SRXTermError"] : null, true, "$SRXEnv.SRXTermError");

            // A missing key yields an empty string; an explicit $null value skips the assignment.
            object message = srxVars.ContainsKey("ResultMessage") ? srxVars["ResultMessage"] : "";
            if (message != null) { _SetResultMessage(message, result); }

            message = srxVars.ContainsKey("ResultEmail") ? srxVars["ResultEmail"] : "";
            if (message != null) { result.OutResultEmail = _GetResultString(message, "$SRXEnv.ResultEmail"); }

            message = srxVars.ContainsKey("ReportEmail") ? srxVars["ReportEmail"] : "";
            if (message != null) { result.OutReportEmail = _GetResultString(message, "$SRXEnv.ReportEmail"); }

            message = srxVars.ContainsKey("ResultHtml") ? srxVars["ResultHtml"] : "";
            // HTML is joined with line breaks and capped at _maxresult instead of _maxmessage.
            if (message != null) { result.OutResultHtml = _GetResultString(message, "$SRXEnv.ResultHtml", true, true); }

            if (termError) { return false; }  // failed script (TermExit or aborted) - stop parsing data

            var o1 = srxVars.ContainsKey("ResultList") ? srxVars["ResultList"] : null;
            var o2 = srxVars.ContainsKey("ResultList2") ? srxVars["ResultList2"] : null;
            int cnt;
            // ResultList fills OutStrings and gives the count; ResultList2 is kept as display
            // values only when its count matches.
            var com = _SetQueryResults(result, o1, o2, out cnt);
            if (!string.IsNullOrEmpty(com))
            {
                // Warn about unusable results, both for trace and operator
                result.Report.GetPostReport().AppendLine("Warning: {0} Ignoring ResultList2.", com);
                result.Errors.GetLocalReport().AppendLine("Warning: {0} Ignoring ResultList2.", com);
                Log.JobO.WarnFormat("Warning: {0} Ignoring ResultList2.", com);
            }
            result.Outs = cnt;

            // If nothing returned, check for legacy Drop-To-StdOut
            if (result.Outs == 0 && job.HasOption(PSJob.OutStrings))
            {
                // The object[] cast yields null for other collection types, which then counts as
                // no output.
                object[] outarray = (srxVars.ContainsKey("SRXOutObjects") ? srxVars["SRXOutObjects"] : new object[] { }) as object[];
                if (outarray != null && outarray.GetLongLength(0) > 0)
                {
                    result.Outs = _OutputStrings(outarray, result, false);
                    Log.JobO.InfoFormat("PS PowerShell output {0} objects ({1} used).", outarray.GetLongLength(0), result.Outs);
                }
            }

            message = srxVars.ContainsKey("ResultObjectJSON") ? srxVars["ResultObjectJSON"] : "";
            // JSON parts are joined with line breaks and capped at _maxmessage.
            if (message != null) { result.OutObjectJSON = _GetResultString(message, "$SRXEnv.ResultObjectJSON", true, false); }

            return true;
        }

        /// <summary>
        /// Flattens a PowerShell value to text. Arrays recurse and join their non-empty trimmed
        /// parts with CRLF when formatted, otherwise with commas; PSObjects are unwrapped to their
        /// base object. The result is trimmed and capped at _maxresult when large, otherwise at
        /// _maxmessage. Example: object[] {"a ", PSObject("b")} unformatted gives "a,b".
        /// </summary>
        private string _GetResultString(object content, string dbgname, bool formatted = false, bool large = false)
        {
            string result = "";
            if (content is string) { result = content as string; }
            else if (content is object[])
            {
                List<string> col = new List<string>();
                foreach (object n in content as object[])
                {
                    string s0 = _GetResultString(n, dbgname, formatted, large);
                    if (!string.IsNullOrEmpty(s0)) { col.Add(s0.Trim()); }
                }

                result = (formatted) ? string.Join("\r\n", col) : string.Join(",", col);
            }
            else if (content is PSObject)
            {
                object nested = (content as PSObject)?.BaseObject;
                if (nested != null) { result = _GetResultString(nested, dbgname, formatted, large); }
                else { result = content.ToString(); }
            }
            else
            {
                // Any other type, such as a number or a bool, becomes its ToString text.
                result = content.ToString();
                Log.JobO.DbgAssertFormat(content is PSObject, "{0}: Unexpected type: '{1}'??? ({2})", dbgname, content.GetType().FullName, result);
            }

            if (large) { return StrHelper.Truncate(result.Trim(), _maxresult); }
            return StrHelper.Truncate(result.Trim(), _maxmessage);
        }

        /// <summary>
        /// Routes ResultMessage. A string goes to OutMessage, truncated. An array is handled item
        /// by item through _SetOutMessage, and non-PSObject items are skipped. A single other
        /// object becomes OutMessage text, since _isSingle is set for every run.
        /// </summary>
        private void _SetResultMessage(object message, ScriptResult result)
        {
            if (message is object[])
            {
                Log.JobO.DbgAssert(!_isSingle && !_isLocal, "Multiple strings 'single' or 'local'");
                object[] omsgs = message as object[];
                foreach (object omsg in omsgs)
                {
                    PSObject psmsg = omsg as PSObject;
                    if (psmsg == null) { Log.JobO.DbgAssertFormat("Not a PSObject: {0}", omsg); }
                    else
                    {
                        _SetOutMessage(result, psmsg);
                    }
                }
            }
            else if (message is string)
            {
                result.OutMessage = StrHelper.Truncate(message as string, _maxmessage);
            }
            else
            {
                Log.JobO.DbgAssertFormat(message is PSObject, "Unexpected output message type '{0}'???", message.GetType().FullName);
                Log.JobO.DbgAssert(_isSingle, "Single PSObject not 'single'???");
                if (_isSingle) { result.OutMessage = StrHelper.Truncate(message.ToString(), _maxmessage); }
                else
                {
                    _SetOutMessage(result, message as PSObject);
                }
            }
        }

        /// <summary>
        /// A message with a PSComputerName goes to a per-host Report, created on first use with the
        /// _maxmessage limit. A message without one overwrites OutMessage, so of several such items
        /// only the last remains.
        /// </summary>
        private void _SetOutMessage(ScriptResult result, PSObject psobj)
        {
            string host = PSOutputCollector.GetPSComputerName(psobj);
            var info = psobj.ToString();
            if (!string.IsNullOrWhiteSpace(host))
            {
                if (!result.OutMessages.ContainsKey(host))
                {
                    result.OutMessages.Add(host, new Report(_maxmessage));
                }
                result.OutMessages[host].AppendLine(info);
            }
            else
            {
                result.OutMessage = StrHelper.Truncate(info, _maxmessage);
            }
        }

        /// <summary>
        /// Copies ResultList to OutStrings and, only when that produced items, ResultList2 to
        /// OutStrings2. A ResultList2 of a different non-zero length is cleared and a warning text
        /// returned; an empty ResultList2 is accepted. Example: 3 ResultList and 2 ResultList2
        /// values clear OutStrings2 and return "... 2 ResultList2 values but 3 ResultList values!".
        /// </summary>
        private string _SetQueryResults(ScriptResult result, object ql1, object ql2, out int count)
        {
            // Written via ArrayList - Enumerator is Object[]
            count = 0;
            // _AsArray returns null for a value that is neither enumerable nor a PSObject, which
            // counts as no results.
            Object[] outarray1 = (ql1 == null) ? null : _AsArray(ql1);
            if (outarray1 == null) { return ""; }

            count = _OutputStrings(outarray1, result, false);
            if (count > 0)
            {
                Log.JobO.InfoFormat("PS query output {0} key values.", count);
                Object[] outarray2 = (ql2 == null) ? null : _AsArray(ql2);
                int cnt2 = (outarray2 == null) ? 0 : _OutputStrings(outarray2, result, true);
                if (cnt2 == count)
                {
                    Log.JobO.InfoFormat("PS query output {0} display values.", cnt2);
                }
                else if (cnt2 > 0)
                {
                    // unuseable alternative display values - ignore!
                    result.OutStrings2.Clear();
                    return string.Format("Invalid query results: {0} ResultList2 values but {1} ResultList values!", cnt2, count);
                }
            }

            // NO SUCCESS CHECK - STDOUT SORTING USES THIS INFO
            return "";
        }

        /// <summary>
        /// ArrayList and object[] are converted directly, any other enumerable is copied item by
        /// item, and a lone PSObject becomes a one-element array. A string is IEnumerable, so it
        /// becomes an array of chars, which _OutputStrings then skips.
        /// </summary>
        private static object[] _AsArray(object obj)
        {
            ArrayList ocl = obj as ArrayList;
            Object[] oca = obj as Object[];
            PSObject ops = obj as PSObject;
            IEnumerable oen = obj as IEnumerable;

            if (ocl != null) { return ocl.ToArray(); }
            if (oca != null) { return oca; }
            if (oen != null)
            {
                List<object> temp = new List<object>();
                foreach (object item in oen) { temp.Add(item); }
                return temp.ToArray();
            }
            if (ops != null) { return new Object[] { ops }; }
            return null;
        }


        /// <summary>
        /// Reports the error stream after Invoke. A single record that is not a RemotingErrorRecord
        /// is a terminating error: streamed runs report it with an empty target name, otherwise
        /// under the first known host. Several records, or a remoting record, are each reported
        /// with a stack trace. Returns the record count, or 0 when HadErrors is false.
        /// </summary>
        private int GetErrorStreamErrors(PowerShell powershell, PSReport report, PSReport errors)
        {
            if (!powershell.HadErrors) { return 0; }  // no error recorded

            PSDataCollection<ErrorRecord> col = powershell.Streams.Error;
            if (col == null || col.Count <= 0) { return 0; }  // for safety sake

            Log.JobO.ErrorFormat("{0} PowerShell pipeline errors:", col.Count);

            // Remoting issue: The collection contains only the runtime exception... no other info.
            if (col.Count == 1 && !(col[0] is RemotingErrorRecord))
            {
                // Attribute error to first target
                string target = report.GetHosts().FirstOrDefault();
                Log.JobO.WarnFormat("   Found terminating error, for single remote target '{0}':", target);
                if (_useStreams) { _ReportErrorRecordForTarget("", report, errors, col[0]); }
                else { _ReportErrorRecordForTarget(target, report, errors, col[0]); }
            }
            else
            {
                foreach (var item in col)
                {
                    Log.JobO.ErrorFormat("   ->O {0}", item);  // available in trace or dump
                    _ReportErrorRecord(report, item, true);
                }
            };

            return col.Count;
        }

        /// <summary>
        /// Queues everything for Invoke. It logs payload and connection details, builds session
        /// options and typed arguments, and seeds $SRX. It then sets variables and runs the setup
        /// statements at once, and optionally connects cloud services, stopping on error. Last it
        /// queues the dot-sourced srxlocal1.ps1 from the base directory. The runspace must already
        /// be open, because variables are set through SessionStateProxy. The payload is passed only
        /// as $SRX entries.
        /// </summary>
        private void _FillPipeline1(PowerShell powershell, Hashtable SRX, PSJob job, PSReport report)
        {
            bool debug = job.HasOption(PSJob.debug);
            bool verbose = job.HasOption(PSJob.verbose);
            bool output = job.HasOption(PSJob.SRXOutput);
            bool stdout = job.HasOption(PSJob.OutStrings);
            bool stagedExecution = job.HasOption(PSJob.SRXStagedExecution);
            Log.JobO.InfoFormat("Options: debug: {0}, verbose: {1}, SRXStagedExecution: {2}, SRXOutput: {3}, OutStrings: {4}",
                debug ? "1" : "0", verbose ? "1" : "0", stagedExecution ? "1" : "0", output ? "1" : "0", stdout ? "1" : "0");

            // Payload/Imports/Profiles/SRXCredentials/PSSessionOption are logged as report.info (Prereport)
            ReportPayload(report.GetPreReport(), job);
            ReportPSRemoting(report.GetPreReport(), job);
            PSSessionOption op = _PrepareSessionOption(report.GetPreReport(), job, _options);
            // _ArgNames receives parameter names up to the last assigned one; _HiddenArgs receives
            // every hidden parameter name.
            List<string> _ArgNames = new List<string>();
            List<string> _HiddenArgs = new List<string>();
            Dictionary<string, object> SRXArgs = _PrepareSRXArgs(report.GetPreReport(), job, _ArgNames, _HiddenArgs);
            var SRXArgNames = new List<string>(SRXArgs.Keys);
            _PrepareSRX(SRX, job, _useStreams, _isLocal, stagedExecution, output, _isImplicit, SRXArgNames.ToArray(), _ArgNames.ToArray(), _HiddenArgs.ToArray());

            // 1st Phase - SRX Parameters
            using (RuntimeLogger rt = new RuntimeLogger(Log.JobO, "evaluating script parameters"))
            {
                // Without streams, this statement defines a Write-Host function that passes its
                // arguments to Write-Warning, so host text appears as warnings.
                if (!_useStreams)
                {
                    string dummycolor1 = @"function Write-Host { Write-Warning ""$args"" }";
                    powershell.AddStatement().AddScript(dummycolor1);
                }

                _SetPSVariables(powershell, SRXArgs, SRX, op);
                // Runs the queued statements now and clears them, so they are not part of the main
                // Invoke; errors here become report warnings, not failures.
                _PreExecute(powershell, report.GetPreReport(), rt.BlockName);
            }

            if (_isConnectService)
            {
                using (RuntimeLogger rt = new RuntimeLogger(Log.JobO, "connecting to O365/Azure"))
                {
                    if (job.Task.MyEffectiveTarget is TargetO365)
                    {
                        _ConnectO365Service(powershell, report.GetPreReport(), job, job.Task.MyEffectiveTarget as TargetO365, SRX, op);
                    }

                    // stop = true: the first error from a connect command throws a
                    // RuntimeException, which _Operate reports as a terminating error before the
                    // script runs.
                    _PreExecute(powershell, report.GetPreReport(), rt.BlockName, true);
                }
            }

            // 2nd Phase Script Execution
            string filename = DirHelper.AsAbsolutePath(_baseDir, "srxlocal1.ps1");

            StringBuilder cmd = new StringBuilder();
            // -debug and -verbose are appended when the job options ask for them. Example: with
            // both set, the statement becomes ". '<base>\srxlocal1.ps1' -debug -verbose".
            cmd.AppendFormat(@". '{0}'", filename);
            if (debug) { cmd.Append(" -debug"); }
            if (verbose) { cmd.Append(" -verbose"); }

            string invokestm = cmd.ToString();
            Log.JobO.InfoFormat("Invoking: {0}", invokestm);

            powershell.AddStatement().AddScript(invokestm);

            // Merge error and information streams of the last command into its output
            int cnt1 = powershell.Commands.Commands.Count();
            // The setup statements were already invoked and cleared, so this statement is the only
            // queued command. Merging its error and information streams into output makes those
            // records arrive in _LiveOutput, where _filterRecord can drop InformationRecords.
            powershell.Commands.Commands[cnt1 - 1].MergeMyResults(PipelineResultTypes.Error, PipelineResultTypes.Output);
            powershell.Commands.Commands[cnt1 - 1].MergeMyResults(PipelineResultTypes.Information, PipelineResultTypes.Output);
        }

        /// <summary>
        /// Same as _PreExecute, but errors are reported instead of thrown.
        /// </summary>
        private void _PostExecute(PowerShell powershell, IReport report, string message)
        {
            _PreExecute(powershell, report, message, false);
        }

        /// <summary>
        /// Invokes whatever is queued, then clears the commands; an empty queue does nothing.
        /// Results go to the log, warnings to log and report. Errors go to the report or, with
        /// stop, become a RuntimeException built from the first error record. Streams are cleared
        /// on the non-throwing path, so later checks do not report these messages again.
        /// </summary>
        private void _PreExecute(PowerShell powershell, IReport report, string message, bool stop = false)
        {
            if (powershell.Commands.Commands.Count() == 0)
            {
                Log.JobO.InfoFormat("Nothing to execute ({0})", message);
                return;
            }

            // Invoke PreExecute
            Collection<PSObject> res = powershell.Invoke();
            //Clear pipeline
            powershell.Commands.Clear();

            // Handle results
            if (res.Count > 0)
            {
                Log.JobO.InfoFormat("{0} PreExecute results '{1}':", res.Count, message);
                foreach (var item in res)
                {
                    Log.JobO.Info(item.ToString());
                }
            }

            PSDataCollection<WarningRecord> warns = powershell.Streams.Warning;
            if (warns.Count > 0)
            {
                Log.JobO.InfoFormat("{0} PreExecute warnings '{1}':", warns.Count, message);
                foreach (WarningRecord warn in warns)
                {
                    string info = warn.Message;
                    Log.JobO.WarnFormat("PreExecute Warning: {0}", info);
                    report.AppendLine("SRX Warning: " + info);
                }
            }

            PSDataCollection<ErrorRecord> errors = powershell.Streams.Error;
            if (errors.Count > 0)
            {
                foreach (ErrorRecord item in errors)
                {
                    if (item.Exception != null)
                    {
                        Log.JobO.Error(item.Exception, message);
                    }
                    else
                    {
                        Log.JobO.ErrorFormat("Error {0}: {1}", message, item);
                    }
                }

                var error0 = errors[0];
                var excep = error0.Exception;
                string source = (excep != null) ? excep.Source : "";
                string info = (excep != null) ? ILog.GetInnerExceptionsString(excep, "", "", false, true) : error0.ToString();
                if (stop)
                {
                    Log.JobO.Error("Throwing...");
                    // The thrown exception carries the first record, which the RuntimeException
                    // handler in _Operate reads as its ErrorRecord.
                    throw new RuntimeException(info, excep, error0);
                }
                else
                {
                    report.AppendLine("SRX Warning: Error {0} ({1}):", message, source);
                    report.AppendLine(info);
                }
            }

            powershell.Streams.ClearStreams();
        }


        /// <summary>
        /// Connect to O365 single sign-on - for the given script execution of cached powershell session
        /// </summary>
        private void _ConnectO365Service(PowerShell powershell, IReport report, PSJob job, TargetO365 tgt, Hashtable SRX, PSSessionOption op)
        {
            // Queues, but does not run, one connect statement for each enabled service, and
            // records in $SRX which ones need a later disconnect. A missing job credential is
            // replaced by one with user name "missing" and an empty password, and a warning is
            // reported.
            PSCredential creda = job.PSCredential;
            if (creda == null)
            {
                Log.JobO.ErrorFormat("SRX Warning: O365 credential missing!");
                report.AppendLine("SRX Warning: O365 credential missing!");
                creda = new PSCredential("missing", new SecureString());
            }

            if (tgt.ConnectAzureRM)
            {
                if (tgt.ServicePrincipal)
                {
                    Log.JobO.InfoFormat("Connecting to Azure as Service Principal: 'application ID' {0}...", creda.UserName);
                }
                else
                {
                    Log.JobO.InfoFormat("Connecting to Azure with 'organizational ID' {0}...", creda.UserName);
                }

                string cloud = tgt.AADCloud.ToString();
                IDictionary myargs = new Dictionary<string, object>();
                // Az and AzureRM differ in cmdlet name and in the tenant parameter name: Tenant
                // versus TenantId.
                string cmdlet = tgt.AzureModeAz ? "Connect-AzAccount" : "Connect-AzureRMAccount";

                // The credential is passed only when it has a user name.
                if (!string.IsNullOrEmpty(creda.UserName))
                {
                    myargs.Add("Credential", creda);
                }
                if (!string.IsNullOrEmpty(tgt.TenantID))
                {
                    if (tgt.AzureModeAz) { myargs.Add("Tenant", tgt.TenantID); }
                    else
                    {
                        myargs.Add("TenantId", tgt.TenantID);
                    }
                }
                myargs.Add("Environment", cloud);
                // Scope Process limits the saved Azure context to the current process.
                myargs.Add("Scope", "Process");
                myargs.Add("ErrorAction", "Stop");

                if (tgt.ServicePrincipal)
                {
                    // The service-principal form adds the ServicePrincipal switch; otherwise the
                    // same named parameters are used.
                    powershell.AddStatement().AddCommand(cmdlet).AddParameter("ServicePrincipal").AddParameters(myargs).AddParameter("Force").AddParameter("Verbose");
                }
                else
                {
                    powershell.AddStatement().AddCommand(cmdlet).AddParameters(myargs).AddParameter("Force").AddParameter("Verbose");
                }

                // Add for proper cleanup...
                myargs["TenantId"] = tgt.TenantID;

                // Recorded when the statement is queued, before it runs, so _CleanupOnError also
                // tries to disconnect after a failed connect.
                if (tgt.AzureModeAz) { SRX["SRXConnectedAZ"] = cloud; }
                else { SRX["SRXConnectedARM"] = cloud; }
            }

            if (tgt.ConnectAADOnline)
            {
                Log.JobO.InfoFormat("Connecting to O365 Azure AD (Version 2) as 'organizational ID' {0}...", creda.UserName);

                string cloud = tgt.AADCloud.ToString();
                powershell.AddStatement().AddCommand("Connect-AzureAD")
                    .AddParameter("Credential", creda)
                    .AddParameter("AzureEnvironmentName", cloud)
                    .AddParameter("ErrorAction", "Stop")
                    .AddParameter("Verbose");


                // Same rule as for Azure: the marker is set at queue time and drives
                // Disconnect-AzureAD in cleanup.
                SRX["SRXConnectedAAD"] = tgt.AADCloud.ToString();
            }

            // Microsoft Online Services Module for Windows PowerShell
            if (tgt.ConnectMSOnline)
            {
                Log.JobO.InfoFormat("Connecting to O365 Azure AD (MSOnline) as {0}...", creda.UserName);
                powershell.AddStatement().AddCommand("Connect-MsolService")
                    .AddParameter("Credential", creda)
                    .AddParameter("ErrorAction", "Stop")
                    .AddParameter("Verbose");
            }

            // SharePoint is connected only when an SPDomain is configured.
            if (tgt.ConnectSPOnline && !string.IsNullOrEmpty(tgt.SPDomain))
            {

                Log.JobO.InfoFormat("Connecting to O365 SharePoint Online (Microsoft.Online.SharePoint.PowerShell) as {0}...", creda.UserName);
                IDictionary myargs4 = new Dictionary<string, object>();
                string spo = tgt.SPDomain;
                if (!spo.Contains("://")) { spo = string.Format("https://{0}-admin.sharepoint.com", spo); }
                myargs4.Add("Url", spo);
                myargs4.Add("Credential", creda);
                powershell.AddStatement().AddCommand("Connect-SPOService").AddParameters(myargs4).AddParameter("ErrorAction", "Stop").AddParameter("Verbose");
                SRX["SRXConnectedSPO"] = spo;
            }

            if (tgt.ConnectSBOnline)
            {
                Log.JobO.InfoFormat("Connecting to O365 Lync Online (SkypeOnlineConnector) as {0}...", creda.UserName);
                // The script only defines wrapperfunc, and the next statement calls it with
                // credential and session option as parameter objects. The session it creates is
                // named and its commands imported into this runspace; Remove-PSSession in
                // _CleanupOnError later removes it.
                string code2 = "function wrapperfunc($cred, $op) {\n" +
                    "$s = New-CsOnlineSession -Credential $cred -SessionOption $op -Verbose\n" +
                    "if ($s) { $s.Name = 'Lync Online Connection' }\n" +
                    "$s = Import-PSSession $s -DisableNameChecking }";
                powershell.AddStatement().AddScript(code2);
                powershell.AddStatement().AddCommand("wrapperfunc").AddParameter("cred", creda).AddParameter("op", op);
            }

            if (tgt.ConnectXCOnline)
            {
                Log.JobO.InfoFormat("Connecting to O365 Exchange Online as {0}...", creda.UserName);
                // Same wrapper pattern with a fixed Exchange Online endpoint; redefining
                // wrapperfunc works because each definition runs right before its own call.
                string code3 = "function wrapperfunc($cred, $op) {\n" +
                    "$s = New-PSSession -Credential $cred -SessionOption $op -ConfigurationName Microsoft.Exchange -ConnectionUri 'https://outlook.office365.com/powershell-liveid/' -Authentication Basic -ErrorAction Stop -AllowRedirection -Verbose\n" +
                    "if ($s) { $s.Name = 'Exchange Online Connection' }\n" +
                    "$s = Import-PSSession $s -DisableNameChecking }";
                powershell.AddStatement().AddScript(code3);
                powershell.AddStatement().AddCommand("wrapperfunc").AddParameter("cred", creda).AddParameter("op", op);
            }
        }

        #region Report helpers
        /// <summary>
        /// Writes imports, snap-ins, library scripts and payload to the pre-report and the log.
        /// Throws when a library script is missing or the payload kind is unknown. _FillPipeline1
        /// calls it first, so such a job fails inside _Operate before any variable is set.
        /// </summary>
        private static void ReportPayload(IReport report, PSJob job)
        {
            string imps = job.Task.srxSRXImports;
            if (!string.IsNullOrEmpty(imps))
            {
                report.AppendLine("Imported Modules: {0}", imps);
                Log.JobO.InfoFormat("Imported Modules: {0}", imps);
            }

            string pssi = job.Task.srxSRXSnapIns;
            if (!string.IsNullOrEmpty(pssi))
            {
                report.AppendLine("Imported SnapIns: {0}", pssi);
                Log.JobO.InfoFormat("Imported SnapIns: {0}", pssi);
            }

            foreach (var prof in job.Profiles)
            {
                if (File.Exists(prof))
                {
                    report.AppendLine("Library script: {0}", prof);
                    Log.JobO.InfoFormat("Library script: {0}", prof);
                }
                else
                {
                    throw new Exception("Library script missing: " + prof);
                }
            }

            string payload = job.Task.pldSRXPayload;
            string version = "";
            switch (job.Task.pldSRXPayloadKind)
            {
                case PayloadKind.Script:
                    if (File.Exists(payload))
                    {
                        FileInfo fi = new FileInfo(payload);
                        // A script's version text comes from its last write time in UTC, formatted
                        // by StrHelper.Date2FileVersion and put in parentheses.
                        version = StrHelper.Date2FileVersion(fi.LastWriteTimeUtc);
                        version = "(" + version + ")";
                    }
                    report.AppendLine("Script: {0} {1}", payload, version);
                    Log.JobO.InfoFormat("Script: {0} {1}", payload, version);
                    break;

                case PayloadKind.Cmdlet:
                    report.AppendLine("Cmdlet: {0}", payload);
                    Log.JobO.InfoFormat("Cmdlet: {0}", payload);
                    break;

                case PayloadKind.ScriptBlock:
                    report.AppendLine("ScriptBlock: {0}", payload);
                    Log.JobO.InfoFormat("ScriptBlock: {0}", payload);
                    break;

                case PayloadKind.Function:
                    report.AppendLine("Function: {0}", payload);
                    Log.JobO.InfoFormat("Function: {0}", payload);
                    break;

                default:
                    Log.JobO.ErrorFormat("Unexpected payload kind '{0}'", job.Task.pldSRXPayloadKind);
                    throw new Exception(string.Format("Unexpected payload kind '{0}'", job.Task.pldSRXPayloadKind));
            }
        }

        private void ReportPSRemoting(IReport report, PSJob job)
        {
            // Defaults to the current Windows identity. With a job credential it becomes
            // "reference' -> 'user", with an impersonation note when _isImpersonate is set.
            string RUNAS = WinHelper.GetCurrentIdentityName("Service User");
            if (job.PSCredential != null)
            {
                RUNAS = job.Task.MyEffectiveTarget.SRXRemotingCred + "' -> '" + job.PSCredential.UserName + (_isImpersonate ? " (Impersonation)" : "");
            }

            TargetConnection tbase = job.Task.MyEffectiveTarget as TargetConnection;
            TargetO365 toffice = job.Task.MyEffectiveTarget as TargetO365;

            // TargetO365 lists the enabled O365 services and AzureRM separately. Other targets are
            // described as direct local execution or PS remoting.
            if (toffice != null)
            {
                List<string> sct = new List<string>();
                if (toffice.ConnectAADOnline) { sct.Add("Azure AD"); }
                if (toffice.ConnectMSOnline) { sct.Add("MSOnline"); }
                if (toffice.ConnectXCOnline) { sct.Add("Exchange Online"); }
                if (toffice.ConnectSPOnline) { sct.Add("SharePoint Online"); }
                if (toffice.ConnectSBOnline) { sct.Add("Skype for Business Online"); }

                if (sct.Count > 0)
                {
                    string list = StrHelper.AsLogList(sct, ", ");
                    report.AppendLine("Connecting to O365 ({0})", list);
                    report.AppendLine("   as '{0}':", RUNAS);
                    Log.JobO.InfoFormat("Connecting to O365 as '{0}' ({1}):", RUNAS, list);
                }

                if (toffice.ConnectAzureRM)
                {
                    report.AppendLine("Connecting to AzureRM");
                    report.AppendLine("   as '{0}':", RUNAS);
                    Log.JobO.InfoFormat("Connecting to AzureRM as '{0}':", RUNAS);
                }
            }
            else
            {
                if (_isLocal && !_isImplicit)
                {
                    // SRXConnect as user
                    bool elevated = WinHelper.IsElevated();
                    // Elevation is marked with *** in the report and spelled out in the log.
                    report.AppendLine("Direct Execution as '{0}'{1}:", RUNAS, elevated ? " ***" : "");
                    Log.JobO.InfoFormat("Direct Execution as '{0}'{1}:", RUNAS, elevated ? " (elevated)" : "");
                }
                else
                {
                    // PSRemoting
                    string auth = "", psop = "";
                    if (tbase.PSAuth != AuthMethod.Default) { auth = "PSAuth=" + tbase.PSAuth; }
                    if (!string.IsNullOrEmpty(tbase.PSConfigName)) { psop = "PSConfig=" + tbase.PSConfigName; }
                    // Authentication and configuration name are added only when they differ from
                    // the defaults. Example: PSAuth Kerberos with no config name gives "
                    // (PSAuth=Kerberos)".
                    string addon = StrHelper.AsLogList(", ", auth, psop);
                    if (!string.IsNullOrEmpty(addon)) { addon = " (" + addon + ")"; }
                    string scheme = string.Format("{0}PSRemoting as '{1}'{2}", _isImplicit ? "Implicit " : "", RUNAS, addon);
                    report.AppendLine("{0}:", scheme);
                    report.AppendLine("    -> {0} ({1})", tbase.ComputerName, tbase.SRXRemotingURI);
                    Log.JobO.InfoFormat("{0}: -> {1}", scheme, tbase.SRXRemotingURI);
                }
            }
        }
        #endregion

        private PSSessionOption _PrepareSessionOption(IReport report, PSJob job, IINI options)
        {
            // Starts from a 1-second cancel timeout and a 60-second idle timeout.
            // [PSSessionOption] keys come first from the target INI, then from the global options,
            // so global keys override target keys. A ProxyCredential reference is resolved through
            // the job, except under impersonation where it is ignored.
            PSSessionOption opts = new PSSessionOption();

            opts.CancelTimeout = TimeSpan.FromSeconds(1);
            opts.IdleTimeout = TimeSpan.FromSeconds(60);

            string proxycred = "";

            IINI psoptini = job.GetPSSessionOptionINI();
            if (psoptini.ExistSection("PSSessionOption"))
            {
                report.AppendLine("SRX: Loading {0} PSSessionOption target settings...", psoptini.GetKeys("PSSessionOption").Length);
                Log.JobO.WarnFormat("Loading {0} PSSessionOption target settings...", psoptini.GetKeys("PSSessionOption").Length);
                PSTypes.LoadOptionFromIni(opts, psoptini);
                proxycred = psoptini.GetString("PSSessionOption", "ProxyCredential", proxycred);
            }
            if (options.ExistSection("PSSessionOption"))
            {
                report.AppendLine("SRX: Loading {0} PSSessionOption option settings...", options.GetKeys("PSSessionOption").Length);
                Log.JobO.WarnFormat("Loading {0} PSSessionOption target settings...", options.GetKeys("PSSessionOption").Length);
                PSTypes.LoadOptionFromIni(opts, options);
                proxycred = options.GetString("PSSessionOption", "ProxyCredential", proxycred);
            }

            if (!string.IsNullOrEmpty(proxycred))
            {
                if (_isImpersonate)
                {
                    Log.JobO.WarnFormat("Ignoring PSSessionOption.ProxyCredential setting for impersonated execution: {0}", proxycred);
                }
                else
                {
                    string msg;
                    PSCredential proxy = job.RetrieveCredential(proxycred, out msg);
                    if (proxy != null)
                    {
                        opts.ProxyCredential = proxy;
                        report.AppendLine("   PSSessionOption.ProxyCredential = '{0}'", proxycred);
                    }
                    else
                    {
                        Log.JobO.WarnFormat("!!!Failed to retrieve item '{0}'! Can't set PSSessionOption.ProxyCredential. Error: {1}", proxycred, msg);
                        report.AppendLine("SRX Warning: Can't retrieve PSSessionOption.ProxyCredential: {0} ('{1}')", msg, proxycred);
                    }
                }
            }

            return opts;
        }

        /// <summary>Prepare SRX arguments from payload to PowerShell engine.</summary>
        /// <param name="report">Caller feedback on problems.</param>
        /// <param name="job">Script job to work from.</param>
        /// <param name="arglistnames">All script parameter names, including unassigned.</param>
        /// <param name="arglisthiddens">All script parameter names including hidden parameters.</param>
        /// <returns>The script parameters, actual parameters are function invoke.</returns>
        private static Dictionary<string, object> _PrepareSRXArgs(IReport report, PSJob job, List<string> arglistnames, List<string> arglisthiddens)
        {
            // Turns the job's SRXParam entities into script arguments. DateTime and SecureString
            // values are converted, PSCredential values come from the job's credential table, and
            // other non-vacant values stay strings; vacant ones are left out. Names after the last
            // assigned one are cut from arglistnames. Example: a, b, c, d with b and d vacant
            // gives a, b, c.
            Hashtable srxCreds = job.GetSRXCredsAsPSCredentials(report);

            Dictionary<string, object> myCore = new Dictionary<string, object>();
            List<string> namelist = new List<string>(); // all names, including vacant
            int cntNull = 0;
            foreach (var sp in job.Ctx.GetEntities<SRXParam>(false).ToList())
            {
                Log.JobO.DbgAssertFormat(!string.IsNullOrWhiteSpace(sp.prmName), "Invalid empty parameter name!");
                namelist.Add(sp.prmName);
                if (sp.prmHidden) { arglisthiddens.Add(sp.prmName); }

                object oActual = null;
                // Empty text or "$null" in any letter case counts as vacant.
                bool isVacant = string.IsNullOrEmpty(sp.prmValue) || sp.prmValue.Equals("$null", StringComparison.InvariantCultureIgnoreCase);
                if (!isVacant) { oActual = _PreprocessTypedParam(sp); }

                // A DateTime value that fails to parse comes back null here and is then passed on
                // as its plain string.
                if (oActual != null)
                {
                    cntNull = 0;
                    myCore.Add(sp.prmName, oActual);
                }
                else if (sp.prmType == ParamType.PSCredential)
                {
                    // Special handling of credentials
                    PSCredential procry = null;
                    if (srxCreds.ContainsKey(sp.prmName))
                    {
                        procry = srxCreds[sp.prmName] as PSCredential;
                        Log.JobO.DbgAssertFormat(procry != null, "Unexpected NULL PSCredential parameter: {0}", sp.prmName);
                    }

                    if (procry != null)
                    {
                        cntNull = 0;
                        myCore.Add(sp.prmName, procry);
                    }
                    else
                    {
                        // A vacant credential parameter warns only when a value was given but
                        // could not be resolved.
                        if (!string.IsNullOrEmpty(sp.prmValue))
                        {
                            report.AppendLine("SRX Warning: PSCredential parameter '${0}' missing! ('{1}')", sp.prmName, sp.prmValue);
                        }
                        // cntNull counts the current run of unassigned names; every assigned name
                        // resets it to 0.
                        cntNull++; // assume as "not named" using vacant parameters
                    }
                }
                // Pass all the other non-null values as plain strings
                else if (!isVacant)
                {
                    cntNull = 0;
                    string plainval = sp.prmValue;
                    myCore.Add(sp.prmName, plainval);
                }
                else
                {
                    cntNull++;
                }
            }

            // Tweak so that invoker is not (so often) adding a whole bunch of nulls
            int SRXArgsCount = namelist.Count - cntNull;

            arglistnames.AddRange(namelist.GetRange(0, SRXArgsCount));

            return myCore;
        }

        /// <summary>
        /// Returns a typed value for DateTime and SecureString parameters, and null for every other
        /// type or a date that does not parse. Dates try the universal sortable "u" form first,
        /// then a general invariant parse. Only the date part is kept, so any time of day is
        /// dropped.
        /// </summary>
        private static object _PreprocessTypedParam(SRXParam p)
        {
            string plainval = p.prmValue;
            if (p.prmType == ParamType.DateTime)
            {
                DateTime odat;
                DateTimeStyles estyle = DateTimeStyles.AllowWhiteSpaces;
                bool zulu = DateTime.TryParseExact(plainval, "u", DateTimeFormatInfo.InvariantInfo, estyle, out odat);
                if (!zulu)
                {
                    zulu = DateTime.TryParse(plainval, DateTimeFormatInfo.InvariantInfo, estyle, out odat);
                }
                if (zulu) { return odat.Date; }
                else return null;
            }

            if (p.prmType == ParamType.SecureString)
            {
                return DPUtils.StringToSecureString(plainval);
            }

            return null;
        }

        /// <summary>
        /// Fills the $SRX hashtable the script reads. Payload, kind as int, argument name lists,
        /// profiles and the placeholder start time go at the top level; run info and result slots
        /// go in SRXEnv. Result slots start as failure, SRXTermError = true, with empty strings and
        /// lists. Remote and implicit runs also get target URI, auth, config name, credential, and
        /// implicit-import settings or module and snap-in lists.
        /// </summary>
        private static void _PrepareSRX(Hashtable SRX, PSJob job, bool useStreams, bool islocal, bool staged, bool output, bool isImplicit, string[] SRXArgNames, string[] SRXArglistNames, string[] SRXArglistHidden)
        {
            SRX["SRXPayload"] = job.Task.pldSRXPayload;
            SRX["SRXPayloadKind"] = (int)job.Task.pldSRXPayloadKind;
            SRX["SRXArgNames"] = SRXArgNames;
            SRX["SRXArglistNames"] = SRXArglistNames;
            SRX["SRXProfiles"] = job.Profiles;
            // The same one-hour-ahead placeholder that ASYNC_GetStartTime returns when nothing
            // runs.
            SRX["SRXPayloadStarted"] = _Later();

            Hashtable srxVars = new Hashtable(StringComparer.OrdinalIgnoreCase);
            SRX["SRXEnv"] = srxVars;

            srxVars["SRXScriptName"] = _GetSRXScriptName(job);
            srxVars["SRXDisplayName"] = job.Task.jobTitle;
            srxVars["SRXArglistHidden"] = SRXArglistHidden;

            string srxStartedVia = job.Task.jobContext;
            if (!string.IsNullOrEmpty(srxStartedVia)) { srxVars["SRXStartedVia"] = srxStartedVia; }

            string srxStartedReason = job.Task.jobReason;
            if (!string.IsNullOrEmpty(srxStartedReason)) { srxVars["SRXStartedReason"] = srxStartedReason; }

            string srxSRXStartedBy = job.Task.srxSRXStartedBy;
            if (!string.IsNullOrEmpty(srxSRXStartedBy)) { srxVars["SRXStartedBy"] = srxSRXStartedBy; }

            string srxSRXStartedIP = job.Task.srxSRXStartedIP;
            if (!string.IsNullOrEmpty(srxSRXStartedIP)) { srxVars["SRXStartedIP"] = srxSRXStartedIP; }

            if (output) { srxVars["SRXOutput"] = true; }
            srxVars["SRXStagedExecution"] = staged;
            srxVars["SRXStreamed"] = useStreams;

            srxVars["SRXStarted"] = DateTime.Now;
            srxVars["SRXRunAs"] = "";
            srxVars["SRXElapsed"] = 0;

            // _RetrieveResults reads lists, legacy output and JSON only after this is set to
            // false.
            srxVars["SRXTermError"] = true;
            srxVars["ResultMessage"] = "";
            srxVars["ResultObjectJSON"] = null;
            srxVars["ResultEmail"] = "";
            srxVars["ReportEmail"] = "";
            srxVars["ResultHtml"] = "";
            srxVars["ResultList"] = new ArrayList();
            srxVars["ResultList2"] = new ArrayList();

            //### PSRemoting
            if (!islocal || isImplicit)
            {
                //# Fixed - SRX session defaults
                TargetConnection tgt = job.Task.MyEffectiveTarget as TargetConnection;
                // Cast as TargetConnection; this branch assumes the target has a remoting URI and
                // auth setting.
                SRX["SRXTarget"] = tgt.SRXRemotingURI;
                SRX["SRXAuth"] = PSJob.TranslateAuthMethod(tgt.PSAuth);
                if (!string.IsNullOrEmpty(tgt.PSConfigName))
                {
                    SRX["SRXConfigName"] = tgt.PSConfigName;
                }
                PSCredential cred = job.PSCredential;
                if (cred != null) { SRX["SRXCredential"] = cred; }

                srxVars["SRXRunOn"] = tgt.SRXRemotingURI;
                if (isImplicit)
                {
                    Hashtable impli = new Hashtable(StringComparer.OrdinalIgnoreCase);
                    if (!tgt.ImplicitNoImport)
                    {
                        string csv = tgt.ImplicitImports;
                        if (!string.IsNullOrEmpty(csv))
                        {
                            // A list containing '*' anywhere is passed as CommandName patterns,
                            // otherwise as module names. An empty list gives the Default marker,
                            // and ImplicitNoImport leaves the table empty.
                            string[] imports = ModelHelper.GetStrCollProp(tgt, TargetConnection.SchemaProperties.ImplicitImports, ",").ToArray();

                            if (csv.Contains('*')) { impli["CommandName"] = imports; }
                            else
                            {
                                impli["Module"] = imports;
                            }
                        }
                        else
                        {
                            impli["Default"] = "";
                        }
                    }

                    srxVars["SRXImplicitRemoting"] = impli;
                }
                else
                {
                    string[] imports = job.ImportsArray;
                    if (imports.Length > 0)
                    {
                        srxVars["SRXImports"] = imports;
                    }
                    string[] snapins = job.SnapInsArray;
                    if (snapins.Length > 0)
                    {
                        srxVars["SRXSnapIns"] = snapins;
                    }
                }
            }
        }

        /// <summary>
        /// Sets argument variables, $SRX and $PSSessionOption directly in the runspace. A string
        /// argument is parsed as the -Value of a Set-Variable command line. Examples: "42" becomes
        /// int 42, "$true" becomes True, "1,2" becomes an array, "hello" stays a string. "a b"
        /// stays the string "a b" and queues a FORCE TO STRING warning.
        /// </summary>
        private static int _SetPSVariables(PowerShell powershell, Dictionary<string, object> SRXArgs, Hashtable SRX, PSSessionOption op = null)
        {
            int n = 0;

            // Set SRX variables explicitely
            foreach (KeyValuePair<string, object> item in SRXArgs)
            {
                // Only string arguments are parsed; typed values from _PrepareSRXArgs are set
                // unchanged.
                if (item.Value is string)
                {
                    string val1 = item.Value.ToString().Trim();
                    string call1 = string.Format("Set-Variable -Description 'SRX Parameter Value' -Name {0} -Value {1}", item.Key, val1);
                    // call1 is only parsed: its value is taken if it is a constant (string, number, array, $true...), else as the plain string
                    Token[] tokens;
                    ParseError[] errors;
                    var statements = Parser.ParseInput(call1, out tokens, out errors).EndBlock.Statements;
                    // Only one statement with a single command counts; a value containing ';' or
                    // '|' splits it and falls back to the string.
                    var pipeline = (statements.Count == 1) ? statements[0] as PipelineAst : null;
                    var command = (pipeline != null && pipeline.PipelineElements.Count == 1) ? pipeline.PipelineElements[0] as CommandAst : null;
                    object value = val1;
                    try
                    {
                        // Seven elements mean exactly one value token after -Value; more tokens,
                        // as with unquoted spaces, raise the fallback.
                        if (errors.Length > 0 || command == null || command.CommandElements.Count != 7)
                        {
                            throw new ArgumentException(errors.Length > 0 ? errors[0].Message : "not a single value");
                        }
                        value = command.CommandElements[6].SafeGetValue();
                    }
                    catch (Exception e)
                    {
                        // The warning is queued, not run here; _PreExecute runs it and copies the
                        // message to the pre-report.
                        powershell.AddStatement().AddCommand("Write-Warning").AddArgument("FORCE TO STRING: $" + item.Key + " (" + e.Message + ")");
                    }
                    // Set on the runspace at once, so the variable exists before any queued
                    // statement runs.
                    _SetScriptVariable(powershell, item.Key, value, "SRX Parameter Value");

                    n++;
                }
                else
                {
                    n += _SetScriptVariable(powershell, item.Key, item.Value, "SRX Parameter Value");
                }
            }

            // Set SRX hash
            n += _SetScriptVariable(powershell, "SRX", SRX, "SRX Environment");
            // $PSSessionOption carries the prepared options; the Exchange and Skype wrappers
            // receive the same object as a parameter.
            if (op != null) { n += _SetScriptVariable(powershell, "PSSessionOption", op, "SRX Session Option"); }

            return n;
        }

        /// <summary>
        /// Sets the variable immediately through the runspace's SessionStateProxy and returns 0.
        /// </summary>
        private static int _SetScriptVariable(PowerShell powershell, string name, object value, string description = "")
        {
            powershell.Runspace.SessionStateProxy.SetVariable(name, value);
            return 0;
        }

        /// <summary>
        /// Accepts a bool or a PSObject wrapping a bool. Null, a null base object or any other type
        /// keeps the default and raises a debug assertion. Example: PSObject(false) gives false;
        /// the string "false" gives the default.
        /// </summary>
        static bool _GetBoolFromPS(object psValue, bool defaultValue, string locationInfo = "bool")
        {
            bool res = defaultValue;
            if (psValue == null) { Log.JobO.DbgAssertFormat("{0} PS output missing!", locationInfo); }
            else
            {
                PSObject perr = psValue as PSObject;
                if (psValue is bool) { res = (bool)psValue; }
                else if (perr != null)
                {
                    object orr = perr.BaseObject;
                    if (orr == null) { Log.JobO.DbgAssertFormat("Unexpected {0} PSObject.BaseObject is NULL???", locationInfo); }
                    else if (orr is bool) { res = (bool)orr; }
                    else
                    {
                        Log.JobO.DbgAssertFormat("Unexpected {0} PSObject.BaseObject type??? '{1}' = '{2}'",
                            locationInfo, orr.GetType().FullName, orr.ToString());
                    }
                }
                else
                {
                    Log.JobO.DbgAssertFormat("Unexpected {0} type??? '{1}' = '{2}'",
                        locationInfo, psValue.GetType().FullName, psValue.ToString());
                }
            }

            return res;
        }

        /// <summary>Standard PS-String conversion.</summary>
        /// <param name="ps">PowerShell environment/runspace, e.g. from controlled impersonation.</param>
        /// <param name="objs">Objects to output e.g. via Write-Objects in the cmdlet/script.</param>
        /// <returns>Text representation of the given objects.</returns>
        static string _OutString(PowerShell ps, PSObject[] objs)
        {
            // Formats objects the way the console would by piping them into Out-String. The
            // command list is cleared first, so one PowerShell instance can be reused across
            // calls.
            StringBuilder sb = new StringBuilder();
            ps.Commands.Clear();
            ps.AddCommand("Out-String");
            foreach (PSObject ocr in ps.Invoke(objs))
            {
                if (ocr.BaseObject != null)
                {
                    // Out-String text already contains its own line breaks, so base objects are
                    // appended as they are.
                    sb.Append(ocr.BaseObject.ToString());
                }
                else
                {
                    sb.AppendLine(ocr.ToString());
                }
            }

            return sb.ToString();
        }

        private void _ReportRemoteOutput(PowerShell ps, PSObject[] objs, PSReport report, string target = null)
        {
            // Appends the formatted text to the report for target, which is null unless a host
            // name is given.
            string sget = _OutString(ps, objs);
            report.GetHostReport(target).Append(sget);
        }

        /// <summary>Helper to appropriately report single error records to output/errors.</summary>
        /// <param name="objs">Single error record in output results.</param>
        /// <returns>Null non error or multiple objects, else the (only) error record.</returns>
        private ErrorRecord _DetectSingleError(PSObject[] objs)
        {
            // Only a lone object that converts to ErrorRecord counts; LanguagePrimitives also
            // unwraps a PSObject-wrapped record.
            if (objs.Length != 1) { return null; }

            ErrorRecord er;
            if (LanguagePrimitives.TryConvertTo<ErrorRecord>(objs[0], out er) && er != null) { return er; }
            return null;
        }


        /// <summary>Report error, candidates are PSObject with output/Debug records.</summary>
        /// <param name="ps">PowerShell environment/runspace, e.g. from controlled impersonation.</param>
        /// <param name="coll">Collected output from a finished job.</param>
        /// <param name="report">Where to store the extracted report.</param>
        private void _ReportLocalOutput(PowerShell ps, PSOutputCollector coll, PSReport report)
        {
            // Item by item, so each error record in untargeted output is reported as an error,
            // while other items are formatted into the local report in order.
            foreach (PSObject item in coll.GetTargetOutput(null).ToArray())
            {
                PSObject[] objs = new PSObject[] { item };
                ErrorRecord connectError = _DetectSingleError(objs);
                if (connectError != null)
                {
                    Log.JobO.ErrorFormat(" --> Output ErrorRecord: {0}", connectError);
                    _ReportErrorRecord(report, connectError, false);
                }
                else
                {
                    string content = _OutString(ps, objs);
                    report.GetLocalReport().Append(content);
                }
            }
        }

        /// <summary>
        /// Picks a collector by mode: local or streamed output gives one untargeted list, otherwise
        /// a single-target or multi-target one. Local runs format everything into the untargeted
        /// report. Streamed remote runs treat a lone ErrorRecord as an error. Otherwise untargeted
        /// items are reported first, then each target's items.
        /// </summary>
        private void _ReportOutput(MyPSHost myPSHost, IEnumerable<PSObject> results, PSReport report)
        {
            PSOutputCollector collector;

            if (_useStreams) { collector = PSOutputCollector.CreateLocalOutput(results); }
            else if (_isLocal) { collector = PSOutputCollector.CreateLocalOutput(results); }
            else if (_isSingle) { collector = PSOutputCollector.CreateSingleOutput(results); }
            else
            {
                collector = PSOutputCollector.CreateMultiOutput(results);
            }

            // Provide separate result per target with full output to be available (objects, empty object)
            using (Runspace ps1 = RunspaceFactory.CreateRunspace(myPSHost))
            {
                // Formatting runs in a new runspace on the same host, independent of the job
                // runspace's state.
                ps1.Open();
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.Runspace = ps1;

                    if (_isLocal)
                    {
                        _ReportRemoteOutput(ps, collector.GetTargetOutput(null).ToArray(), report);
                    }
                    else if (_useStreams)
                    {
                        PSObject[] objs = collector.GetTargetOutput(null).ToArray();
                        ErrorRecord connectError = _DetectSingleError(objs);
                        if (connectError != null)
                        {
                            Log.JobO.ErrorFormat(" --> Output ErrorRecord: {0}", connectError);
                            _ReportErrorRecord(report, connectError, false);
                        }
                        else
                        {
                            _ReportRemoteOutput(ps, objs, report);
                        }
                    }
                    else
                    {
                        _ReportLocalOutput(ps, collector, report);

                        foreach (string tgt in collector.GetTargets())
                        {
                            _ReportRemoteOutput(ps, collector.GetTargetOutput(tgt).ToArray(), report, tgt);
                        }
                    }
                }
            }
        }

        private int _ReportErrors(PSRunspace runspace, bool success, PSReport errors)
        {
            // $Error can only be read from an open runspace, so a closed one reports 0 entries.
            if (runspace.Runspace.RunspaceStateInfo.State != RunspaceState.Opened) { return 0; }

            object oleg = runspace.Runspace.SessionStateProxy.GetVariable("Error");
            ArrayList ocl = oleg as ArrayList;
            // $Error may come back as the ArrayList itself or wrapped, so the enumerable form is
            // tried as a second source.
            IEnumerable e = LanguagePrimitives.GetEnumerable(oleg);
            if (ocl == null) { ocl = e as ArrayList; }  // eine deprimierende PowerShell Eigenheit...

            if (ocl == null || ocl.Count <= 0) { return 0; }

            // The success flag only picks warning or error level for the summary line.
            if (success) { Log.JobO.WarnFormat("{0} Non-terminating PowerShell execution errors ($Error).", ocl.Count); }
            else { Log.JobO.ErrorFormat("{0} PowerShell execution errors ($Error):", ocl.Count); }
            for (int i = 0; i < ocl.Count; i++)
            {
                object olg = ocl[i];
                _ReportError(errors, olg);
            }

            // The count returned is what SRXSensitive checks in _Operate.
            return ocl.Count;
        }

        /// <summary>Convert output to string, dependent whether we collect ResultList or ResultList2.</summary>
        /// <param name="outarray">Items to process.</param>
        /// <param name="result">Where to collect objects.</param>
        private static int _OutputStrings(Object[] outarray, ScriptResult result, bool scnd)
        {
            // Strings are added as they are and PSObjects through ToString. Other items, including
            // nulls, are skipped and not counted. Example: {"a", PSObject(5), null} adds 2 items.
            int cnt = 0;
            List<string> targetCol = scnd ? result.OutStrings2 : result.OutStrings;
            foreach (Object item in outarray)
            {
                if (item is string)
                {
                    targetCol.Add((string)item);
                    cnt++;
                }
                else
                {
                    PSObject pobj = item as PSObject;
                    if (pobj != null)
                    {
                        var s0 = pobj.ToString();
                        cnt++;
                        targetCol.Add(s0);
                    }
                }
            }

            return cnt;
        }

        /// <summary>
        /// Keeps only PSObjects that PSTypes.IsObjectType accepts; items that are not PSObjects are
        /// dropped.
        /// </summary>
        private static object[] _FilterOutput(object[] output, PSJob job)
        {
            List<object> trimmed = new List<object>();
            foreach (object item in output)
            {
                PSObject ops = item as PSObject;
                if (ops != null && PSTypes.IsObjectType(ops))
                {
                    trimmed.Add(item);
                }
            }

            return trimmed.ToArray();
        }

        /// <summary>Standard PS-WriteObject based text-file export.</summary>
        /// <param name="runspace">PowerShell environment/runspace, e.g. from controlled impersonation.</param>
        /// <param name="file">Exact .XML file name for final persistence.</param>
        /// <param name="output">Objects collected from host result output.</param>
        static int _WriteCliXML(PSRunspace runspace, string file, Object[] output)
        {
            // Pipes the objects into Export-CliXML at the given path on the job runspace and
            // returns the number of input objects.
            PowerShell ps = PowerShell.Create();
            ps.Runspace = runspace.Runspace;
            ps.AddCommand("Export-CliXML").AddParameter("Path", file);
            ps.Invoke(output);
            return output.Length;
        }

        /// <summary>
        /// Report script errors in 1:1 order with the runspace's errors
        /// </summary>
        /// <param name="errors"></param>
        /// <param name="a"></param>
        private void _ReportError(PSReport errors, object a, string prefix = "")
        {
            // Dispatches one $Error entry by type: a PSObject first, then a raw ErrorRecord
            // without stack trace, and anything else as plain text.
            PSObject ops = a as PSObject;
            ErrorRecord e = a as ErrorRecord;

            if (ops != null) { _ReportErrorPSObject(errors, ops, prefix); return; }
            if (e != null) { _ReportErrorRecord(errors, e, false, prefix); return; }

            _ReportErrorObject(errors, a, prefix);
        }

        /// <summary>
        /// With streams the entry goes to the local errors report, otherwise to the report of its
        /// PSComputerName; the log line gets a [host] prefix when the host is known.
        /// </summary>
        private void _ReportErrorPSObject(PSReport errors, PSObject b, string prefix = "")
        {
            object o = b.BaseObject;
            string host = PSOutputCollector.GetPSComputerName(b);
            if (_useStreams) { errors.GetLocalReport().AppendLine("{0} ({1})", b, o); }
            else
            {
                errors.GetHostReport(host).AppendLine("{0} ({1})", b, o);
            }
            Log.JobO.ErrorFormat("{0}{1}{2} ({3})", _GetComputerNamePraefix(host), prefix, b, o);
        }

        /// <summary>
        /// Fallback for entries that are neither PSObject nor ErrorRecord: the ToString text,
        /// indented, goes to the local errors report.
        /// </summary>
        private static void _ReportErrorObject(PSReport errors, object a, string prefix = "")
        {
            errors.GetLocalReport().AppendLine("   {0} ", a.ToString());
            Log.JobO.ErrorFormat("{0}{1}", prefix, a.ToString());
        }

        /// <summary>
        /// Formats one error record and writes it to the local or per-host errors report and the
        /// log. A record without a computer name whose ErrorDetails message yields one is also
        /// copied to that host's report. Invoke-Command parser errors without a host also go to the
        /// invoke report.
        /// </summary>
        private void _ReportErrorRecord(PSReport errors, ErrorRecord e, bool withStack = true, string prefix = "")
        {
            ErrorCategoryInfo c = e.CategoryInfo;
            string stack = e.ScriptStackTrace;
            string host = PSOutputCollector.GetPSComputerName(e);
            string praefix = _GetComputerNamePraefix(host);
            string info = e.ToString();
            // Example: Activity "Get-Item" turns "x not found" into "Get-Item: x not found
            // (<category text>)".
            if (c != null && !string.IsNullOrEmpty(c.Activity)) { info = string.Format("{0}: {1} ({2})", c.Activity, info, c); }

            // 'Information' output causes problems with Parse Error on Invoke-Command above...
            if (string.IsNullOrWhiteSpace(host) && _IsInvokeParseError(e))
            {
                errors.GetInvokeReport().AppendLine(info);
            }

            // The stack trace is appended on its own line only when requested and present.
            string sstack = (withStack && stack != null) ? string.Format("{0}{1}", Environment.NewLine, stack) : "";

            if (string.IsNullOrEmpty(host) && e.ErrorDetails != null)
            {
                //# Errors in output should be forwarded to the PSError collector
                string arrivalHost = PSOutputCollector.GetPSComputerName(e.ErrorDetails.Message);
                if (!string.IsNullOrEmpty(arrivalHost))
                {
                    errors.GetHostReport(arrivalHost).AppendLine("{0}{1}", info, sstack);
                }
            }

            if (_useStreams)
            {
                errors.GetLocalReport().AppendLine("{0}{1}", info, sstack);
            }
            else
            {
                errors.GetHostReport(host).AppendLine("{0}{1}", info, sstack);
            }
            Log.JobO.ErrorFormat("{0}{1}{2}", praefix, prefix, info);
            if (stack != null) { Log.JobO.ErrorFormat("{0}", stack); }
        }

        /// <summary>
        /// Writes the record text to the target's errors report and the category summary, or the
        /// record text, to its output report. For a RemoteException it also adds the remote
        /// PositionMessage, which points at the failing script line.
        /// </summary>
        private void _ReportErrorRecordForTarget(string target, PSReport report, PSReport errors, ErrorRecord error01)
        {
            string info = error01.ToString();
            errors.GetHostReport(target).AppendLine(info);

            ErrorCategoryInfo cinfo = error01.CategoryInfo;
            if (cinfo != null) { info = cinfo.ToString(); }

            report.GetHostReport(target).AppendLine(info);
            Log.JobO.ErrorFormat("{0}{1}", _GetComputerNamePraefix(target), info);

            RemoteException exc = error01.Exception as RemoteException;
            if (exc == null) { return; }

            PSObject inv = exc.SerializedRemoteInvocationInfo;
            if (inv == null || inv.Properties == null) { return; }

            string xtra = "";
            foreach (PSPropertyInfo item in inv.Properties)
            {
                if (item.Name != null && item.Value != null && item.Name.Equals("PositionMessage", StringComparison.OrdinalIgnoreCase))
                {
                    xtra = item.Value.ToString();
                    if (!string.IsNullOrEmpty(xtra))
                    {
                        report.GetHostReport(target).AppendLine(xtra);
                        Log.JobO.Error(xtra);
                    }
                }
            }
        }

        /// <summary>
        /// True only for a record without a computer name whose category activity is Invoke-Command
        /// and whose category is ParserError. It logs a warning for any Invoke-Command record it
        /// sees.
        /// </summary>
        static bool _IsInvokeParseError(ErrorRecord e)
        {
            if (!string.IsNullOrEmpty(PSOutputCollector.GetPSComputerName(e))) { return false; }

            ErrorCategoryInfo cinfo = e.CategoryInfo;
            if (cinfo == null || cinfo.Activity != "Invoke-Command") { return false; }

            Log.JobO.WarnFormat("Error on Invoke-Command: {0}", e);
            if (cinfo.Category == ErrorCategory.ParserError) { return true; }

            return false;
        }

        /// <summary>
        /// Example: "srv1" gives "[srv1] "; a blank name gives an empty prefix.
        /// </summary>
        private static string _GetComputerNamePraefix(string ComputerName)
        {
            if (string.IsNullOrWhiteSpace(ComputerName)) { return ""; }

            return "[" + ComputerName + "] ";
        }

        /// <summary>
        /// Value of SRXEnv.SRXScriptName: the file name only for scripts, the payload text for
        /// cmdlets and functions, a fixed marker for script blocks, and the kind in a marker for
        /// anything else.
        /// </summary>
        private static string _GetSRXScriptName(PSJob job)
        {
            string result = "";
            switch (job.Task.pldSRXPayloadKind)
            {
                case PayloadKind.Script:
                    result = Path.GetFileName(job.Task.pldSRXPayload);
                    break;
                case PayloadKind.Cmdlet:
                    result = job.Task.pldSRXPayload;
                    break;
                case PayloadKind.ScriptBlock:
                    result = "-ScriptBlock-";
                    break;
                case PayloadKind.Function:
                    result = job.Task.pldSRXPayload;
                    break;
                default:
                    result = string.Format("-unknown{0}-", job.Task.pldSRXPayloadKind);
                    break;
            }
            return result;
        }

        /// <summary>
        /// When both are set, the snap-in name replaces the module name as prefix.
        /// </summary>
        private static string _GetPartName(InitialSessionStateEntry a)
        {
            string custom = "";
            if (a.Module != null && !string.IsNullOrEmpty(a.Module.Name)) { custom = a.Module.Name + ": "; }
            if (a.PSSnapIn != null && !string.IsNullOrEmpty(a.PSSnapIn.Name)) { custom = a.PSSnapIn.Name + ": "; }

            return custom + a.Name;
        }

        private static string _GetPartName(ModuleSpecification a)
        {
            string s = a.Name;
            // The version is shown with four fields after the module name.
            if (a.Version != null) { s += " " + a.Version.ToString(4); }
            return s;
        }

        /// <summary>
        /// Logs the count at Info and each entry at Info or, with debug, at Debug level.
        /// </summary>
        private static void _LogList<T>(InitialSessionStateEntryCollection<T> coll, string name, bool debug = false) where T : InitialSessionStateEntry
        {
            Log.JobO.InfoFormat("{0}: ({1})", name, coll.Count);
            foreach (T eacha in coll)
            {
                if (debug) { Log.JobO.DebugFormat("  {0}", _GetPartName(eacha)); }
                else
                {
                    Log.JobO.InfoFormat("  {0}", _GetPartName(eacha));
                }
            }
        }

        /// <summary>
        /// Same layout as the session-state list, for module specifications.
        /// </summary>
        private static void _LogList<T>(ReadOnlyCollection<T> coll, string name, bool debug = false) where T : ModuleSpecification
        {
            Log.JobO.InfoFormat("{0}: ({1})", name, coll.Count);
            foreach (T eacha in coll)
            {
                if (debug) { Log.JobO.DebugFormat("  {0}", _GetPartName(eacha)); }
                else
                {
                    Log.JobO.InfoFormat("  {0}", _GetPartName(eacha));
                }
            }
        }

        /// <summary>
        /// Logs the session state before the runspace is built; the high-volume lists (providers,
        /// commands, formats, types, variables) are logged per entry only at Debug level.
        /// </summary>
        private static void _LogSessionState(InitialSessionState iss)
        {
            Log.JobO.InfoFormat("Initial Session State  : {0}", iss.GetType());
            Log.JobO.InfoFormat("   ApartmentState      : {0}", iss.ApartmentState);
            var authmgr = iss.AuthorizationManager;
            Type amgrt = authmgr.GetType();
            // Labelled as the custom manager when the type is exactly AuthorizationManager, as set
            // in _RunScript1; any other manager is logged by type name.
            Log.JobO.InfoFormat("   AuthorizationManager: {0}", (amgrt == typeof(AuthorizationManager)) ? "ScriptRunner Authorization Manager" : amgrt.ToString());
            Log.JobO.InfoFormat("   LanguageMode        : {0}", iss.LanguageMode);
            Log.JobO.InfoFormat("   ThreadOptions       : {0}", iss.ThreadOptions);
            if (iss.ThrowOnRunspaceOpenError) { Log.JobO.Info("   ThrowOnRunspaceOpenError"); }

            _LogList(iss.Assemblies, "Assemblies");
            _LogList(iss.Modules, "Modules");
            _LogList(iss.Providers, "Providers", true);
            _LogList(iss.Commands, "Commands", true);
            _LogList(iss.Formats, "Formats", true);
            _LogList(iss.Types, "Types", true);
            _LogList(iss.Variables, "Variables", true);
        }
        #endregion
    }
}
