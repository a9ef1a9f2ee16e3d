/*
 * Handles the action side of the business layer: it creates actions from scripts, rewrites their
 * argument values and query inputs, replaces their target links, and works out which script
 * parameters still need values when an action is opened. Each public method takes the caller's
 * roles from RequestInfo. Before linking a script, credential, query or target, it checks that the
 * item is visible to those roles and is public or shares a parent owner with the action, and calls
 * a denial helper if not. New entities come from the context returned by GetCtx, get their links
 * and fields set, and are then published. Notices that an action changed or was deleted go to the
 * scheduler held by _sys, and the license check reads the current license from the same object.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.BE.Backend;
using Com.JalteRix.VSR.BE.License;
using Com.JalteRix.VSR.BE.ResourceMgr;
using Com.JalteRix.VSR.BE.EMail;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.JalteRix.VSR.SCR.BLServices
{
    #region BLLayer

    /// <summary>The Services (BL) Layer</summary>
    public partial class BLLayer : EntitiesHandlerDelegate, IBLServices, ISystem, ISelectionMgr, ILicMgr, IActionMgr, IRoleMgr, ITargetMgr, IUserCredsMgr, IConnectorMgr, IEmailInServices, IDisposable
    {
        /// <summary>
        /// System object in this code; it supplies the scheduler for action notices and the current
        /// license for _IsStartActionLicensed.
        /// </summary>
        private AppSystem _sys;
        private UserRegistry _licensedUsers;
        private UserRegistry _endUsers;
        /// <summary>
        /// Upper bound on stored actions used by CreateAction; zero or a negative value turns the
        /// check off.
        /// </summary>
        private readonly int _maxActions;
        private readonly int _maxWebs;
        private readonly int _maxUnlimitedWebs;
        private readonly int _maxEIns;
        private bool _ALLOWCHANGEPUBLIC_;
        private EmailListener _ImapClient;

        private const string CMD_WIPECREDS = "WIPECREDS";
        private const string CMD_GETENDUSERS = "GETENDUSERS";
        private const string CMD_GETLICUSERS = "GETLICUSERS";

        private const int PORT_MIN = 0x0001;    // 1.
        private const int PORT_MAX = 0xffff;
        private const int PORT_HTTP = 0x1761;   // 5985.
        private const int PORT_HTTPS = 0x1762;   // 5986.

        #region IActionMgr Members

        /// <summary>
        /// Runs all checks (owner, action limit, script existence and access) before
        /// CreatePrivateEntity, so a rejected request leaves no half-built action in the context.
        /// </summary>
        public ActionContextItem CreateAction(RequestInfo ReqInfo, string Title, long OwnerID, string Comment, long ScriptID, string IDLIST_Tags)
        {
            // Used only to report elapsed time in the final log line.
            ASRuntime rt = new ASRuntime();
            CurrentRoles currRoles = ReqInfo.Roles;
            RoleAssignment owner = _CreationOwnerCheck(currRoles, OwnerID, false);

            // The check compares the count before creation, so with _maxActions = 50 and 50
            // actions stored, GetSize returns 50, 50 >= 50 holds, and the 51st is refused.
            if (_maxActions > 0 && GetCtx().GetSize(ActionContextItem.Schema) >= _maxActions)
            {
                CtrlHelper.ThrowForbiddenError("Action limit exceeded");
            }

            // Check script exists.
            var script = GetCtx().GetEntity<ScriptRef>(ScriptID);
            // Three separate outcomes: a missing script gives not-found, and a script the team
            // role cannot see or that is neither public nor under the new owner's parent gives the
            // same team denial.
            if (script == null)
            {
                CtrlHelper.ThrowNotFoundError(string.Format("Can't create action. Error: No such script (ScriptRef({0}))", ScriptID));
            }
            // Check script accessible.
            else if (currRoles.IsTeamRole() && !currRoles.IsOwnerVisible(script))
            {
                // Team roles are checked for visibility first, so a script hidden from the caller
                // is reported before the ownership test runs.
                _ThrowTeamDeniedReference("script", script.DisplayName);
            }
            else if (!ModelHelper.PublicOrHasParentOwner(script, OwnerID))
            {
                // Applies to every role. The script must be public or share a parent owner with
                // OwnerID, the owner the action is created for.
                _ThrowTeamDeniedReference("script", script.DisplayName);
            }

            // Create action.
            ActionContext action = GetCtx().CreatePrivateEntity<ActionContext>();
            action.SetMyOwner(owner);
            action.DisplayName = Title;
            action.Comment = Comment;
            // The action links to the script's proxy, not to the ScriptRef itself;
            // GetOpenActionScript later resolves the script back through GetRT_MyScript.
            action.SetMyScriptProxy(script.GetMyScriptProxy());
            // Complete tags.
            action.IDLIST_Tags = ModelHelper.ValidateTagIDs(IDLIST_Tags, GetCtx());
            // Tag names are derived from the tag ID list assigned just above, so this line must
            // come after the validation step.
            action.RT_LIST_TagNames = action.ToTagNames(GetCtx());
            action.Owner = ReqInfo.Owner;
            // Publish
            action.Publish();
            // Computed properties are set after Publish, so the returned action carries them when
            // the log line and caller read it.
            action.SetComputedProps();
            // The owner's display name is logged only for a private action; any other action is
            // shown as "public".
            Log.ASR.InfoFormat("{0} created ({1} '{2}', {3}).", action, action.IsOwnedPrivate() ? owner.DisplayName : "public", action.DisplayName, rt.Elapsed);

            return action;
        }

        public void NotifyActionChanged(ActionContextItem action)
        {
            // Only ActionContext instances reach the scheduler. Any other ActionContextItem is
            // ignored without an error.
            ActionContext currentAction = action as ActionContext;
            if (currentAction != null)
            {
                _sys.Scheduler.UpdateAction(currentAction);
            }
        }

        public void NotifyActionDeleted(ActionContextItem action)
        {
            // Same filter as NotifyActionChanged: non-ActionContext items produce no scheduler
            // call.
            ActionContext currentAction = action as ActionContext;
            if (currentAction != null)
            {
                _sys.Scheduler.DeleteAction(currentAction);
            }
        }

        // WARNING: updating args for an action will clear ALL args NOT EXPLICITLY PROVIDED.
        public bool ChangeActionParams(RequestInfo ReqInfo, ActionContext me, long[] ScriptParameters, string[] Values, bool[] Hides, string[] Hints, string[] InputRefs)
        {
            // ScriptParameters, Values, Hides, Hints and InputRefs are parallel arrays read by
            // position. A null array yields 0, "", false, "" or "" for every index.
            ASRuntime rt = new ASRuntime();
            int paramsCount = _checkArgs(me, ScriptParameters, Values);
            _GetVerifiedActionParams(me);

            // Starts from the action's existing arguments. Entries matched by Extract in the loop
            // are reused, and DeleteArgsLeft removes what remains at the end.
            var argsMgr = new ArgsManager(me.GetMyArguments().ToList(), GetCtx());
            for (int idx = 0; idx < paramsCount; idx++)
            {
                // ElementAtOrDefault covers arrays shorter than paramsCount. For example, with
                // paramsCount 3 and two Values, index 2 gives a null value, which
                // _IsParamValueEmpty treats as empty.
                var parameter = ScriptParameters == null ? 0 : ScriptParameters.ElementAtOrDefault(idx);
                var value = Values == null ? "" : Values.ElementAtOrDefault(idx);
                bool hide = Hides != null && Hides.ElementAtOrDefault(idx);
                string hint = Hints == null ? "" : Hints.ElementAtOrDefault(idx);
                string inref = InputRefs == null ? "" : InputRefs.ElementAtOrDefault(idx);
                var scriptParam = GetCtx().GetEntity<ScriptParameter>(parameter);
                // A parameter counts as a query only when its hint matches the well-known query
                // hint exactly, case included.
                bool isQuery = WellKnownStrings.QueryParameterHint.Equals(hint, StringComparison.Ordinal);
                // NOTE: We ignore empty values that do not come flagged as query parameters from the UI!
                if (isQuery || hide || !_IsParamValueEmpty(scriptParam, value))
                {
                    // Looks up an existing argument for this parameter. Null means none exists and
                    // a new one must be created.
                    var argItem = argsMgr.Extract(scriptParam, true, isQuery);
                    bool create = (argItem == null);
                    if (create)
                    {
                        // New arguments are created with the value, linked to the action and
                        // published. A query argument then also gets its selection and inputs set.
                        argItem = argsMgr.CreatePrivateParamValueItem(scriptParam, value, isQuery);
                        argItem.SetMyAction(me);
                        argItem.HideOnRun = hide;
                        argItem.Publish();
                        if (isQuery)
                        {
                            _SetQueryParams(ReqInfo.Roles, me, argItem as ParamQueryRef, value, hide, inref);
                        }
                    }
                    else if (argItem is ParamQueryRef)
                    {
                        // An existing query argument goes through the same selection update as a
                        // new one instead of a plain string assignment.
                        _SetQueryParams(ReqInfo.Roles, me, argItem as ParamQueryRef, value, hide, inref);
                    }
                    else
                    {
                        // NOTE: SetStringValue should only be used in this context: We wish to change the argument value.
                        ParamValueItem.SetStringValue(argItem, value);
                        // For a plain value argument, the hide flag is stored directly. Query
                        // arguments store it as Editable inside _SetQueryParams.
                        argItem.HideOnRun = hide;
                    }

                    var pCred = argItem as ParamCredentialRef;
                    UserCredentials credRef = pCred != null ? pCred.MyUserCredential : null;
                    // A credential that is neither public nor under the action's parent owner is
                    // refused.
                    if (credRef != null && !credRef.PublicOrHasParentOwner(me)) // NOTE: Null-safe.
                    {
                        // The stored value is cleared before the denial is raised, so the argument
                        // does not keep the refused credential reference.
                        ParamValueItem.SetStringValue(argItem, ""); // Cleanup stale reference.
                        _ThrowTeamDeniedReference("credential", credRef.DisplayName);
                    }

                    // Only credential arguments are checked here. A non-empty input that leaves an
                    // empty stored value means the credential did not resolve.
                    if (string.IsNullOrEmpty(argItem.GetStringValue()) && !string.IsNullOrEmpty(value) &&
                        argItem is ParamCredentialRef) // QueryRefs can return empty.
                    {
                        CtrlHelper.ThrowWebAPIError(string.Format("Error changing parameters for action '{0}': " +
                            "Invalid credential '{1}' for parameter '{2}'.", me.DisplayName, value, scriptParam.Name));
                    }

                    Log.ASR.DebugFormat("{0}: Setting value {1} of {2} ('{3}') to: '{4}'", me, argItem, scriptParam, scriptParam.Name, value);
                }
            }
            // The owner is set after all argument changes and before leftover arguments are
            // deleted.
            me.Owner = ReqInfo.Owner;
            int deleted = argsMgr.DeleteArgsLeft(me);
            Log.ASR.InfoFormat("{0} changed: {1} argument values created, {2} deleted ('{3}', {4}).", me,
                argsMgr.GetCreatedCount(), deleted, me.DisplayName, rt.Elapsed);

            // Always returns true; every failure path leaves through one of the thrown web API
            // errors.
            return true;
        }

        /// <summary>
        /// Decides whether an input counts as "no value". For example, a CBool parameter with
        /// "$FALSE" returns true, so unless hidden or flagged as a query it is skipped and its old
        /// argument is removed by DeleteArgsLeft.
        /// </summary>
        private bool _IsParamValueEmpty(ScriptParameter param, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            // NOTE: Special case of flag type.
            if (param.ParamType == ParamType.CBool && value.Equals("$false", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates a query argument in this order: its selection, then its input names and input
        /// reference IDs, then its computed properties. It sends a usage notice only when a
        /// different selection was resolved.
        /// </summary>
        private void _SetQueryParams(CurrentRoles currentRoles, ActionContext me, ParamQueryRef q, string value, bool hide, string inref)
        {
            // For query arguments the hide flag is stored as Editable, and HideOnRun is always
            // reset to false.
            q.Editable = hide;
            q.HideOnRun = false;

            long queryId = StrHelper.StringToLong(value, 0L, "ChangeActionParams QueryRef");
            ISelection newQuery = null;
            // When the parsed ID equals the current selection ID, the selection is kept and
            // newQuery stays null, so no usage notice is sent.
            if (queryId != q.MySelection_ID) // NOTE: StringToLong returns 0 here when: value==null, value=="0" or invalid entry.
            {
                newQuery = GetCtx().GetEntity<ISelection>(queryId);
                if (newQuery != null && !newQuery.PublicOrHasParentOwner(me))
                {
                    _ThrowTeamDeniedReference("Query", newQuery.DisplayName);
                }
                // An ID that matches no entity sets the selection to null.
                q.MySelection = newQuery;
            }
            // inref is parsed into ParamProxy entities; an empty string gives no inputs.
            IEnumerable<ParamProxy> inParams = IDList.ToEntities<ParamProxy>(inref, GetCtx(), false, false);
            // Input names are read from the selection now in place, which is the new one if it
            // just changed.
            IEnumerable<string> oldInputNames = q.MySelection == null ? new List<string>() : q.MySelection.GetStrCollProp(ISelection.SchemaProperties.RT_InputNames);
            if (q.MySelection != null)
            {
                // The checks from here to the end of this block only compare values and report
                // through Log.ASR; they do not change q.
                if (q.MySelection is QueryDir)
                {
                    Log.ASR.DbgAssertFormat(oldInputNames.Count() == 1,
                        "[{0}] AD Query '{1}' has no query input", me.ToStringD(), q.MySelection.DisplayName);
                }
                if (oldInputNames.Count() == 0)
                {
                    Log.ASR.DbgAssertFormat(string.IsNullOrEmpty(q.RT_InputNames),
                        "[{0}] Query input decoding error (Query '{1}' on parameter '{2}'): '{3}' -> ''",
                        me.ToStringD(), q.MySelection.ToStringD(), q.DisplayName, q.RT_InputNames);
                }
                else
                {
                    string oldInputNamesS = String.Join(",", oldInputNames);
                    Log.ASR.DbgAssertFormat(q.RT_InputNames.Equals(oldInputNamesS),
                        "[{0}] Query input decoding error (Query '{1}' on parameter '{2}'): '{3}' -> '{4}'",
                        me.ToStringD(), q.MySelection.ToStringD(), q.DisplayName, q.RT_InputNames, oldInputNamesS);
                }
            }

            var inIDs = IDList.ToIDs(inParams);

            // Pairs the selection's input names with the given input IDs. The keys become the
            // comma-joined ValInputNames.
            var parIDs = ParamIDValues.FromLists(oldInputNames, inIDs);
            q.SetStrCollProp(ParamQueryRef.SchemaProperties.ValInputNames, parIDs.Keys, ",");
            // IDs are read back in key order, with NullID for names lacking an input. This keeps
            // the name and reference lists the same length, which the assertion below checks.
            var dbgIDs = parIDs.ExtractByNames(parIDs.Keys, WellKnownIDs.NullID);
            q.IDLIST_MyMMInputRefs = IDList.ToSerializedIDs(dbgIDs);

            if (q.MySelection != null)
            {
                if (!string.IsNullOrEmpty(q.ValInputNames))
                {
                    if (!string.IsNullOrEmpty(inref))
                    {
                        Log.ASR.DbgAssertFormat(!string.IsNullOrEmpty(q.IDLIST_MyMMInputRefs),
                            "[{0}] Invalid query input references '{1}' for Query '{2}' on parameter '{3}'!",
                            me.ToStringD(), inref, q.MySelection.ToStringD(), q.DisplayName);
                    }

                    if (inParams.Count() == 1)
                    {
                        Log.ASR.DbgAssertFormat(inref.Equals(q.IDLIST_MyMMInputRefs),
                            "[{0}] Invalid query input reference '{1}' for Query '{2}' on parameter '{3}'!",
                            me.ToStringD(), inref, q.MySelection.ToStringD(), q.DisplayName);
                    }
                }

                IEnumerable<string> names = StrHelper.StringToColl(q.ValInputNames);
                IEnumerable<string> ids = StrHelper.StringToColl(q.IDLIST_MyMMInputRefs);
                Log.ASR.DbgAssertFormat(names.Count() == ids.Count(),
                    "[{0}] Invalid query input reference encoding of '{1}' for Query '{2}' on parameter '{3}': names='{4}' refs='{5}'",
                    me.ToStringD(), inref, q.MySelection.ToStringD(), q.DisplayName, q.ValInputNames, q.IDLIST_MyMMInputRefs);
            }
            // Computed properties are refreshed after the selection and inputs are final.
            q.SetComputedProps();

            if (newQuery != null)
            {
                // Sent only for a newly resolved selection, never for one that was kept or
                // cleared.
                NotifySelectionUsed(newQuery);
            }
        }

        /// <summary>
        /// Replaces the action's target links with the given ID list by deleting stale links and
        /// adding missing ones. Returns false when both sets are empty.
        /// </summary>
        public bool ChangeActionTargets(RequestInfo reqInfo, ActionContext me, string IDLIST_Targets)
        {
            ASRuntime rt = new ASRuntime();
            var newTargets = _GetElementsByID<TargetItem>(IDLIST_Targets);

            // Every requested target must be public or share the action's parent owner; the error
            // text names the offending ones.
            if (!ModelHelper.PublicOrHaveParentOwner(newTargets, me))
            {
                _ThrowTeamDeniedReference("target", newTargets.DbgGetParentOwnerError(me));
            }

            var deletedTargets = _GetMNsToRemove(me, newTargets);
            var addedTargets = _GetTargetsToAdd(me, newTargets);
            if (deletedTargets.Count > 0)
            {
                // Target names are gathered only for the log message.
                var names = _GetTargetsToRemove(deletedTargets);
                Log.ASR.DebugFormat("{0}: Deleting {1} target references, to: {2}", me, deletedTargets.Count, names.DisplayList());
                GetCtx().DeleteEntities(deletedTargets);
            }
            if (addedTargets.Count > 0)
            {
                Log.ASR.DebugFormat("{0}: Adding {1} target references, to: {2}", me, addedTargets.Count, addedTargets.DisplayList());
                foreach (var targetRef in addedTargets)
                {
                    // Each added target gets its own published MNActionTarget link entity joining
                    // it to the action.
                    var mn = GetCtx().CreatePrivateEntity<MNActionTarget>();
                    mn.SetMyActionContext(me);
                    mn.SetMyTargetItem(targetRef);
                    mn.Publish();
                }
            }
            // For example, when the new list equals the current targets, nothing is added or
            // deleted, 0 + 0 = 0, and the method returns false without the info log.
            if (deletedTargets.Count + addedTargets.Count == 0)
            {
                return false;
            }
            Log.ASR.InfoFormat("{0} changed: {1} targets added, {2} deleted ('{3}', {4}).", me, addedTargets.Count, deletedTargets.Count, me.DisplayName, rt.Elapsed);
            return true;
        }

        public ScriptRef GetOpenActionScript(RequestInfo reqInfo, ActionContextItem me)
        {
            // A missing proxy script, or one that is not a ScriptRef, gives a not-found error.
            ScriptRef script = me.GetRT_MyScript() as ScriptRef;
            if (script == null)
            {
                CtrlHelper.ThrowNotFoundError(string.Format("Action '{0}' has no script (ScriptProxy({1}))", me.DisplayName, me.MyScriptProxy_ID));
            }
            return script;
        }

        /// <summary>
        /// Lists the script parameters that still need a value at run time. Parameters outside the
        /// chosen parameter set, or rejected by _IsOperatorParam for their current argument, are
        /// left out.
        /// </summary>
        public IEnumerable<ScriptParameter> GetOpenActionParams(RequestInfo ReqInfo, ActionContextItem me)
        {
            ASRuntime rt = new ASRuntime();
            var actParams = _GetVerifiedActionParams(me).ToList();
            if (actParams.Count == 0)
            {
                return actParams;
            }

            ActionContext action = me as ActionContext;
            var argsMgr = new ArgsManager(action.GetMyArguments().ToList(), GetCtx());
            ScriptParameter firstParam = actParams.FirstOrDefault();
            Log.ASR.DbgAssertFormat(firstParam != null, "ScriptParameter expected for: {0}", me.ToStringD());
            // The script is taken from the first parameter's spec, not from the action's proxy as
            // in _GetParameterSet.
            ScriptRef script = firstParam.GetMyScriptSpec() as ScriptRef;
            Log.ASR.DbgAssertFormat(script != null, "ScriptRef expected for: {0}", firstParam.ToStringD());

            // An end user whose action has no parameter set selected is held to the script's
            // default set. Other roles with no selection see every set.
            string ParameterSet = action.ParameterSetSelection.Trim();
            if (string.IsNullOrEmpty(ParameterSet) && ReqInfo.Roles.IsEndUserRole())
            {
                ParameterSet = _EnforceParameterSet(script);
            }

            var openParams = new List<ScriptParameter>();
            foreach (var param in actParams)
            {
                var argItem = argsMgr.Extract(param, false, false);
                if (_IsParamSetParam(ParameterSet, param) && _IsOperatorParam(param, argItem))
                {
                    openParams.Add(param);
                }
            }
            Log.ASR.InfoFormat("{0} will require {1} parameter values ('{2}', {3}).", me, openParams.Count, me.DisplayName, rt.Elapsed);

            return openParams;
        }

        /// <summary>
        /// Same role and set rules as GetOpenActionParams, but the filtering is left to ArgsHandler
        /// and the result is ParameterInfo items.
        /// </summary>
        public IEnumerable<ParameterInfo> GetParameterInfo(RequestInfo ReqInfo, ActionContextItem action)
        {
            ASRuntime rt = new ASRuntime();
            ActionContext me = action as ActionContext;
            if (me == null)
            {
                CtrlHelper.ThrowWebAPIError(string.Format("{0}='{1}' is not a valid ActionContext!", action, action.DisplayName));
            }

            var actParams = _GetVerifiedActionParams(me).ToList();
            if (actParams.Count == 0)
            {
                return new List<ParameterInfo>();
            }
            string ParameterSet = _GetParameterSet(me, ReqInfo.Roles.IsEndUserRole());
            ArgsHandler ah = new ArgsHandler(GetCtx(), me);
            var openParams = ah.ComputeOpenActionParameters(actParams, ParameterSet).ToList();
            Log.ASR.InfoFormat("{0} has {1} open parameters ('{2}', {3}).", me, openParams.Count, me.DisplayName, rt.Elapsed);

            return openParams;
        }

        /// <summary>
        /// For example, an end user with a blank selection on an action whose script has
        /// DefaultParamSet "A" gets "A". A non-end user gets the trimmed selection unchanged, even
        /// when it is empty.
        /// </summary>
        private string _GetParameterSet(ActionContext action, bool isEndUser)
        {
            string ParameterSet = action.ParameterSetSelection.Trim();
            if (isEndUser && string.IsNullOrEmpty(ParameterSet))
            {
                // ENDUSER: Enforcing a ParamSet.
                ScriptRef actionScript = action.GetRT_MyScript() as ScriptRef;
                if (actionScript != null)
                {
                    ParameterSet = _EnforceParameterSet(actionScript);
                }
            }

            return ParameterSet;
        }

        /// <summary>
        /// Tries in order: the trimmed DefaultParamSet, then the first entry of the
        /// newline-separated LIST_ParameterSets, then "".
        /// </summary>
        private string _EnforceParameterSet(ScriptRef script)
        {
            string defaultParamSet = script.DefaultParamSet.Trim();
            if (!string.IsNullOrEmpty(defaultParamSet))
            {
                return defaultParamSet; // Optimization: avoid parsing if default set already defined.
            }

            if (string.IsNullOrEmpty(script.LIST_ParameterSets.Trim()))
            {
                return "";
            }

            var paramSets = script.LIST_ParameterSets.DecompileParameterSet("\n").ToList();
            Log.ASR.DbgAssertFormat(paramSets.Count > 0, "Unexpected empty ParameterSet list from: {0}", script.LIST_ParameterSets);
            defaultParamSet = paramSets.FirstOrDefault();
            if (!string.IsNullOrEmpty(defaultParamSet))
            {
                return defaultParamSet;
            }

            return "";
        }

        /// <summary>
        /// Returns true when no set is chosen or the parameter has no set filter. Otherwise the
        /// parameter must be listed in the chosen set.
        /// </summary>
        private bool _IsParamSetParam(string paramSet, ScriptParameter param)
        {
            if (!string.IsNullOrEmpty(paramSet) && !string.IsNullOrEmpty(param.LIST_ParamSetFilter))
            {
                if (!paramSet.ParameterSetContains(param, ScriptParameter.SchemaProperties.LIST_ParamSetFilter, "\n"))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for a missing, Metered, Invalid or expired license, and true for anything
        /// else.
        /// </summary>
        private bool _IsStartActionLicensed()
        {
            var lic = _sys.GetCurrentLicense();
            if (lic == null || lic.LicenseType == LicenseTypes.Metered || lic.LicenseType == LicenseTypes.Invalid) return false;
            if (lic.Expired) return false;
            return true;
        }

        #endregion
    }

    #endregion BLLayer
}
