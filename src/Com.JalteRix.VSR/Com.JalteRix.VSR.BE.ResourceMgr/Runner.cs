/*
 * Starts jobs for actions. It merges script parameter defaults, action arguments and caller
 * overrides into one case-insensitive parameter dictionary, then hands a RunParams and a fresh
 * JobControl to AppSystem.RunJob. Interactive and API calls use the instance RunJob, which checks
 * the script and license, records the start and throws on any failure. Scheduled runs go through
 * RunScheduledJob, which returns null on error, or the static RunJob, which reports an error
 * string and still returns a job. Overrides arrive either by name or by ScriptParameter ID; the ID
 * overload resolves names and then delegates to the name overload.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Com.JalteRix.Util.Logging; // XLogging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;

using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;

namespace Com.JalteRix.VSR.BE.ResourceMgr {

    public class RunnerService : IRunner {
        /// <summary>
        /// Every run, cancel, queue check and lookup is forwarded to this system object.
        /// </summary>
        AppSystem _Sys;

        public RunnerService(AppSystem sys) {
            _Sys = sys;
        }

        #region IScriptRunner
        /// <summary>
        /// The job is passed by ref, so AppSystem can fill in or replace the caller's JobControl.
        /// </summary>
        public IEnumerable<JobControl> RunJob(ref JobControl job, Com.JalteRix.VSR.Base.Services.RunParams parms) {
            return _Sys.RunJob(ref job, parms);
        }
        #endregion

        /// <summary>
        /// Works on a copy, so the caller's job is not filled with report details. The ID is set
        /// after CopyData so the copy carries the same ID as the source.
        /// </summary>
        public JobControl ToDetailed(JobControl job) {
            JobControl copy = new JobControl();
            BaseEntity.CopyData(copy, job);
            copy.__SetFrmwkProp("ID", job.ID); // rather restore

            _Sys.ReportMgr.FillEntryDetails(copy);
            return copy;
        }

        public JobControl RunScheduledJob(ActionContext action) {
            // The request runs under the scheduler owner and is marked with the Scheduler
            // execution source.
            var pp = new ActionParams(new RequestInfo(AppStrings.SCHEDULER_OWNER, true) { Source = ExecutionSource.Scheduler },  action, false, null, new string[0], new long[0]);
            try {
                string[] opts = RunOptionsHelper.Create(action.ParameterSetSelection, AppStrings.ReasonActionSched); // run scheduled
                return RunJob(pp, opts, RunFlagsHelper.InitFlagsScheduled());
            } catch (Exception e) {
                Log.ASR.WarnFormat(e, "Error starting Action {0}", action.ToStringD());
                return null;
            }
        }

        /// <summary>
        /// A missing script or an invalid license throws before LastStartUTC and the use count are
        /// touched. Once past those checks, the start is recorded and saving is requested even if
        /// the run itself later fails.
        /// </summary>
        public JobControl RunJob(ActionParams para,
                                 string[] options, int[] runflags = null,
                                 ActionContextItem accountingAction = null,
                                 SelectionQuery query = null) {

            ActionContext action = para.Action;

            RequestInfo reqInfo = para.ReqInfo;

            // A null runflags argument falls back to non-interactive flags.
            if (runflags == null) {
                runflags = RunFlagsHelper.InitFlagsNonInteractive();
            }

            var script = action.GetZombieScript(_Sys.SystemEntityContext);
            if (null == script) {
                Log.ASR.WarnFormat("Action {0} has no script! Can't start.", action);
                throw new Exception(string.Format("Action has no script! Script file missing: '{0}'", action.RT_ScriptName));
            }
            var scriptName = script.DisplayName;

            var lic = _Sys.GetCurrentLicense();
            // Refuses to run without a license, with a None or Invalid license type, or with an
            // expired license.
            if (null == lic || lic.LicenseType == LicenseTypes.None || lic.LicenseType == LicenseTypes.Invalid || lic.Expired)
                throw new Exception(AppStrings.NotLicensed);

            action.LastStartUTC = DateTime.UtcNow;
            action.IncrementUseCount();
            _Sys.RequestSaving();

            // init script parameter dict from begin (non-override) params
            var scriptParams = _GetParams(action, script); // unified Action & Script params

            // ParamNames wins when it is non-null. Otherwise the IDs in ScriptParameters are
            // paired with Values by index. Either way an override replaces a value already
            // collected from the action.
            if (null != para.ParamNames) { // use names (e.g. SchedulerService, if Schedule is re-linked)
                _AddParams(scriptParams, para.ParamNames, para.Values, scriptName);
            } else { // use IDs
                _AddParams(scriptParams, para.ScriptParameters, para.Values, scriptName);
            }

            // OvrTarget: Override only for Zombies! Regular Actions use the specified context
            IEnumerable<TargetItem> targets = para.TargetsOvr;
            RunParams runp = null;

            // For zombie actions the target override goes into the RunParams constructor. For
            // other actions a non-empty override replaces runp.Targets after construction and is
            // logged as a warning; a null or empty override leaves whatever targets the
            // constructor set.
            if (action.IsZombie()) {
                runp = new RunParams(reqInfo, action, targets, null, scriptParams, para.Verbose, options, runflags);
            } else {
                runp = new RunParams(reqInfo, action, scriptParams, options, runflags);

                if (null != targets && targets.Count() > 0) {
                    Log.ASR.WarnFormat("[{0} execution] Target override: {1} ({2})", action, IDList.DisplayList(targets), action.DisplayName);
                    runp.Targets = targets;
                }
            }

            // create result container for Connectors
            JobControl job = JobControl.CreateFromStartingAction(_Sys.SystemEntityContext, action, reqInfo.Owner);

            if (null != accountingAction) { // A Api-created Job should benefit from e.g. Package limits associated to the Api Action
                job.MyContext_ID = accountingAction.ID;
            }
            if (null != query) { // snapshot query
                job.SetMyQuery(query);
            }

            var enums = RunJob(ref job, runp);
            // Success requires a non-null sequence whose first element is non-null and a job not
            // flagged as an error. Otherwise the job's error text becomes the exception message.
            if (null == enums || null == enums.FirstOrDefault() || job.IsError) {
                throw new System.Exception(job.OutErrorString);
            }
            return job;
        }
           
        public bool CancelJob(RequestInfo req, JobControl job, string reason) {
            return _Sys.CancelJob(req, job.ID, reason);
        }

        public int CanEnqueueJob() {
            return _Sys.CanEnqueueJob();
        }

        /// <summary>
        /// Matches DisplayName case-insensitively and returns the first match, so duplicate names
        /// resolve to whichever entity the context yields first. Returns null when nothing matches
        /// or when the match is not an ActionContext.
        /// </summary>
        public ActionContext NameToAction(string name) {
            ActionContext ret = _Sys.SystemEntityContext.GetEntities<ActionContextItem>(false)
                                                        .Where(a => name.Equals(a.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                                                        .FirstOrDefault() as ActionContext;
            return ret;
        }

        #region SchedulerProvider support
        /// <summary>
        /// Unlike the instance RunJob, it does no license or script check and does not record the
        /// start. A script that is not a ScriptRef becomes null, which yields an empty parameter
        /// set.
        /// </summary>
        internal static IEnumerable<JobControl> RunJob(AppSystem sys, ActionContext action, string owner,
                                                       out string error) {

            var script = action.GetRT_MyScript() as ScriptRef;
            var scriptParams = _GetParams(action, script);

            RequestInfo reqInfo = new RequestInfo(owner, true) { Source = ExecutionSource.Scheduler }; // from Action's owner

            string[] options = { action.ParameterSetSelection, "RegTest" };
            int[] runflags = RunFlagsHelper.InitFlagsScheduled();
            RunParams runp = new RunParams(reqInfo, action, scriptParams, options, runflags);

            // create result container for Connectors
            JobControl job = JobControl.CreateFromStartingAction(sys.SystemEntityContext, action, owner);

            var enums = sys.RunJob(ref job, runp);
            // On failure, error holds the job's text and the returned list holds just that job, so
            // callers always get a job to inspect. On success error is "".
            bool bOK = (enums != null && null != enums.FirstOrDefault() && !job.IsError);
            error = (bOK) ? "" : job.OutErrorString;
            return bOK ? enums : new List<JobControl> { job }; // return at least first job
        }
        #endregion

        /// <summary>
        /// Creates one entry per script-defined parameter, keyed case-insensitively by name, and
        /// finds action arguments by MyParamProxy_ID. When several arguments match, the first wins.
        /// A parameter with no argument still gets an entry, with value "" and no action argument,
        /// so conditionals can see it. Example: the script defines A and B and the action has A =
        /// "x", giving {A: "x", B: ""}. Two parameter names that differ only in case end up as one
        /// entry, and the later one wins.
        /// </summary>
        private static Dictionary<string, ScriptValue> _GetParams(ActionContext action, ScriptRef script, bool scheduled = false) {
            Dictionary<string, ScriptValue> scriptParams = new Dictionary<string, ScriptValue>(StringComparer.OrdinalIgnoreCase);
            if (null == script)
                return scriptParams;

            var defParams = script.GetMyScriptParameters().ToList(); // script parameters (with default values)
            var sParams = action.GetMyArguments().ToList(); // action parameters

            foreach (ScriptParameter param in defParams) { // for each defined script param
                var matches = sParams.Where(v => v.MyParamProxy_ID == param.MyParamProxy_ID).ToList();

                // we received several? Temporary issue! After changing parameter names, old action params might not be deleted!
                Log.ASR.DbgAssertFormat(matches.Count <= 1, "{0} has {1} arguments for parameter {2}", action.ToStringD(), matches.Count, param.ToStringD());
                var actionVal = matches.FirstOrDefault();

                // Check for existence of value. We don't add empty values, but parameters must be specified for Conditionals!
                string value = "";
                if (null != actionVal) {
                    value = ParamValueItem.GetStringValue(actionVal); // calculate run-specific string
                } else if (scheduled) {
                    Log.ASR.WarnFormat("Missing parameter value for {0} on scheduled-starting {1}", param.ToStringD(), action.ToStringD());
                }

                scriptParams[param.Name] = new ScriptValue(param.Name, param, value, actionVal); // may be null = unused
            }

            return scriptParams;
        }

        /// <summary>
        /// Add extra, non-params and not-registered parameters given by value+index
        /// </summary>
        private static int _AddParams(Dictionary<string, ScriptValue> actionvalues, string[] names, string[] values, string scriptname) {
            Log.ASR.DbgAssertFormat(names.Length == values.Length, "Ignoring inconsistent parameter/value entries for script {0}: {1} names but {2} values!", scriptname, names.Length, values.Length);
            int count = Math.Min(names.Length, values.Length); // allow null valNames == parameter taken from script
            for (int i = 0; i < count; i++) {
                var name = names[i];
                var value = values[i];

                // find existing - we want to have value overrides taking precedence!
                ScriptValue scSource = null;
                if (actionvalues.ContainsKey(name)) {
                    scSource = actionvalues[name];
                }
                if (null != scSource) { // replace entry from script+begin params
                    scSource.Value = value;
                    scSource.ValObj = null;
                } else {
                    actionvalues[name] = new ScriptValue(name, null, value, null);
                }
            }
            return count;
        }

        /// <summary>
        /// By ScriptParameter IDs
        /// </summary>
        private int _AddParams(Dictionary<string, ScriptValue> rawParams, long[] ScriptParameterIDs, string[] vals,
                               string scriptname) {
            // Resolves each ID to its ScriptParameter and keeps the pair only when the parameter
            // exists and a value exists at the same index. Example: IDs [7, 9, 11] with vals [x,
            // y], where 9 is unknown, give names [name of 7] and values [x]; 11 has no value. The
            // filtered lists are then applied by name.
            EntityContext ec = _Sys.SystemEntityContext;
            var names = new List<string>();
            var values = new List<string>();

            int valsLen = vals.Length;
            for (int i = 0; i < ScriptParameterIDs.Length; ++i) {
                var id = ScriptParameterIDs[i];
                var param = ec.GetEntity<ScriptParameter>(id);
                if (null != param && i < valsLen) { // for each given parameter value
                    names.Add(param.Name);
                    values.Add(vals[i]);
                } else {
                    Log.ASR.DbgAssertFormat("Ignoring inconsistent parameter/value entries for script {0}: parameter ID={1}", scriptname, id);
                }
            }

            return _AddParams(rawParams, names.ToArray(), values.ToArray(), scriptname); // call overload
        }
    } // class RunnerService
}
