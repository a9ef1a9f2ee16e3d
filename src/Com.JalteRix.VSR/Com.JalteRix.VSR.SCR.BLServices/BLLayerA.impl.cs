/*
 * Handles action parameters, dynamic query inputs and action starts for web requests. Open
 * parameter values are the action's arguments filtered by the ParamProxy IDs of its open
 * parameters. GetActionQueryInput checks the caller's input names and values against the query's
 * input names, pairs those names with script parameters, and fills missing values from the
 * action's own arguments. StartASRAction (connector path) and StartActionSimple (adapter path)
 * each check licensing, set ReqInfo.Source and pass into _StartActionSimple. _StartActionSimple
 * resolves the targets from the configuration, from dynamic names or from the local machine, then
 * calls _StartAction. Rejections go through _rejectRequest, which writes an event log entry before
 * raising the web API error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Security.Cryptography;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Base.IExtensions;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

using Com.JalteRix.VSR.BE.ResourceMgr;
using Com.JalteRix.VSR.BE.EMail;
using Com.JalteRix.VSR.BE.Backend;
using Com.JalteRix.Util.DirectoryServices;

namespace Com.JalteRix.VSR.SCR.BLServices
{
    public partial class BLLayer
    {

        #region Actions & Query Params

        /// <summary>
        /// Parameter gilt als Operator Parameter, wenn Value == null
        /// oder die Flag .HideOnRun nicht gesetzt ist. Wenn Parameter vom Typ .InParam (Dieser Typ heisst auch 'Gemeinsame Variable')
        /// ist, kann das immer als fest gelten; ebenso Credential-Referenzen.
        /// </summary>
        private bool _IsOperatorParam(ScriptParameter param, ParamValueItem val)
        {
            // The checks run in a fixed order, so an InParam is never an operator parameter even
            // with a null value. A credential reference is also fixed. Otherwise a null value, or
            // a value without HideOnRun, makes the parameter open. Example: a normal parameter
            // with a value that has HideOnRun set returns false.
            if (param != null && param.ParamType == ParamType.InParam)
                return false; // InParams *sind* vollständig von VSR backend bestimmt
            if (val is ParamCredentialRef)
                return false; // Always take this options' credentials
            if (val == null)
                return true;  // keine Fassung, also noch anzugeben
            if (!val.HideOnRun)
                return true;  // "hideonrun" nicht spezifiziert
            return false;
        }

        /// <remarks><para>
        /// Return the action's parameter values which the GUI should ask for, i.e. the values
        /// of the action's open parameters.
        /// </para>
        /// </remarks>
        public IEnumerable<ParamValueItem> GetOpenActionValues(RequestInfo ReqInfo, ActionContextItem me)
        {
            // Collects every argument value, then keeps only those whose ParamProxy ID belongs to
            // an open parameter.
            var vals = GetAllActionValues(ReqInfo, me);

            var idlist = GetOpenActionParams(ReqInfo, me).Select(p=>p.MyParamProxy_ID);

            var datvals = vals.Where(v => idlist.Contains(v.MyParamProxy_ID))
                .ToList();

            // The log compares the kept count with the total, e.g. "3 of 5 open parameter values".
            Log.ASR.InfoFormat("{0}: {1} of {2} open parameter values.",
                me.ToStringD(), datvals.Count, vals.Count());
            return datvals;
        }

        /// <remarks>
        /// Replaces what .WebSvcMgr.GetParamsFor elicited from the backend for a
        /// ws_GetActionParams request.
        /// </remarks>
        public IEnumerable<ParamValueItem> GetAllActionValues(RequestInfo ReqInfo, ActionContextItem me)
        {
            // Used only to report the elapsed time in the log line below.
            var watch = new ASRuntime();

            // The type test on the next line matches this cast, so once the test passes, ac is
            // non-null.
            var ac = me as ActionContext;
            if (!(me is ActionContext))
                CtrlHelper.ThrowWebAPIError(String.Format("{0}='{1}' is not an Action Context!", me, me.DisplayName));

            // Materialized once, so the same list goes to the query notification, the count in the
            // log and the caller.
            var nrgs = ac.GetMyArguments().ToList();

            // Reports the argument list to the system object before returning it, so any queries
            // among the arguments are registered as used.
            _sys.NotifyQueriesUsed(nrgs);

            Log.ASR.InfoFormat("{0} using {1} parameter values ({2}).",
                me.ToStringD(), nrgs.Count, watch.Elapsed);
            return nrgs;
        }

        /// <summary>
        /// Checks that the item is an ActionContext and resolves its script as a ScriptRef. It then
        /// grants the script's parameter proxies in the current context and returns the parameter
        /// list.
        /// </summary>
        private IEnumerable<ScriptParameter> _GetVerifiedActionParams(ActionContextItem me)
        {
            if (!(me is ActionContext))
                CtrlHelper.ThrowWebAPIError(String.Format("{0}='{1}' is not an Action Context!", me, me.DisplayName));

            // A script that is not a ScriptRef yields null here and falls into the "has no script"
            // error.
            var scr = me.GetRT_MyScript() as ScriptRef;

            if (scr == null)
                CtrlHelper.ThrowWebAPIError(String.Format("ActionContext '{0}' has no script (ScriptProxy({1}))",
                    me.DisplayName, me.MyScriptProxy_ID));
            var ppars = scr.GetMyScriptParameters().ToList();

            // Runs on the materialized list before it is returned, so the caller only sees
            // parameters whose proxies were already granted.
            _GrantParamProxies(GetCtx(), ppars);

            return ppars;
        }


        /// <summary>
        /// Evaluate WebSvc custom UI Request for Query values.
        /// </summary>
        public QueryResult UNSYNC_GetActionQueryValues(RequestInfo ReqInfo, ActionContextItem me, ISelection sel,
            string filter, /* ParamProxy Ref -> String? */ParamStringValues dynInputs)
        {
            // Passes everything through to the system object; the selection's own Verbose setting
            // decides the verbosity, so sel must not be null.
            return _sys.UNSYNC_GetQueryData(
                ReqInfo,
                me, 
                sel,
                filter,
                dynInputs,
                sel.Verbose);
        }


        /// <summary>
        /// Evaluate WebSvc custom UI Request for Query input values.
        /// </summary>
        /// <remarks>The GUI sends the values by ParamProxy IDs, so
        /// we have to sort this out here.</remarks>
        public ParamStringValues GetActionQueryInput(RequestInfo ReqInfo, ActionContextItem me, ParamQueryRef queryref,
            string[] inputs, string[] names)
        {
            // Only a dynamic SelectionQuery takes inputs; any other selection returns null, not an
            // empty set.
            var sel = queryref.MySelection;
            var dynsel = sel as SelectionQuery;
            if (sel == null || !(sel is SelectionQuery) || !sel.Dynamic)
                return null;

            // Query may have custom inputnames, otherwise use the ones from the
            // selection.
            IEnumerable<string> inputnames = (!String.IsNullOrEmpty(queryref.ValInputNames))
                ? queryref.GetStrCollProp(ParamQueryRef.SchemaProperties.ValInputNames, ",")
                : dynsel.GetStrCollProp(ISelection.SchemaProperties.RT_InputNames, ",");
            // The query's input references are stored as a comma-separated list of ParamProxy IDs.
            var inputrefs = queryref.IDLIST_MyMMInputRefs.ToIDs(',').ToList();

            // Pairs input names with the script parameters behind the references, by position.
            var scriptparams = _PrepareQueryRefs(me, inputnames, inputrefs);

            // Input Matching, replace missing input with defaults, or the query will fail
            if (names == null)
                names = inputnames.ToArray();
            // When no names are sent, the query's own input names are used, so the inputs are then
            // taken by position. Example: input names "a,b" with inputs ["x"] pass the check.
            _CheckInputThrow(me, sel, inputnames.ToArray(), names, inputs);

            // Builds a name-to-value set by position; the check above guarantees there are no more
            // values than names.
            var filverVals = ParamStringValues.FromLists(names, inputs);
            // Only logs; references beyond the number of input names do not get a name.
            Log.ASR.DbgAssertFormat(inputrefs.Count() <= inputnames.Count(),
                "Too many dynamic query input references - will ignore! ({0} refs, {1} names)",
                inputrefs.Count(), inputnames.Count());

            // Must be a full ActionContext, because defaults come from its arguments.
            var ac = me as ActionContext;
            if (ac == null)
            {
                Log.ASR.DbgAssertFormat("[{0}] is not an Action Context???", me.ToStringD());
                CtrlHelper.ThrowWebAPIError(String.Format("{0}='{1}' is not an Action Context???", me, me.DisplayName));
            }
            // The action's configured argument values, used as the source of defaults for missing
            // inputs.
            var args = ac.GetMyArguments().ToList();
            var vls = new ParamStringValues(false);

            // Walks the query's input names rather than the caller's names, so the result follows
            // the query's definition.
            foreach (var an in inputnames)
            {
                var av = filverVals.ExtractByName(an);
                // Names with no paired script parameter are left out of the result, even when a
                // value was supplied.
                if (scriptparams.ContainsKey(an))
                {
                    if (av == null)
                    {
                        // no input value supplied - use defaults
                        av = _TryGetParamDefault(me, args, scriptparams[an]);
                    }
                    // A value that is still null after the default lookup leaves the name unset
                    // rather than set to null.
                    if (av != null) // puh! strings!
                        vls.Set(an, av);
                }
            }
            return vls;
        }

        private void _CheckInputThrow(ActionContextItem me, ISelection sel, string[] inputnames, string[] names,
            string[] inputs)
        {
            // An empty string means the input passed; any other string is the error text that is
            // logged and raised.
            var err = _CheckInput(inputnames, names, inputs);
            if (!String.IsNullOrEmpty(err))
            {
                Log.ASR.DbgAssertFormat("[{0}] Query '{1}' input error: {2}",
                    me.ToStringD(), sel.ToStringD(), err);
                CtrlHelper.ThrowWebAPIError(err);
            }
        }

        /// <summary>
        /// Checks counts first, then names. Example: input names [a,b] with names [a,b,c] fail with
        /// "3 names, 2 input". Names match case-insensitively, so "A" is accepted for "a".
        /// </summary>
        private string _CheckInput(string[] inputnames, string[] names, string[] inputs)
        {
            if (names.Length > inputnames.Count())
                return String.Format("Too much dynamic query input ({0} names, {1} input)",
                    names.Length, inputnames.Count());
            if (inputs.Length > names.Length) return String.Format("Too much dynamic query input ({0} values, {1} names)",
                inputs.Length, names.Length);
            foreach (var n in names)
                if (!inputnames.Contains(n, StringComparer.InvariantCultureIgnoreCase))
                    return String.Format("Unexpected Query input: '{0}'", n);
            return "";
        }

        /// <summary>
        /// Maps the query's input names to the script parameters referenced by the input ParamProxy IDs.
        /// </summary>
        private ParamValues<ScriptParameter> _PrepareQueryRefs(
            ActionContextItem me, IEnumerable<string> inputnames, IEnumerable<long> inputrefs)
        {
            // For each reference ID, loads its ParamProxy and takes the script parameter. A NullID
            // reference yields null without an assertion; any other unresolved ID is asserted.
            var scriptparams = inputrefs.Select(pid =>
            {
                var pp = GetCtx().GetEntity<ParamProxy>(pid);
                var p = pp?.MyScriptParameter;
                if (pid != WellKnownIDs.NullID)
                    Log.ASR.DbgAssertFormat(p != null,
                        "[{0}] Invalid query input reference '{1}' - no such ScriptParameter!",
                        me.ToStringD(), pid);
                return p;
            });
            // Pairs input names and script parameters by position into a lookup keyed by input
            // name.
            return ParamValues<ScriptParameter>.FromLists(inputnames, scriptparams);
        }

        /// <summary>
        /// The default is the string value of the first action argument with the same ParamProxy
        /// ID. A ParamQueryRef argument is not used; if no other argument matches, this logs a
        /// warning and returns null.
        /// </summary>
        private string _TryGetParamDefault(ActionContextItem me, IEnumerable<ParamValueItem> args, ScriptParameter param)
        {
            var ppid = param.MyParamProxy_ID;
            // try through ActionContext: "only" works if input reference parameter is not "open" so user entered value: any value is obviously polluted by
            // careless use of this option if user entered in browser
            var av = args.FirstOrDefault(a => a.MyParamProxy_ID == ppid);
            if (av != null && !(av is ParamQueryRef))
            {
                // An empty string is still returned as the default; only the assertion notes it.
                Log.ASR.DbgAssertFormat(!String.IsNullOrEmpty(av.RT_StringVal),
                    "[{0}({1})] Unexpected empty string from input reference {2} default ({3})",
                    me, param.DisplayName, param.MyParamProxy_ID, av);
                return av.RT_StringVal;
            }

            Log.ASR.WarnFormat(
                "[{0}({1})] No parameter default for missing query input reference {2}!",
                me, param.DisplayName, param.MyParamProxy_ID);
            return null;
        }

        /// <summary>
        /// Returns the first action item whose DisplayName matches, ignoring case, or null. name
        /// must not be null, since Equals is called on it.
        /// </summary>
        public ActionContextItem NameToAction(string name)
        {
            var ac = GetCtx().GetEntities<ActionContextItem>(false).Where(a =>
                name.Equals(a.DisplayName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            return ac;
        }

        void _rejectRequest(ActionContextItem me, string reason, ExecutionSource source)
        {
            // The rejection is recorded as a start-action event with its reason and source name
            // before the error is raised.
            _sys.EventLogger.WStartAction(me, reason, RunSource.ExecutionSourceName(source));
            CtrlHelper.ThrowWebAPIError(reason);
        }


        /// <summary>
        /// Direct WebSvc action controller call to start an action.
        /// </summary>
        /// <remarks>
        /// Parameter values are either passed as a complete set of values in order, or together
        /// with their parameter names.
        /// </remarks>
        public IEnumerable<JobControl> StartASRAction(RequestInfo ReqInfo, ActionContextItem me,
            string[] TargetNames, string[] ParamValues, string[] ParamNames, string[] Options, int[] runFlags)
        {
            // The order of checks is: start-action licence, then whether StartASR is enabled, then
            // connector verification for the caller.
            if (!_IsStartActionLicensed())
                _rejectRequest(me, AppStrings.NotLicensed, ExecutionSource.ExecSourStartAction);

            if (!_sys.GetStartASREnabled())
                _rejectRequest(me, AppStrings.WebSvcConnector + " " + AppStrings.NotLicensed,
                    ExecutionSource.ExecSourStartAction);
            // Gets the web service connectors that match this request; _VerifyWebSvc then picks
            // the first one that accepts it.
            var cons = CheckWebSvc(ReqInfo);
            string error;
            var wsiface = _VerifyWebSvc(me, cons, ReqInfo, out error);
            if (wsiface == null)
            {
                _rejectRequest(me, error, ExecutionSource.ExecSourStartAction);
            }

            // GUI: Interactive; Scripts: Submit
            var rtmimic = RunFlagsHelper.InitFlagsNonInteractive(runFlags);

            // Source and connector are set on the request before the start, because
            // _StartActionSimple reports rejections under ReqInfo.Source.
            ReqInfo.Source = ExecutionSource.ExecSourStartAction;
            ReqInfo.Conn = wsiface;

            // Connector calls take verbosity from the ActionContext, not from the caller.
            var verbose = _GetVerbose(me); // the ActionContext's own setting

            // Values are passed together with optional parameter names and no parameter IDs;
            // target names are passed through for dynamic target selection.
            var res = _StartActionSimple(
                ReqInfo, me, verbose, TargetNames, ParamValues, null, ParamNames, Options, rtmimic);


            return res;
        }

        /// <summary>
        /// Only an ActionContext has its own Verbose setting; any other item gets defaultValue,
        /// which is false unless given.
        /// </summary>
        private static bool _GetVerbose(ActionContextItem me, bool defaultValue = false)
        {
            var ac = me as ActionContext;
            if (ac != null)
            {
                return ac.Verbose;
            }

            // ActionContextItem and everything else default value = defaultValue
            return defaultValue;
        }

        /// <summary>
        /// Returns the first connector that passes every check. If none passes, error holds each
        /// rejection joined with commas. Example: one disabled and one role-denied connector give
        /// "...: disabled.,...: Account ... denies access...".
        /// </summary>
        WebSvcConnect _VerifyWebSvc(
            ActionContextItem me, IEnumerable<WebSvcConnect> webs, RequestInfo ReqInfo, out string error)
        {
            error = null;
            var csp = new List<string>();

            // With no matching connector, the message names the caller's source IP.
            if (webs.Count() <= 0)
            {
                error = //return error string:
                    String.Format("System '{1}' not registered for {0}.",
                        AppStrings.WebSvcConnector, ReqInfo.SourceIP);
                return null;
            }
            var rls = ReqInfo.Roles;
            foreach (var wi in webs)
            {
                try
                {
                    var role = wi.MyRoleRestriction;

                    // Checks in order: disabled, unlicensed, caller not in the restricting
                    // account, then action not visible to that account. The built-in admin skips
                    // only the visibility check.
                    var errmsg = "";
                    var preriskmsg = String.Format("Request from {0} ({1} '{2}')",
                        ReqInfo.SourceIP, AppStrings.WebSvcConnector, wi.DisplayName);
                    if (!wi.Active)
                    {
                        errmsg = String.Format("{0}: disabled.", preriskmsg);
                    }
                    else if (wi.RT_NoLicense)
                    {
                        errmsg = String.Format("{0}: not licensed - too many enabled {1} instances.",
                            preriskmsg, AppStrings.WebSvcConnector);
                    }
                    else if ((role != null) && !rls.Accounts.Contains(role))
                    {
                        // A role restriction requires the caller's roles to include that account.
                        errmsg = String.Format("{0}: Account '{1}' denies access for '{2}': {3}",
                            preriskmsg, role.DisplayName, ReqInfo.Owner, rls.AccountNames);
                    }
                    else if (!rls.IsTheBuiltinAdmin() && (role != null) && !CurrentRolesImpl.IsActionVisible(role, me))
                    {
                        errmsg = String.Format("{0}: Account '{1}' denies access to Action '{2}'",
                            preriskmsg, role.DisplayName, me.DisplayName);
                    }
                    else
                    {
                        // The first connector that passes every check wins; the connectors after
                        // it are not checked.
                        return wi
                            ; // ACCEPT request!
                    }

                    // A connector that fails adds its reason, and the loop goes on to the next
                    // one.
                    csp.Add(errmsg);
                }
                catch (Exception ex)
                {
                    // Logs which connector failed, then rethrows, ending the whole check.
                    Log.ASR.Error(ex, "Exception checking WebService access: " + wi.DisplayName);
                    throw;
                }
            }
            error = string.Join(",", csp);
            return null;
        }

        /// <summary>
        /// A simplified action execution service for client requests.
        /// </summary>
        /// <remarks>At least 1st iteration intended for single/multi target sys installations</remarks>
        public IEnumerable<JobControl> StartActionSimple(RequestInfo ReqInfo, ActionContextItem me, bool Verbose,
            string[] Values, long[] ScriptParameters, string[] Options, int[] runFlags)
        {
            // The adapter path has no connector verification; only the licence is checked.
            if (!_IsStartActionLicensed())
                _rejectRequest(me, AppStrings.NotLicensed, ExecutionSource.ExecSourAdapter);

            // Admin callers get interactive run flags set up with the admin option.
            var admin = ReqInfo.Roles.IsAdminRole(); // true for admin callers

            // GUI: Interactive; Scripts: Submit
            var rtmimic = RunFlagsHelper.InitFlagsInteractive(runFlags, admin);

            ReqInfo.Source = ExecutionSource.ExecSourAdapter;

            // Values are matched to parameters by the given script parameter IDs. No target names
            // are passed, so only configured or local targets are used.
            return _StartActionSimple(ReqInfo, me, Verbose, null, Values, ScriptParameters, null, Options, rtmimic);
        }


        /// <remarks>At least 1st iteration intended for single/multi target sys installations</remarks>
        IEnumerable<JobControl> _StartActionSimple(RequestInfo ReqInfo, ActionContextItem me,
            bool Verbose, string[] TargetNames, string[] Values, long[] ScriptParameters, string[] ParamNames, string[] Options, int[] runFlags)
        {
            var watch = new ASRuntime();
            var ac = me as ActionContext;
            if (ac == null)
            {
                // A plain ActionContextItem can't be run; the rejection uses the source set by the
                // caller.
                _rejectRequest(me, "Can't run ActionContextItem", ReqInfo.Source);
            }

            // The dynamic target mode decides whether target names are rejected, looked up only,
            // or used to create new targets.
            var tmode = _sys.GetStartASRDynTargetMode();

            var targets = ac.GetMyTargets().ToList();
            if (TargetNames != null && TargetNames.Count() > 0)
            {
                // this block handles the addition of targets
                if (tmode == AppStrings.INI.StartASR.DynTargetOFF)
                    _rejectRequest(me, "TargetName parameter not supported.", ReqInfo.Source);

                // Named targets replace the configured ones only when none are configured or
                // forcing is on. Example: with two configured targets and no forcing, the names
                // are ignored.
                if (targets.Count == 0 || _sys.GetStartASRDynTargetForce())
                {
                    Log.ASR.WarnFormat("[{0}] {1} Targets from dynamic name list: {2}",
                        ReqInfo.Source, me, TargetNames.CollToString(','));
                    targets = _GetTargetsFromNames(ReqInfo, TargetNames, tmode);
                }
            }

            // With no target from either source, the action runs on the local execution target.
            if (targets.Count == 0)
            {
                // Unconfigurable target selection is considered the local machine
                // Note: very unlikely if scheduler and web are on the same machine, but theoretically possible.
                targets.Add(WellKnownIDs.GetLocalExecutionTarget(_sys.SystemEntityContext));
            }

            var actParams = new ActionParams(ReqInfo, ac, Verbose, targets, Values, ScriptParameters, ParamNames);
            // Starts the jobs with the built action parameters, options and run flags.
            var jobs = _StartAction(ac, actParams, Options, runFlags, false);

            // Job IDs are serialized only for the log line.
            var jidl = jobs.ToSerializedIDs(true);
            Log.ASR.InfoFormat("[{0}] {1} started with JobControl:[{2}] on {3} targets ('{4}', {5}).",
                    ReqInfo.Source, me, jidl, targets.Count, me.DisplayName, watch.Elapsed);

            return jobs;
        }

        /// <summary>
        /// Each name is resolved in order, so repeated names give repeated entries. A name matches
        /// an existing target by DisplayName or ComputerName, comparing case-sensitively.
        /// </summary>
        List<TargetItem> _GetTargetsFromNames(RequestInfo ReqInfo, string[] TargetNames, long tmode)
        {
            var nuts = new List<TargetItem>();
            // Loaded once, including inactive targets, before any name is processed.
            var targets = GetCtx().GetEntities<Target>(false);
            foreach (var name in TargetNames)
            {
                // from a rtmimic perspective, search runs over inactive targets as well
                var t = targets.Where(wubba =>
                    name.Equals(wubba.DisplayName) ||
                    name.Equals(wubba.ComputerName)).FirstOrDefault();
                if (t != null)
                {
                    // Reaching lookup with mode OFF is asserted, since _StartActionSimple rejects
                    // target names in that mode.
                    Log.ASR.DbgAssert(
                        tmode != AppStrings.INI.StartASR.DynTargetOFF,
                        "Unexpected StartASR DynTargetMode value: DynTargetOFF");
                    Log.ASR.DebugFormat("Dynamic target existing: {0}", t.ToStringD());
                }
                else
                {
                    if (tmode == AppStrings.INI.StartASR.DynTargetNew)
                    {
                        // In "new" mode the target is only an in-memory object, with the name as
                        // computer and display name and the request owner as owner.
                        t = new Target //dirty
                        {
                            ComputerName = name,
                            DisplayName = name,
                            Owner = ReqInfo.Owner
                        };
                        Log.ASR.InfoFormat("Dynamic target created: {0}", t.ToStringD());
                    }
                    else if (tmode == AppStrings.INI.StartASR.DynTargetCreate)
                    {
                        // In "create" mode the target is created as a private entity, filled in
                        // and published with a null argument.
                        t = GetCtx().CreatePrivateEntity<Target>();
                        t.ComputerName = name;
                        t.DisplayName = name;
                        t.Owner = ReqInfo.Owner;
                        t.Publish(null);
                        Log.ASR.InfoFormat("Dynamic target created: {0}", t.ToStringD());
                    }
                    else
                    {
                        // In any other mode, an unknown name ends the request with a not-found
                        // error.
                        CtrlHelper.ThrowNotFoundError(String.Format("No such target: {0}", name));
                    }
                }
                // Every name adds one target, so the result has exactly as many entries as
                // TargetNames.
                nuts.Add(t);

            }
            return nuts;
        }

        #endregion
    }
}
