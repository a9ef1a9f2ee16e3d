/*
 * Runs a PowerShell script job by launching a separate host process and turning its report into
 * job results. CreateJobs expands target containers, by their container mode, into one job per
 * leaf target, optionally overwriting child settings with the container's. DoStart clears leftover
 * files in the working directory and builds an SRXRequest entity in a fresh context holding
 * payload, effective target, parameters, imports, options and token. It then passes that request
 * to the host either as a file path on the command line or as XML on standard input. While the
 * host runs, its stdout and stderr lines are appended to the job report; DoCancelAsync creates a
 * cancel file, and DoGetResults parses the report file into the job's result, error and
 * output-string fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.Util.INI;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using static Com.JalteRix.VSR.Base.ModelData.Generated;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.BE.Backend.Execution
{
    /// <summary>
    /// One instance per leaf target; the constructor is private, so instances come only from
    /// CreateJobs. The working-directory file names below are all resolved against the workdir
    /// passed to DoStart, DoGetResults and DoCancelAsync.
    /// </summary>
    class ScriptJobPS : ScriptJob
    {
        #region [pvt] Script Engine

        // File names in engine working directory:
        private static string _CANCELFILE = "cancel.xml";   // signal file

        /// <summary>
        /// Host output read by DoGetResults; if it is missing, a generic error report is used
        /// instead. After a successful read, _Cleanup moves it to report.bck.log, so the next run
        /// does not find a stale report.
        /// </summary>
        private static string _REPORTFILE = "report.log";   // output file
        /// <summary>
        /// Request file name that _Prepare deletes, if present, before each start; the request that
        /// is actually written goes to _REQUESTXML2.
        /// </summary>
        private static string _REQUESTXML = "111.xml";
        /// <summary>
        /// Path returned by _Cleanup and _Prepare. DoStart writes the serialized request here in
        /// command-line or debug mode, and _Cleanup deletes any leftover copy.
        /// </summary>
        private static string _REQUESTXML2 = "222.xml";
        /// <summary>
        /// Executable started for the host; DoStart may wrap it in a cmd.exe call when the
        /// SRXRunCmd INI setting is 1.
        /// </summary>
        private string _Runner = null;

        /// <summary>
        /// Receives out-string entries when the executing action has a selection choice; see
        /// _GenerateOutStrings.
        /// </summary>
        private ParamChoices _ChoiceMgr;

        // Action Engine Optional Args (see OptionSpec in Action Engine)
        public static readonly string debug = "debug";
        /// <summary>
        /// _SetSRXOptions adds each of these names to the comma-separated optOptions string of the
        /// request when its condition holds; the host receives them only as plain text.
        /// </summary>
        public static readonly string verbose = "verbose";
        public static readonly string SRXOutput = "SRXOutput";
        public static readonly string SRXStagedExecution = "SRXStagedExecution";
        public static readonly string SRXSensitive = "SRXSensitive";
        public static readonly string OutStrings = "OutStrings";
        public static readonly string ReportWidthLarge = "ReportWidthLarge";
        public static readonly string ReportSizeLarge = "ReportSizeLarge";

        // instance member variables

        private ScriptJobPS(AppEnv appenv, EntityContext officialContext, CItem access, CItem token,
            IStagingMgr stamgr, ParamChoices choiceMgr, string runner, JobControl job, RunParams runParams, TargetItem target, TargetContainer parent = null)
            : base(appenv, officialContext, access, token, stamgr, job, runParams, target, parent)
        {
            _ChoiceMgr = choiceMgr;
            _Runner = runner;
        }

        #endregion [pvt] Script Engine

        #region Target Container Processing

        /// <summary>
        /// Returns one job per leaf target, in target order, with containers expanded depth-first.
        /// An empty Targets collection yields an empty list, and a container whose mode selects no
        /// children adds nothing.
        /// </summary>
        public static List<ScriptJobPS> CreateJobs(AppEnv appenv, EntityContext officialContext, CItem access, CItem token,
            IStagingMgr stamgr, ParamChoices choiceMgr, string runner, JobControl job, RunParams runParams)
        {
            List<ScriptJobPS> requests = new List<ScriptJobPS>();

            _CreateJobs(runParams.Targets, requests, appenv, officialContext, access, token, stamgr, choiceMgr, runner, job, runParams);

            return requests;
        }

        /// <summary>
        /// Recursive worker: leaves become jobs that are appended to requests, while containers are
        /// replaced by the children _ExtractTargets picks and are then walked again.
        /// </summary>
        private static void _CreateJobs(IEnumerable<TargetItem> targets, List<ScriptJobPS> requests, AppEnv appenv, EntityContext officialContext, CItem access, CItem token,
            IStagingMgr stamgr, ParamChoices choiceMgr, string runner, JobControl job, RunParams runParams, TargetContainer parent = null)
        {
            foreach (TargetItem ti in targets)
            {
                TargetContainer tc = ti as TargetContainer;
                if (null != tc)
                {
                    List<TargetItem> parts = _ExtractTargets(appenv, tc);

                    Log.ASR.InfoFormat("{0}: Extracting {1} to {2} targets", job.DisplayName, tc.ToStringD(), parts.Count);

                    // Passes tc as parent, so each job records only its nearest container.
                    // Containers nested inside the selected children are expanded the same way.
                    _CreateJobs(parts, requests, appenv, officialContext, access, token, stamgr, choiceMgr, runner, job, runParams, tc);
                }
                else
                {
                    ScriptJobPS firstReq = requests.FirstOrDefault();
                    // The first leaf job reuses the caller's JobControl; every later leaf gets a
                    // new one from the first job's CreateJobControl, so each target reports into
                    // its own control.
                    JobControl jc = null == firstReq ? job : firstReq.CreateJobControl();
                    ScriptJobPS req = new ScriptJobPS(appenv, officialContext, access, token, stamgr, choiceMgr, runner, jc, runParams, ti, parent);
                    requests.Add(req);
                }
            }
        }

        /// <summary>
        /// Picks the children for this container's mode. When OverwriteChildSettings is set, it
        /// returns detached clones carrying the container's connection settings instead of the
        /// originals.
        /// </summary>
        private static List<TargetItem> _ExtractTargets(AppEnv appenv, TargetContainer tc)
        {
            List<TargetItem> childs = _GetModeChilds(appenv, tc);

            if (!tc.OverwriteChildSettings)
            {
                return childs;
            }

            List<TargetItem> oChilds = new List<TargetItem>();
            foreach (TargetItem child in childs)
            {
                // Each child is cloned by _Overwrite, so the stored child targets themselves stay
                // unchanged.
                oChilds.Add(_Overwrite(child, tc));
            }

            return oChilds;
        }

        /// <summary>
        /// Applies the container mode. Fanout modes return all children, while cycleFirst and
        /// preferFirst return a one-element list and store the chosen index in
        /// tc.ContainerModeLastIdx. That index is persistent state on the container, so repeated
        /// runs rotate or stick.
        /// </summary>
        private static List<TargetItem> _GetModeChilds(AppEnv appenv, TargetContainer tc)
        {
            TargetContainerMode tcMode = tc.ContainerMode;
            List<TargetItem> childs = tc.GetMyContainedTargets().ToList();

            // Kept only for the log line, to show the index transition.
            int oldIdx = tc.ContainerModeLastIdx;

            // With no children, returns the empty list before any index work; otherwise the log
            // below would dereference a null selection.
            if (0 >= childs.Count)
            {
                return childs;
            }

            if (TargetContainerMode.fanout == tcMode || TargetContainerMode.fanoutSequential == tcMode)
            {
                return childs;
            }
            else
            if (TargetContainerMode.cycleFirst == tcMode || TargetContainerMode.preferFirst == tcMode)
            {
                if (TargetContainerMode.cycleFirst == tcMode)
                {
                    // Round robin: with 3 children and a last index of 2, the index becomes 3,
                    // finds no element, and wraps to 0 below.
                    ++tc.ContainerModeLastIdx;
                }
                else if (TargetContainerMode.preferFirst == tcMode)
                {
                    // preferFirst only operates when ALL child targets are connections
                    List<TargetConnection> connectedChilds = childs.Where(child => child is TargetConnection).Cast<TargetConnection>().ToList();
                    // preferFirst selects by reachability only when every child is a
                    // TargetConnection. With mixed children the stored index is kept unchanged.
                    if (connectedChilds.Count == childs.Count)
                    {
                        // For example, if child 0 does not answer a ping but child 1 does, the
                        // index becomes 1 and stays there until child 1 fails.
                        tc.ContainerModeLastIdx = _SelectTarget(appenv, connectedChilds, tc.ContainerModeLastIdx);
                    }
                }

                TargetItem ret = childs.ElementAtOrDefault(tc.ContainerModeLastIdx);
                if (null == ret)
                {
                    // An out-of-range index, from cycling past the end or from children removed
                    // since the last run, resets to the first child.
                    tc.ContainerModeLastIdx = 0;
                    ret = childs.ElementAtOrDefault(tc.ContainerModeLastIdx);
                }

                Log.ASR.InfoFormat("[{0}] ContainerMode '{1}' selecting {2} -> {3}: {4}", tc.ToStringD(), tcMode, oldIdx, tc.ContainerModeLastIdx, ret.ToStringD());
                // Wraps the single selection in a list, so callers handle every mode the same way.
                List<TargetItem> retList = BaseEntity.ToArray(ret).ToList();
                return retList;
            }

            // Any other mode falls back to running on all children, like fanout.
            Log.ASR.DbgAssertFormat("[{0}] Unexpected ContainerMode '{1}'", tc.ToStringD(), tcMode);
            return childs;
        }

        // does not log failures, limits the overall timeout, returns selected index
        private static int _SelectTarget(AppEnv appenv, List<TargetConnection> childs, int idx)
        {
            // The per-ping timeout comes from INI; zero or a negative value turns probing off and
            // keeps the current index.
            int timeoutMSRef = (int)appenv.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.PingTimeoutMS, AppStrings.PingTimeoutMSDefault);
            if (0 >= timeoutMSRef)
            {
                return idx;
            }

            // Caps the whole scan: a ping timeout of 300 ms allows 1200 ms, while 1000 ms is
            // capped at 2000 ms.
            int timeoutMS = Math.Min(2000, 4 * timeoutMSRef); // limit overall duration of scan

            ASRuntime stopWatch = new ASRuntime();

            // The currently selected target is tried first, so a reachable preferred target is
            // never replaced.
            if (_CheckTarget(childs.ElementAtOrDefault(idx), timeoutMSRef))
            {
                return idx;
            }

            for (int index = 0; index < childs.Count; index++)
            {
                if (index != idx)
                {
                    // The budget is checked only before each ping, so the last ping can run up to
                    // timeoutMSRef past the limit.
                    if (stopWatch.Elapsed > TimeSpan.FromMilliseconds(timeoutMS))
                    {
                        break;
                    }

                    if (_CheckTarget(childs.ElementAtOrDefault(index), timeoutMSRef))
                    {
                        return index;
                    }
                }
            }

            // If nothing answered, the previous index is kept; the caller wraps it to 0 if it is
            // out of range.
            return idx;
        }

        /// <summary>
        /// Reachability test for preferFirst: null or nameless targets fail, local execution passes
        /// without network traffic, and anything else is pinged with the given timeout.
        /// </summary>
        private static bool _CheckTarget(TargetConnection target, int timeoutMS)
        {
            if (null == target)
            {
                return false;
            }

            string computer = target.ComputerName;

            if (target.IsLocalExecution())
            {
                return true; // no ping needed
            }
            else if (string.IsNullOrEmpty(computer))
            {
                return false;
            }

            NetworkInfo.PingStatus status = NetworkInfo.DoPing(computer, timeoutMS);
            Log.ASR.InfoFormat("Ping {0}: {1}", computer, status.Message);
            // A ping status of 0 is the only result counted as reachable; the message is logged
            // either way.
            return 0 == status.Status;
        }

        private static TargetItem _Overwrite(TargetItem child, TargetContainer tc)
        {
            // Works on a detached clone, so the container's settings apply only to this run's
            // child copy.
            TargetItem ret = BaseEntity.CloneToZombie<TargetItem>(child, true, true);

            TargetConnection rc = ret as TargetConnection;
            // Suffixes the container name, for example "Srv1" in container "Pool" becomes "Srv1
            // (Pool)", so reports show where the target came from.
            ret.DisplayName = ret.DisplayName + " (" + tc.DisplayName + ")";
            ret.MyDefaultUserCredential_ID = tc.MyDefaultUserCredential_ID;
            ret.SessionOptionsINI = tc.SessionOptionsINI;


            // The remoting-specific settings exist only on connections; other target kinds get
            // just the name, credential and session options.
            if (null != rc)
            {
                rc.PSAuth = tc.PSAuth;
                rc.PSConfigName = tc.PSConfigName;
                rc.UriApplicationName = tc.UriApplicationName;
                rc.UseSSL = tc.UseSSL;
            }

            return ret;
        }

        #endregion Target Container Processing

        #region Stage Mode, SRXPSHost, SRXRequest XML

        /// <summary>
        /// Builds the remoting URI for a connection. The action's URI application name wins over
        /// the target's, and a value containing "://" is treated as a complete URI and returned
        /// unchanged.
        /// </summary>
        private static string _CreateUri(TargetConnection target, string uriapp)
        {
            if (string.IsNullOrEmpty(uriapp))
            {
                uriapp = target.UriApplicationName;
            }

            if (uriapp.Contains("://")) // pwsh protocols
            {
                return uriapp;
            }

            // Only remote or loopback targets are expected to reach URI building; a plain local
            // target only triggers a debug assertion.
            Log.ASR.DbgAssertFormat(!target.IsLocalExecution() || target.IsLocalLoopback(), "Internal Error: local target {0} has no URI!", target.ToStringD());

            string appname = "WSMAN"; // we needs some default anyway, as stuff like SSL and port assumes remoting!
            if (!string.IsNullOrEmpty(uriapp))
            {
                appname = uriapp;
            }

            // Scheme and port follow UseSSL; port 0 means the standard WinRM port, 5986 for HTTPS
            // and 5985 for HTTP.
            string schema = target.UseSSL ? "https" : "http";
            int port = target.Port;
            if (0 == port)
            {
                port = target.UseSSL ? 5986 : 5985;
            }

            return string.Format("{0}://{1}:{2}/{3}", schema, target.ComputerName, port, appname);
        }

        /// <summary>
        /// Records the reason as a job error first, then creates an empty cancel file in the
        /// working directory. The file is removed again by _Prepare before the next start.
        /// </summary>
        protected override void DoCancelAsync(string workdir, string reason)
        {
            ScriptJob.AddErrorMessage(_Job, reason);

            string cancelpath = Path.Combine(workdir, _CANCELFILE);

            try
            {
                // An existing cancel file is left as it is, so repeated cancels do no further
                // work.
                if (!File.Exists(cancelpath))
                {
                    File.CreateText(cancelpath).Close(); // creation is enough, if this file is present canceling occurs
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a cancel never throws; the error message
                // has already been added.
                Log.ASR.ErrorFormat(ex, "Failed to create Cancel file ({0})", cancelpath);
            }
        }

        /// <summary>
        /// Moves an existing report aside and deletes a leftover request file, then returns the
        /// request path for DoStart to use. File errors are logged and ignored, so the returned
        /// path is the same whether or not cleanup worked.
        /// </summary>
        private static string _Cleanup(string workdir)
        {
            string requesttmp = Path.Combine(workdir, _REQUESTXML2);

            try
            {
                string reportpath = Path.Combine(workdir, _REPORTFILE);
                if (File.Exists(reportpath))
                {
                    Log.ASR.WarnFormat("Renaming report file: {0}", reportpath);
                    // Path.ChangeExtension turns "report.log" into "report.bck.log"; copying with
                    // overwrite keeps only the most recent backup.
                    string reporttmp = Path.ChangeExtension(reportpath, ".bck.log");
                    File.Copy(reportpath, reporttmp, true);
                    File.Delete(reportpath);
                }

                if (File.Exists(requesttmp))
                {
                    Log.ASR.WarnFormat("Request file found, deleting: {0}", requesttmp);
                    File.Delete(requesttmp);
                }
            }
            catch (ArgumentNullException ex)
            {
                Log.ASR.ErrorFormat(ex, "Exception cleaning up engine request/response files - ignore: {0}.", workdir);
            }
            catch (Exception ex)
            {
                Log.ASR.ErrorFormat(ex, "Exception cleaning up engine request/response files - ignore: {0}.", workdir);
            }

            return requesttmp;
        }

        private static void _SetSRXPayload(SRXRequest req, ActionContext executingAction, EntityContext officialContext, ScriptItem script, string stagefile)
        {
            // Profile scripts of the action are passed to the host by callable name, in the order
            // GetZombieProfileScripts returns them.
            List<string> profile = executingAction.GetZombieProfileScripts(officialContext).Select(p => p.CallableName).ToList();
            ScriptRef sref = script as ScriptRef;

            // The order of these checks matters: ScriptFunction and PSScript are tested before the
            // generic ScriptRef branch, which treats everything else as a cmdlet.
            if (script is ScriptFunction) // ScriptFunction
            {
                string realname = sref.CallableName;
                // For a function, the staged file goes into the profile list and the payload is
                // only the function name to call.
                profile.Add(stagefile);

                req.pldSRXPayload = realname;
                req.pldSRXPayloadKind = PayloadKind.ScriptFunction;
            }
            else if (script is PSScript) // ScriptRef with content: saved is executable script file
            {
                // A full script runs from its staged file path.
                req.pldSRXPayload = stagefile;
                req.pldSRXPayloadKind = PayloadKind.ScriptFile;
            }
            else if (null != sref) // Cmdlet1
            {
                // A cmdlet is invoked by its callable name; no staged file is involved.
                string payload = sref.CallableName;
                req.pldSRXPayload = payload;
                req.pldSRXPayloadKind = PayloadKind.Cmdlet;
            }
            else
            {
                Log.ASR.DbgAssertFormat("Can't run {0} - not a PSScript, ScriptFunction, nor Cmdlet!", script.ToStringD());
                // Any other script kind stops request building with an exception before the host
                // is started.
                throw new Exception("Internal error: Not a PSScript, ScriptFunction, nor Cmdlet: " + script.ToStringD());
            }

            if (0 < profile.Count)
            {
                // Profile is only set when there is at least one entry, so an empty list leaves
                // the property unset.
                ModelHelper.SetStrCollProp(req, SRXRequest.SchemaProperties.pldSRXProfile, profile, ","); // NB: ScriptRef.CallableName joined by comma, not CRLF!
            }
        }

        /// <summary>
        /// Copies the effective target into the request context and applies the action's remoting
        /// overrides to that copy only. Service targets and non-connection targets are returned
        /// without URI or authentication changes.
        /// </summary>
        private static TargetItem _SetSRXEffectiveTarget(SRXRequest req, ActionContext executingAction, TargetItem effectiveTarget, bool forceLocalCredSSP)
        {
            EntityContext ctx = req.GetContext();
            // The clone lives in the request's context, so it is serialized with the request and
            // changes here do not touch the stored target.
            TargetItem settingsClone = BaseEntity.CloneToContext<TargetItem>(effectiveTarget, ctx, true);

            if (effectiveTarget is TargetServices)
            {
                return settingsClone;
            }

            TargetConnection rc = settingsClone as TargetConnection;
            // DbgAssertFormat returns false when the target is not a connection; the clone is then
            // returned as it is.
            if (!Log.ASR.DbgAssertFormat(null != rc, "Warning: Unexpected Target type: {0}", settingsClone.ToStringD()))
            {
                return settingsClone; // no extra Options or URI settings...
            }

            // Remote targets and local loopback both go through WinRM remoting and need a URI;
            // plain local execution skips all of this block.
            if (!rc.IsLocalExecution() || rc.IsLocalLoopback())
            {
                string uriapp = executingAction.UriApplicationName; // not on target - we need local one here!
                string uri = _CreateUri(rc, uriapp);
                // Set on the clone; settingsClone and rc are the same object, so the returned
                // value carries the URI.
                settingsClone.SRXRemotingURI = uri;

                // the action's authentication overrides the target's unless it is the default
                if (AuthMethod.wsManDefault != executingAction.PSAuth)
                {
                    rc.PSAuth = executingAction.PSAuth;
                }

                // local loopback with default authentication: optionally force CredSSP
                if (forceLocalCredSSP && rc.IsLocalLoopback() && AuthMethod.wsManDefault == rc.PSAuth)
                {
                    rc.PSAuth = AuthMethod.Credssp;
                }

                // An empty configuration name on the action keeps the target's own value.
                if (!string.IsNullOrEmpty(executingAction.PSConfigName))
                {
                    rc.PSConfigName = executingAction.PSConfigName;
                }

                if (executingAction.ImplicitRemoting)
                {
                    rc.ImplicitRemoting = true;
                    // ImplicitNoImport is the inverse of the action's import flag, and the import
                    // list is copied only when importing is requested.
                    rc.ImplicitNoImport = !executingAction.ImplicitWithImport;
                    if (executingAction.ImplicitWithImport)
                    {
                        rc.ImplicitImports = executingAction.ImplicitImports;
                    }
                }
            }

            return rc;
        }

        /// <summary>
        /// Resolves the credential behind a PSCredential parameter, preferring the attached
        /// ParamCredentialRef object and otherwise looking it up from the value. Null is only
        /// logged as a warning; the caller treats null as "not export-restricted".
        /// </summary>
        private static UserCredentials _GetCredExport(EntityContext ctx, ScriptValue val)
        {
            ParamCredentialRef pcred = val.ValObj as ParamCredentialRef;
            UserCredentials cred = null != pcred ? pcred.MyUserCredential : ParamCredentialRef.GetValueCred(ctx, val.Value);
            if (null == cred)
            {
                Log.ASR.WarnFormat("PSCredential parameter '{0}' with value '{1}' does not reference a credential!", val.Name, val.Value);
            }

            return cred;
        }

        /// <summary>
        /// Turns run parameters into SRXParam entities in the request context and returns display
        /// lines for the job's InParams. The out flags tell DoStart whether a token has to be
        /// attached and whether a credential-manager lookup is needed.
        /// </summary>
        private static List<string> _SetSRXParams(SRXRequest req, ActionContext executingAction, RunParams myRunParams, EntityContext officialContext,
            out bool p_requireTokens, out bool p_requireCredMan)
        {
            List<string> output = new List<string>();
            p_requireTokens = false;
            p_requireCredMan = false;

            EntityContext ctx = req.GetContext();
            List<ScriptValue> sortedParams = myRunParams.RawParams.Values.ToList();
            // PowerShell requires the PSCredential parameters BEFORE INTEGER/SPLAT/SWITCH params or else we get an EXCEPTION!
            sortedParams.Sort(ScriptValue.ScriptValueCompare);
            // The parameter set chosen for this run; an empty value disables set filtering.
            string runParamSet = RunOptionsHelper.getParamSetOrEmpty(myRunParams.Options);

            foreach (ScriptValue val in sortedParams)
            {
                string key = val.Name;
                if
                (
                    string.IsNullOrWhiteSpace(key)
                    || (null == val.Param) // shouldn't happen
                )
                {
                    // Parameters without a name or a definition are skipped; the skip is only
                    // listed in the display output in debug mode.
                    string msg = string.Format("Ignoring invalid parameter '{0}'", key);
                    Log.ASR.WarnFormat("{0} for job '{1}'.", msg, req.DisplayName);
                    if (AppEnv.DebugMode)
                    {
                        output.Add(msg + ".");
                    }
                    continue;
                }
                else
                if (string.IsNullOrEmpty(val.Param.LIST_ParamSetFilter) || string.IsNullOrEmpty(runParamSet)
                            || ModelHelper.ParameterSetContains(runParamSet, val.Param, ScriptParameter.SchemaProperties.LIST_ParamSetFilter, "\n"))
                { /* OK: no filter, or command is on an empty set, or the sets match */ }
                else
                {
                    // Parameters restricted to other parameter sets are dropped, so PowerShell
                    // never sees arguments from mixed sets.
                    string filter = StrHelper.RemoveLinebreaks(val.Param.LIST_ParamSetFilter, " ");
                    string cval = string.Format("${0}: ignored - ParameterSet '{1}' different from '{2}'", key, runParamSet, filter);
                    Log.ASR.DebugFormat("Job {0}: Parameter {1}", req.DisplayName, cval);
                    if (AppEnv.DebugMode)
                    {
                        output.Add(cval);
                    }
                    continue;
                }

                ParamType type = val.Param.ParamType;
                bool hidden = val.Param.HasASRDisplayFlag(ASRDisplayAttributes.HiddenParam);
                string outval = "$" + key + " = ";
                // Hidden parameters are masked in the display list only; their real value is still
                // sent with prmHidden set.
                if (hidden)
                {
                    outval += "<hidden>";
                }
                else if (ParamType.Date == type)
                {
                    outval += _DateTimeDisplayValue(val.Value);
                }
                else
                {
                    outval += val.Value;
                }
                // The display line is added before serialization, so a credential skipped below
                // still appears in InParams.
                output.Add(outval);

                switch (type)
                {
                    case ParamType.String: // String: make sure empty string is serialized
                        string sval = val.Value;
                        // An empty string becomes the literal $null; anything else goes through
                        // Quoted, for example abc becomes a here-string.
                        if (string.IsNullOrEmpty(sval))
                        {
                            sval = "$null";
                        }
                        else
                        {
                            sval = Quoted(sval);
                        }
                        _RequestXMLAddParameter(ctx, key, type, sval, hidden);
                        break;

                    case ParamType.PassCred: // PSCredential: we only allow '$null' or empty value or credential.CredManKey which must start with constant prefix!
                        string usok = val.Value;
                        // The credential is resolved through the official context, not the request
                        // context, because it has to exist in the stored model.
                        UserCredentials cred = _GetCredExport(officialContext, val);
                        // NB: we may not only export Windows but also other store modes (e.g. for REST invocation)
                        if (null != cred && cred.NoExport)
                        {
                            Log.ASR.WarnFormat("Can't set PSCredential parameter '{0}' to value '{1}': UserCredential does not allow parameter export!", key, usok);
                            // Inside the switch, continue moves on to the next parameter, so a
                            // no-export credential is never added to the request.
                            continue;
                        }

                        _RequestXMLAddParameter(ctx, key, type, usok, hidden);
                        // Any exported credential parameter requires the token, even an empty one.
                        p_requireTokens = true;

                        // Credential manager is not needed for an empty value, or for a credstore
                        // value with the CREDSTOREV prefix when there is no credential or it is in
                        // credstore mode; every other case sets the flag.
                        if 
                        (
                            string.IsNullOrEmpty(usok)
                            || (
                                    (null == cred || PwdSource.credstore == cred.StoreMode)
                                    && SlotStrings.IsCREDSTOREV(usok)
                               )
                        )
                        {
                            // credential source is not cred man, or anonymous - ignore!
                        }
                        else
                        {
                            p_requireCredMan = true;
                        }
                        break;

                    case ParamType.Switch: // Bool : $false becomes empty parameter...
                        string bval = val.Value;
                        // A switch is turned off by sending $null: an empty value, "$false" or
                        // "$FALSE" all map to $null, and any other text is sent unchanged.
                        if (string.IsNullOrEmpty(bval) || bval.Equals("$false", StringComparison.OrdinalIgnoreCase))
                        {
                            bval = "$null";
                        }
                        _RequestXMLAddParameter(ctx, key, type, bval, hidden);
                        break;

                    default:
                        // All other types send their raw value, with an empty value mapped to
                        // $null.
                        string oval = val.Value;
                        if (string.IsNullOrEmpty(oval))
                        {
                            oval = "$null";
                        }
                        _RequestXMLAddParameter(ctx, key, type, oval, hidden);
                        break;
                }
            }

            return output;
        }

        /// <summary>
        /// Produces a display form of a date parameter. It tries the universal sortable "u" format
        /// first, then a general invariant parse, and returns the input unchanged when both fail. A
        /// parsed value is shown in local time in the "s" sortable format.
        /// </summary>
        private static string _DateTimeDisplayValue(string value)
        {
            DateTime date;
            DateTimeStyles styles = DateTimeStyles.AllowWhiteSpaces;
            bool didParse = DateTime.TryParseExact(value, "u", DateTimeFormatInfo.InvariantInfo, styles, out date); // updated parameter?
            if (!didParse)
            {
                didParse = DateTime.TryParse(value, DateTimeFormatInfo.InvariantInfo, styles, out date); // old parameter!
            }

            if (!didParse)
            {
                return value;
            }

            return date.ToLocalTime().ToString("s");
        }

        /// <summary>
        /// Creating the entity in ctx is what adds the parameter to the request; callers ignore the
        /// returned object.
        /// </summary>
        private static SRXParam _RequestXMLAddParameter(EntityContext ctx, string name, ParamType type, string value, bool hidden)
        {
            SRXParam newparam = ctx.CreatePublishedEntity<SRXParam>() as SRXParam;
            newparam.DisplayName = name;
            newparam.prmName = name;
            newparam.prmType = type;
            newparam.prmHidden = hidden;
            newparam.prmValue = value;

            return newparam;
        }

        /// <summary>
        /// Fills request-level settings: module imports from the action plus any enabled Office 365
        /// connections, snap-ins, timeout and requester details.
        /// </summary>
        static private void _SetSRXRequest(SRXRequest req, ActionContext executingAction, TargetItem effectiveTarget, RunParams myRunParams)
        {
            List<string> imports = new List<string>();
            _AddValue(imports, executingAction.ImportModules);

            TargetO365 o365 = effectiveTarget as TargetO365;
            if (null != o365)
            {
                if (o365.ConnectAzureRM)
                {
                    string arm = o365.ARMModule.Trim();
                    if (string.IsNullOrEmpty(arm))
                    {
                        // A blank ARM module name defaults to "Az" or "AzureRM", depending on
                        // AzureModeAz.
                        arm = o365.AzureModeAz ? "Az" : "AzureRM";
                    }
                    _AddValue(imports, arm);
                }

                if (o365.ConnectAADOnline)
                {
                    _AddValue(imports, o365.AADModule.Trim());
                }

                if (o365.ConnectMSOnline)
                {
                    _AddValue(imports, o365.MSModule.Trim());
                }

                if (o365.ConnectSPOnline)
                {
                    _AddValue(imports, o365.SPModule.Trim());
                }

                if (o365.ConnectSBOnline)
                {
                    _AddValue(imports, o365.SBModule.Trim());
                }
            }

            if (0 < imports.Count)
            {
                // For example, action modules "ModA" plus an Office 365 module "ModB" become
                // "ModA,ModB"; with no entries, the property stays unset.
                string importstr = string.Join(",", imports);
                req.srxSRXImports = importstr;
            }

            if (!string.IsNullOrEmpty(executingAction.AddPSSnapIns.Trim()))
            {
                req.srxSRXSnapIns = executingAction.AddPSSnapIns;
            }

            // Zero or negative timeouts leave srxSRXTimeoutSec unset.
            if (0 < executingAction.TimeoutSecs)
            {
                req.srxSRXTimeoutSec = executingAction.TimeoutSecs;
            }

            // Requester owner and source IP are copied only when ReqInfo exists and the value is
            // not blank.
            if (null != myRunParams.ReqInfo && !string.IsNullOrEmpty(myRunParams.ReqInfo.Owner.Trim()))
            {
                req.srxSRXStartedBy = myRunParams.ReqInfo.Owner;
            }

            if (null != myRunParams.ReqInfo && !string.IsNullOrEmpty(myRunParams.ReqInfo.SourceIP.Trim()))
            {
                req.srxSRXStartedIP = myRunParams.ReqInfo.SourceIP;
            }
        }

        /// <summary>
        /// Adds the trimmed value and reports whether it was added; null, empty and whitespace-only
        /// values are skipped, for example "  Az " adds "Az".
        /// </summary>
        private static bool _AddValue(List<string> list, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            value = value.Trim();
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            list.Add(value);
            return true;
        }

        /// <summary>
        /// Builds the comma-separated option list in a fixed order. For example, a verbose,
        /// non-staged, sensitive run without debug, choice or large-report flags gives
        /// "verbose,SRXOutput,SRXSensitive".
        /// </summary>
        static private void _SetSRXOptions(SRXRequest req, ActionContext executingAction, RunParams myRunParams, bool debug)
        {
            int output = 1; // always enabled

            // Special Options
            List<string> options = new List<string>();

            if (debug) options.Add(ScriptJobPS.debug);
            if (myRunParams.Verbose) options.Add(ScriptJobPS.verbose);
            if (0 != output) options.Add(ScriptJobPS.SRXOutput);
            if (myRunParams.UseStage) options.Add(ScriptJobPS.SRXStagedExecution);
            if (!executingAction.Insensitive) options.Add(ScriptJobPS.SRXSensitive);
            // OutStrings is requested only when the action has a selection choice, matching
            // _GenerateOutStrings, which then fills that choice.
            if (executingAction.MySelectionChoice_ID != WellKnownIDs.NullID) options.Add(ScriptJobPS.OutStrings);
            if (executingAction.ReportWidthLarge) options.Add(ScriptJobPS.ReportWidthLarge);
            if (executingAction.ReportSizeLarge) options.Add(ScriptJobPS.ReportSizeLarge);
            req.optOptions = string.Join(",", options);
        }

        /// <summary>
        /// Fetches a token from the token manager and stores it on the request, serialized with the
        /// access item's password. A missing token manager gives a null token, and a failure with a
        /// message only logs a warning.
        /// </summary>
        static private void _SetSRXToken(SRXRequest req, ref CItem access, ref ITokenMgr tokmgr, ref CItem token)
        {
            string tokmsg = "";
            using (CItem ctoken = null != tokmgr ? tokmgr.GetToken(token, out tokmsg) : null)
            {
                if (null == ctoken && !string.IsNullOrEmpty(tokmsg))
                {
                    Log.ASR.WarnFormat("WARNING: Password Server will not be operational: {0}", tokmsg);
                }

                // The fetched token is disposed when the using block ends, after it has been
                // serialized.
                req.srxToken = TokenStore.SerializeItem(ctoken, access.Password);
            }
        }

        /// <summary>
        /// Must run before each start: it deletes a leftover cancel file, so a stale signal cannot
        /// cancel the new run, deletes the old request file, and returns the request path from
        /// _Cleanup.
        /// </summary>
        private static string _Prepare(string workdir)
        {
            // * delete CancelFile (if any)
            // * delete old request file (if any)
            string cancelfile = Path.Combine(workdir, _CANCELFILE);

            if (File.Exists(cancelfile))
            {
                Log.ASR.WarnFormat("Old cancel file found, deleting: {0}", cancelfile);
                File.Delete(cancelfile);
            }

            string requestXml = Path.Combine(workdir, _REQUESTXML);
            if (File.Exists(requestXml))
            {
                Log.ASR.WarnFormat("Old request file found, deleting: {0}", requestXml);
                File.Delete(requestXml);
            }

            return _Cleanup(workdir);
        }

        #endregion Stage Mode, SRXPSHost, SRXRequest XML

        /// <summary>
        /// Wraps a value in a PowerShell single-quoted here-string, so its content is passed
        /// literally. Values that start or end with a quote are assumed to be quoted already and
        /// are passed through.
        /// </summary>
        static private string Quoted(string value)
        {
            // already quoted values are passed as they are
            if (value.StartsWith("'") || value.StartsWith("\""))
            {
                return value;
            }
            if (value.EndsWith("'") || value.EndsWith("\""))
            {
                return value;
            }

            // For example, abc becomes @' + newline + abc + newline + '@; the here-string markers
            // have to be on their own lines.
            return "@'" + Environment.NewLine + value + Environment.NewLine + "'@"; // here-string - do _not_ XmlEncode Base64!
        }

        /// <summary>
        /// Writes all entities of ctx as XML to the file at spec and returns the count reported by
        /// SaveEntities.
        /// </summary>
        static private int _SaveRequestXML(EntityContext ctx, string spec)
        {
            IEntityXMLStreamProvider fswriter = new EntityXMLFileStreamProvider();

            int len = 0;
            SerializerXML seri = new SerializerXML(spec);
            // The using block disposes the writer even if serialization throws; Open and Close are
            // not reached in that case.
            using (TextWriter writer = fswriter.GetEntityXMLStreamToWrite(spec))
            {
                seri.Open();
                len = seri.SaveEntities(ctx, writer, false);
                seri.Close();
                writer.Flush();
                writer.Close();
            }

            return len;
        }

        #region IAsyncScriptJob Members

        /// <summary>
        /// Guards OutReportString, because stdout and stderr callbacks arrive on separate threads.
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// Appends one line to the job report as soon as it arrives, so the report grows while the
        /// host runs.
        /// </summary>
        private void _AddLiveOutput(string output)
        {
            string add = output + Environment.NewLine;
            lock (_sync)
            {
                _Job.OutReportString += add; // collected as soon as event arrives
            }
        }

        /// <summary>
        /// A null Data value marks the end of the stream and is ignored; empty stdout lines are
        /// kept.
        /// </summary>
        private void ProcRcvr(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (null != outLine.Data)
            {
                _AddLiveOutput(outLine.Data);
            }
        }

        /// <summary>
        /// Collects stderr lines for _ReportProcOutput; it is reset each time output is subscribed.
        /// </summary>
        private string _ProcErrs = string.Empty;
        /// <summary>
        /// Empty stderr lines are dropped. Every other line is logged as an error, kept in
        /// _ProcErrs and also added to the live report.
        /// </summary>
        private void ProcErrRcvr(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                _ProcErrs += outLine.Data + Environment.NewLine; // BeginErrorReadLine/ErrorDataReceived!
                Log.ASR.Error(outLine.Data);
                _AddLiveOutput(outLine.Data);
            }
        }

        /// <summary>
        /// Handlers are attached before the Begin*ReadLine calls, so no early line is missed; this
        /// only works for processes started with redirected streams.
        /// </summary>
        private void _SubscribeProcOutput(Process proc, string exepath)
        {
            _ProcErrs = string.Empty;

            proc.OutputDataReceived += new DataReceivedEventHandler(ProcRcvr);
            proc.BeginOutputReadLine();

            proc.ErrorDataReceived += new DataReceivedEventHandler(ProcErrRcvr);
            proc.BeginErrorReadLine();
        }

        private void _SendProcInput(Process proc, EntityContext requestCtx)
        {
            string xmlreq = _WriteToString(requestCtx);

            // UTF-8 without a byte-order mark, throwing on invalid characters, so the host does
            // not receive a BOM in front of the XML.
            UTF8Encoding encUnicode = new UTF8Encoding(false, true);

            // disposes all child streams:
            using (StreamWriter writer = new StreamWriter(proc.StandardInput.BaseStream, encUnicode))
            {
                Encoding theCodec = proc.StandardInput.Encoding;
                Log.ASR.InfoFormat("[Engine {0}] Writing {1} characters XML as {2} to STDIN ({3} {4})...", Engine, xmlreq.Length, writer.Encoding.EncodingName, theCodec.EncodingName, theCodec.CodePage);
                // Closing the writer also closes standard input, which tells the host that the
                // request is complete.
                writer.WriteLine(xmlreq);
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Serializes the request context to an in-memory XML string for standard input.
        /// </summary>
        private static string _WriteToString(EntityContext requestCtx)
        {
            SerializerXML seriaXML = new SerializerXML("StdIN"); // for SRX only - don't mess!
            StringBuilder sb = new StringBuilder();
            using (TextWriter stworg = new StringWriter(sb))
            {
                seriaXML.Open();
                seriaXML.SaveEntities(requestCtx, stworg, false);
                seriaXML.Close();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Starts the host under another Windows account from item's user name and password. The
        /// INI impersonation mode 3 skips the explicit logon call; other modes log on first and
        /// throw if that fails. Modes 2 and 3 start through StartProcessWithLogon, and any other
        /// mode through StartProcess.
        /// </summary>
        static private Process _RunAsLocal
            (
            AppEnv appEnv,
            CItem item, string exepath, string args, bool logon_batch, byte engine, string workdir, string runasdisplay
            )
        {
            Process scriptprocess;

            string wdomain = StrHelper.GetWinDomain(item.UserName);
            string user = StrHelper.GetWinUsername(item.UserName);

            // logon options:
            bool LOGON_WITH_PROFILE = appEnv.INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.SRXLogonProfile, false);
            bool LOGON_NETCREDENTIALS_ONLY = appEnv.INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.SRXLogonNetOnly, false);

            // Profile and net-only flags from INI are used for logging here and passed to
            // StartProcessWithLogon below.
            string flag = "";
            if (LOGON_WITH_PROFILE) flag += " LOGON_WITH_PROFILE";
            if (LOGON_NETCREDENTIALS_ONLY) flag += " LOGON_NETCREDENTIALS_ONLY";

            // The token is disposed after the process has been started.
            using (UserToken token = new UserToken(wdomain, user, item.Password))
            {
                long mode = appEnv.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.SRXImpersonate, 0);
                if (3 == mode)
                {
                    Log.ASR.WarnFormat("[Engine {0}] Running SRXPSHost as '{1}': user '{2}' in domain '{3}' ({4})...", engine, runasdisplay, user, wdomain, flag);
                }
                else
                {
                    // Batch logon requested by the target overrides the INI logon type, which
                    // otherwise defaults to interactive.
                    Impersonator.LogonType logon_type = logon_batch
                        ? Impersonator.LogonType.LOGON32_LOGON_BATCH
                        : (Impersonator.LogonType)appEnv.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.SRXLogonType, (long)Impersonator.LogonType.LOGON32_LOGON_INTERACTIVE);

                    Impersonator.LogonProvider logon_prov = (Impersonator.LogonProvider)appEnv.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.SRXLogonProvider, (long)Impersonator.LogonProvider.LOGON32_PROVIDER_DEFAULT);

                    Log.ASR.WarnFormat("[Engine {0}] Running SRXPSHost as '{1}': user '{2}' in domain '{3}' ({4} {5} {6})...", engine, runasdisplay, user, wdomain, logon_type, logon_prov, flag);
                    if (false == token.Logon(logon_type, logon_prov))
                    {
                        Log.ASR.ErrorFormat("[Engine {0}] Failed to logon as user '{1}' for RunAs ({2}). Unable to start SRXHost process.", engine, runasdisplay, logon_type);
                        throw new Exception("Unable to start SRXPSHost process as user '" + runasdisplay + "'" + (logon_batch ? " (LOGON32_LOGON_BATCH)" : ""));
                    }
                }

                Log.ASR.WarnFormat("[Engine {0}] Running SRXPSHost as '{1}': '{2} {3}'...", engine, runasdisplay, exepath, args);
                if (3 == mode)
                {
                    scriptprocess = token.StartProcessWithLogon(exepath, args, workdir, LOGON_WITH_PROFILE, LOGON_NETCREDENTIALS_ONLY);
                }
                else if (2 == mode)
                {
                    scriptprocess = token.StartProcessWithLogon(exepath, args, workdir, LOGON_WITH_PROFILE, LOGON_NETCREDENTIALS_ONLY);
                }
                else
                {
                    scriptprocess = token.StartProcess(exepath, args, workdir);
                }
            }

            return scriptprocess;
        }

        /// <summary>
        /// Formats collected stderr as a "PowerShell Pipeline.Invoke:" block; returns an empty
        /// string when nothing was written to stderr.
        /// </summary>
        private string _ReportProcOutput()
        {
            string ret = string.Empty;
            if (!String.IsNullOrEmpty(_ProcErrs))
            {
                ret += Environment.NewLine;
                ret += "PowerShell Pipeline.Invoke:" + Environment.NewLine;
                ret += _ProcErrs;
                ret += Environment.NewLine;
            }

            return ret;
        }

        /// <summary>
        /// Fallback report used when no report file exists. _GenerateReports finds no job results
        /// in it, so it goes down the main-error path and marks one error with this text.
        /// </summary>
        private static string GENERIC_ERROR_RESULT1 = ("<INIXml><total><mainerror>1</mainerror><mainreport>The PowerShell Host terminated unexpectedly (Engine");
        private static string GENERIC_ERROR_RESULT2 = (").\r\n</mainreport></total></INIXml>");
        /// <summary>
        /// Banner put in front of the report in stage mode.
        /// </summary>
        private static string STAGE_MODE = "===> STAGE MODE <===> STAGE MODE <===> STAGE MODE <===" + Environment.NewLine;

        /// <summary>
        /// Reads the host's report after the process has finished and fills the job control. A
        /// missing report produces the generic error result and an execution-error event; read or
        /// parse failures are logged and rethrown.
        /// </summary>
        protected override JobControl DoGetResults(string workdir, ServiceEventLogger eventlog)
        {
            // Runtime is calculated before anything else, so it is recorded even on the error
            // paths.
            CalcBaseRuntime();

            string reportpath = Path.Combine(workdir, _REPORTFILE);
            if (!File.Exists(reportpath))
            {
                // For example, engine 2 gives the text "...terminated unexpectedly (Engine 2)."
                // inside mainreport.
                string genericResult = string.Format("{0} {1}{2}", GENERIC_ERROR_RESULT1, Engine, GENERIC_ERROR_RESULT2);
                JobControl errorJob = _GenerateReports(genericResult);
                if (null != eventlog && null != errorJob)
                {
                    eventlog.EJobExecutionError(errorJob, errorJob.OutErrorString);
                }

                return errorJob;
            }

            try
            {
                FileInfo reportInfo = new FileInfo(reportpath);
                Log.ASR.InfoFormat("Engine {0} report file: {1} Bytes...", Engine, reportInfo.Length);
                string reportXMLStr = File.ReadAllText(reportpath);
                JobControl resultJob = _GenerateReports(reportXMLStr);
                // Cleanup moves the report aside only after it has been parsed; on the
                // missing-report path nothing is cleaned.
                _Cleanup(workdir);
                return resultJob;
            }
            catch (Exception ex)
            {
                Log.ASR.ErrorFormat(ex, "Engine {0}: Error getting job report", Engine);
                throw;
            }
        }

        /// <summary>
        /// Parses the INIXml report into the first job control. A negative or missing results count
        /// takes the main-error path; otherwise it copies message, JSON output, emails and HTML,
        /// then the per-result data and out strings. Parse errors turn into a job error containing
        /// the raw XML and stderr.
        /// </summary>
        private JobControl _GenerateReports(string reportXMLStr)
        {
            JobControl firstJob = _Job;

            try
            {
                INIXml rxml = INIXml.CreateFromString(reportXMLStr, ""); // section computation not possible

                // A missing results key defaults to -1, so the main-error check below catches it.
                long total = rxml.GetLong("job", "results", -1); // -1 is < 0!
                if (0 > total) // old return [0, -1]
                {
                    _ReportMainError(firstJob, rxml);
                    return firstJob;
                }

                string message = rxml.GetString("job", "message", "");
                firstJob.OutResultMessage = message;

                firstJob.OutSerializedPSObjects = rxml.GetString("job", "outjson", "");

                // result emails are concatenated
                string eresultemail = rxml.GetString("job", "resultemail", "");
                // Result emails are merged with any already collected, newest first: existing "a"
                // plus new "b" gives "b,a".
                if (string.IsNullOrEmpty(OutResultEmail))
                {
                    OutResultEmail = eresultemail;
                }
                else if (!string.IsNullOrEmpty(eresultemail))
                {
                    OutResultEmail = eresultemail + "," + OutResultEmail;
                }
                OutReportEmail = rxml.GetString("job", "reportemail", "");

                OutResultHtml = rxml.GetString("job", "resulthtml", "");

                // With zero results, the result data is read from the "local" section and the meta
                // report is skipped; otherwise "result0" holds the result and "local" becomes the
                // meta report.
                bool skipMeta = 0 >= total;

                _FillJobControl(firstJob, rxml, skipMeta ? "local" : "result0", GetTargetName(_EffectiveTarget), _EffectiveTarget, skipMeta);

                // Out strings are processed only when the report announces at least one output.
                long outs = rxml.GetLong("job", "outs", 0);
                SelectionChoice choice = ExecutingAction.GetZombieChoice(OfficialContext);
                if (0 < outs)
                {
                    _GenerateOutStrings(rxml, choice, firstJob);
                }
            }
            catch (Exception ex)
            {
                Log.ASR.Error(ex, "Exception reading report XML");
                firstJob.OutErrorString = ILog.GetInnerExceptionsString(ex, "Error reading report XML", "");
                firstJob.OutReportString += reportXMLStr + Environment.NewLine;
                firstJob.OutReportString += _ReportProcOutput();
                firstJob.OutNumErrors = 1;
                firstJob.IsError = true;
            }

            return firstJob;
        }

        /// <summary>
        /// Main-error path: the report holds only stderr, and mainerror/mainreport from the "total"
        /// section provide the error count and text.
        /// </summary>
        private void _ReportMainError(JobControl firstJob, INIXml reportXML)
        {
            firstJob.OutReportString = _ReportProcOutput();
            firstJob.OutNumErrors = _FillError(firstJob, reportXML, "total", "mainerror", "mainreport");
            firstJob.IsError = 0 != firstJob.OutNumErrors;
        }

        /// <summary>
        /// Splits on '\n' only, so input is expected to have normalized line breaks. With trim,
        /// entries are trimmed and blanks replaced by repl, for example "a \n\n b" gives "a", "",
        /// "b".
        /// </summary>
        private static string[] _SplitAtLinebreaks(string str, bool trim = false, string repl = "")
        {
            string[] spl = str.Split(new char[] { '\n' });

            if (trim)
            {
                spl = spl.Select(s => s.Trim()).Select(t => string.IsNullOrEmpty(t) ? repl : t).ToArray();
            }

            return spl;
        }

        /// <summary>
        /// Routes the out section either into the action's selection choice through _ChoiceMgr, or,
        /// without a choice, onto the job as raw result lists. Nothing happens when outentry is
        /// empty or count is not positive.
        /// </summary>
        private void _GenerateOutStrings(INIXml reportXML, SelectionChoice choice, JobControl job)
        {
            long count = reportXML.GetLong("out", "count", 0);
            string outentry = reportXML.GetString("out", "outentry", "");
            string outentry2 = reportXML.GetString("out", "outentry2", "");
            if (!string.IsNullOrEmpty(outentry) && 0 < count)
            {
                outentry = StrHelper.NormalizeLinebreaks(outentry);
                outentry2 = StrHelper.NormalizeLinebreaks(outentry2);

                if (null != choice)
                {
                    // Entries are trimmed line lists; a missing second list becomes empty rather
                    // than an array holding one empty string.
                    string[] entries = _SplitAtLinebreaks(outentry, true);
                    string[] entries2 = string.IsNullOrEmpty(outentry2) ? new string[] { } : _SplitAtLinebreaks(outentry2, true);
                    Log.ASR.InfoFormat("Writing Choice list for '{0}' ({1} entries)...", choice.ToStringD(), count);
                    _ChoiceMgr.SetChoice(choice.ChoiceName, entries, entries2);
                }
                else
                {
                    // Without a choice, the normalized strings are stored as they are, not split.
                    job.RT_OutResultList = outentry;
                    job.RT_OutResultList2 = outentry2;
                }
            }
        }

        /// <summary>
        /// Records the used target on the job, then fills result fields from the given section and,
        /// unless skipMeta is set, the meta report from "local".
        /// </summary>
        private void _FillJobControl(JobControl jc, INIXml reportXML, string section, string inTargetName, TargetItem inTarget, bool skipMeta = false)
        {
            jc.SetMyUsedTarget(inTarget);
            // The target's own name is used when a target is given; the passed name is used only
            // for a null target.
            jc.InTarget = null == inTarget ? inTargetName : GetTargetName(inTarget);
            _FillJobControlResult(jc, reportXML, section, _MyRunParams.UseStage);
            if (!skipMeta)
            {
                _FillMetaReport(jc, reportXML);
            }
        }

        /// <summary>
        /// Reads the error count and report from a section and adds the report to the job's error
        /// messages. A missing count gives 0.
        /// </summary>
        private static long _FillError(JobControl jc, INIXml reportXML, string resultSection, string errKey = "errors", string repKey = "errorreport")
        {
            long errCount = reportXML.GetLong(resultSection, errKey, 0);
            string report = reportXML.GetString(resultSection, repKey, string.Empty);
            AddErrorMessage(jc, report);
            return errCount;
        }

        /// <summary>
        /// Fills runtime, message, report and errors from one result section. Error state follows
        /// the error count, so errors are flagged by count, not by report text.
        /// </summary>
        private void _FillJobControlResult(JobControl jc, INIXml reportXML, string resultSection, bool stagemode)
        {
            jc.OutRuntime = _GetRunTime(reportXML, resultSection);

            string message = reportXML.GetString(resultSection, "message", string.Empty);
            if (!string.IsNullOrEmpty(message))
            {
                jc.OutResultMessage = message; // overwrite message from first file!
            }

            jc.OutReportString = reportXML.GetString(resultSection, "report", string.Empty);
            // In debug mode, stderr is appended after the host's own report.
            if (AppEnv.DebugMode)
            {
                jc.OutReportString += _ReportProcOutput();
            }
            jc.OutNumErrors = _FillError(jc, reportXML, resultSection);
            // The stage banner is prepended last, so it sits at the very top, above any stderr
            // block.
            if (stagemode)
            {
                jc.OutReportString = STAGE_MODE + Environment.NewLine + jc.OutReportString;
            }

            jc.IsError = 0 != jc.OutNumErrors;
        }

        /// <summary>
        /// Meta report from the "local" section. When that section has errors, the text is replaced
        /// by an error header, for example "E R R O R S (2):", a dashed line and the error report.
        /// </summary>
        private static void _FillMetaReport(JobControl jc, INIXml reportXML)
        {
            string metaSection = "local"; // "local" == "result0"...

            long total = reportXML.GetLong("job", metaSection, -1);

            // PowerShell:
            jc.OutMetaReport = reportXML.GetString(metaSection, "report", string.Empty);
            long errors = reportXML.GetLong(metaSection, "errors", -1);
            if (0 < errors)
            {
                string msg1 = string.Format("E R R O R S ({0}):", errors);
                jc.OutMetaReport = msg1 + Environment.NewLine + "--------------------" + Environment.NewLine + reportXML.GetString(metaSection, "errorreport", string.Empty) + Environment.NewLine;
            }
        }

        /// <summary>
        /// Reads elapsed as a TimeSpan string and returns whole milliseconds; a missing value "0"
        /// gives 0, and "00:00:01.5" gives 1500.
        /// </summary>
        private static int _GetRunTime(INIXml reportXML, string section)
        {
            // 00:00:00.0192553
            TimeSpan intTime = TimeSpan.Parse(reportXML.GetString(section, "elapsed", "0"));
            int intMS = (int)intTime.TotalMilliseconds;
            return intMS;
        }

        /// <summary>
        /// Builds the request and starts the host. In order: clean the workdir, fill payload,
        /// target, parameters, request settings and options, decide RunAs and credential handling,
        /// attach token and password connector, choose how the request is passed, start the
        /// process, then subscribe to output and send stdin when possible.
        /// </summary>
        protected override Process DoStart(string workdir, ITokenMgr tokmgr, CItem access, CItem token, ScriptItem script, string stagefile)
        {
            // hint: workdir precreated with owner/dacl being engine process not the current user!
            string requestFile = _Prepare(workdir);

            // the SRXPSHost Parameter XML
            EntityContext ctx = new EntityContext(Com.JalteRix.VSR.Base.ModelData.Generated.ModelSchemaRegistry);
            // The request and all its parts are created in this fresh context, which is serialized
            // as a whole for the host.
            SRXRequest req = ctx.CreatePublishedEntity<SRXRequest>() as SRXRequest;
            req.jobID = _Job.MyContext_ID;
            req.jobTitle = DisplayName;
            req.DisplayName = DisplayName;
            req.jobContext = _ExecRoot;
            req.jobReason = _ExecReason;

            // PAYLOAD
            _SetSRXPayload(req, ExecutingAction, OfficialContext, script, stagefile);

            // TARGET
            bool LOCAL_SSP_HACK = _AppEnv.INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.SRXLocalCredSSP, false);
            // The INI flag makes local loopback with default authentication use CredSSP.
            req.MyEffectiveTarget = _SetSRXEffectiveTarget(req, ExecutingAction, _EffectiveTarget, LOCAL_SSP_HACK);

            // OPTIONS
            bool requireTokens = false; // security
            bool requireCredMan = false;
            List<string> params0 = _SetSRXParams(req, ExecutingAction, _MyRunParams, OfficialContext, out requireTokens, out requireCredMan);

            // The display lines from parameter handling become the job's visible input parameters,
            // one per line.
            _Job.InParams = string.Join(Environment.NewLine, params0);

            _SetSRXRequest(req, ExecutingAction, _EffectiveTarget, _MyRunParams);

            bool debug = (AppEnv.DebugMode);

            _SetSRXOptions(req, ExecutingAction, _MyRunParams, debug);

            // SECURITY TOKENS
            // * pass
            bool asRunAs = (null != _EffectiveUser) && (_EffectiveTarget is TargetConnection) && _EffectiveTarget.IsLocalRunAs();

            // RunAs starts the host under the effective user, so credential-manager parameters are
            // refused unless the target is the well-known local-execution target. In that case the
            // job falls back to a normal start.
            if (asRunAs && requireCredMan)
            {
                long effectiveID = _EffectiveTarget.ID;
                if (effectiveID == WellKnownIDs.ID_TARGETITEM_LOCALEXECUTION)
                {
                    // most common case: EXECUTION ENGINE sets effective target for RunAs support - use it's locality setting...
                    asRunAs = false;
                }
                else
                {
                    return CancelStart("Can't use local [PSCredential] parameters for Process-Run-As execution!", false);
                }
            }

            // Without RunAs, the effective user's key is passed to the host as the remoting
            // credential, which always requires the token.
            if (!asRunAs && (null != _EffectiveUser))
            {
                // A credstore user needs no credential-manager access; its key is expected to
                // carry the CREDSTOREV prefix.
                if (PwdSource.credstore == _EffectiveUser.StoreMode)
                {
                    Log.ASR.DbgAssertFormat(SlotStrings.IsCREDSTOREV(_EffectiveUser.CredManKey), "Unexpected missing PSRemoting CredManKey prefix of {0}: '{1}'", _EffectiveUser.ToStringD(), _EffectiveUser.CredManKey);
                    //pass per parameters, not CredMan!
                }
                else
                {
                    requireCredMan = true;
                }

                req.MyEffectiveTarget.SRXRemotingCred = _EffectiveUser.CredManKey;
                requireTokens = true;
            }
            // * pam
            if (requireTokens)
            {
                // The token is attached only when a credential was exported, either through a
                // parameter or as the remoting credential.
                _SetSRXToken(req, ref access, ref tokmgr, ref token);
            }

            // PASSWORD CONNECT
            PwdConnect pc = WellKnownIDs.GetPwdConnector(OfficialContext);
            if (null != pc && pc.Active)
            {
                // The active password connector is cloned into the request context, so it is
                // serialized with the request, keeping its original ID.
                PwdConnect pccopy = BaseEntity.CloneToContext<PwdConnect>(pc, ctx, true);
                pccopy.ID = pc.ID;
            }

            long pipemode = 1; // second because default changed!
            // RunAs always uses mode 0, because standard input cannot be redirected for that
            // start; otherwise INI decides, with 1 (stdin) as the default.
            pipemode = asRunAs ? 0 : _AppEnv.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.SRXStdIN, pipemode);
            // 0: over command line, 1: STDIN

            string hostargs = "";
            if (0 == pipemode)
            {
                // In mode 0 the request is written to the file, and its quoted path is the only
                // host argument.
                _SaveRequestXML(ctx, requestFile);
                hostargs = "\"" + requestFile + "\"";
            }
            else if (debug)
            {
                // in real debug mode pass request path
                hostargs = "STD -debug";
                // In debug mode with stdin, the request file is still written, so it can be
                // inspected.
                _SaveRequestXML(ctx, requestFile);
            }
            else
            {
                hostargs = "STD";
            }

            Process scriptprocess = null;
            string runner = _Runner;
            // With SRXRunCmd set to 1, the host is started through cmd.exe /c.
            if (1 == _AppEnv.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.SRXRunCmd, 0))
            {
                if (runner.Contains(" "))
                {
                    // A runner path with spaces is wrapped in doubled quotes, for example a b.exe
                    // becomes ""a b.exe"", so cmd.exe parses it as one token.
                    runner = "\"\"" + runner + "\"\"";
                }
                hostargs = string.Format("/c {0} {1}", runner, hostargs);
                runner = "C:\\Windows\\System32\\cmd.exe";
            }

            string stageStr = _MyRunParams.UseStage ? " (STAGE MODE)" : "";
            string targetDbgName = GetTargetName(req.MyEffectiveTarget);
            Log.ASR.InfoFormat("*** Engine {0}: Starting {1} '{2}'{3} as '{4}' on: {5}", Engine, DbgName, DisplayName, stageStr, _Job.InUser, targetDbgName);

            if (asRunAs)
            {
                string errmsg = "";
                Target effectiveTarget = req.MyEffectiveTarget as Target;
                Log.ASR.DbgAssertFormat(null != effectiveTarget, "Local RunAs requires local target, but it is {0} (from {1})!", req.MyEffectiveTarget, _EffectiveTarget.ToStringD());
                // Resolves the RunAs credential; failure cancels the start and includes the
                // retrieval error message when there is one.
                using (CItem item = GetRunAs(_EffectiveUser, tokmgr, out errmsg))
                {
                    if (null == item)
                    {
                        if (!String.IsNullOrEmpty(errmsg))
                        {
                            errmsg = "Reason: " + errmsg;
                        }
                        return CancelStart(string.Format("Unable to start script as user '{0}': Failed to retrieve RunAs credential ({1}). {2}", _EffectiveUser.Username, _EffectiveUser.CredManKey, errmsg), false);
                    }
                    bool batch_logon = effectiveTarget.LogonBatch;

                    scriptprocess = _RunAsLocal(_AppEnv, item, runner, hostargs, batch_logon, Engine, workdir, _EffectiveUser.DisplayName);
                }
            }
            else // ProcessStartInfo START
            {
                // Normal start: no shell, no window, UTF-8 redirected stdout and stderr, and stdin
                // redirected only in pipe mode 1.
                ProcessStartInfo processInfo = new ProcessStartInfo(runner, hostargs);
                processInfo.ErrorDialog = false;
                processInfo.WorkingDirectory = workdir;
                processInfo.UseShellExecute = false;
                processInfo.RedirectStandardOutput = true;

                processInfo.StandardOutputEncoding = Encoding.UTF8; // encoding of the process stdout/stderr

                processInfo.RedirectStandardError = true;
                processInfo.StandardErrorEncoding = Encoding.UTF8; // encoding of the process stdout/stderr
                if (1 == pipemode)
                {
                    processInfo.RedirectStandardInput = true;
                }
                processInfo.CreateNoWindow = true;

                Log.ASR.WarnFormat("[Engine {0}] Running SRXPSHost as '{1}': '{2} {3}'...", Engine, WinHelper.GetCurrentIdentityNameDbg(), runner, hostargs);
                scriptprocess = Process.Start(processInfo);
            }

            // Output is subscribed and stdin written only for a non-RunAs process that is still
            // running; in every other case the process is returned without live output.
            if (null == scriptprocess)
            {
                Log.ASR.WarnFormat("[Engine {0}] SRXPSHost process is NULL, can't subscribe to output: {1}", Engine, runner);
            }
            else  if (asRunAs)
            {
                Log.ASR.WarnFormat("[Engine {0}] SRXPSHost process is RunAs, can't subscribe to output, can't use StdIN!", Engine);
            }
            else if (scriptprocess.HasExited)
            {
                Log.ASR.WarnFormat("[Engine {0}] SRXPSHost process exited unexpectedly with ExitCode '{1}': {2}", Engine, scriptprocess.ExitCode, runner);
            }
            else
            {
                _SubscribeProcOutput(scriptprocess, runner);

                if (1 == pipemode)
                {
                    // The request is written only after the output handlers are attached, so early
                    // host output is captured.
                    _SendProcInput(scriptprocess, ctx);
                }
            }

            // May return null; the caller gets whatever process was started, including one that
            // has already exited.
            return scriptprocess;
        }

        #endregion IAsyncScriptJob Members
    }
}
