/*
 * Decides which script parameters are offered when running an action by combining the script's
 * parameter definitions with the values already stored on the action. Each public method reads the
 * action's stored arguments and runs the same filter. That filter keeps a parameter only if it
 * belongs to the requested parameter set and is operator-facing. The entry points differ only in
 * what they return: the kept parameters, ParameterInfo copies carrying the action's delegation and
 * parameter-set settings, or the stored values of the kept parameters.
 */
namespace Com.JalteRix.VSR.SCR.BLServices {
    using Com.JalteRix.Util.Entities.Framework;
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.VSR.Base.ModelData;
    using Com.JalteRix.VSR.Base.Services;
    using System;
    using System.Linq;
    using System.Collections.Generic;

    // Logic for computing the list of actions and parameters to be shown for running a container
    internal class ArgsHandler {

        private EntityContext _ctx;
        private ActionContext _action;
        /// <summary>
        /// Filled only when _ComputeActionParams runs with extend set, which only
        /// ComputeOpenActionParameters does.
        /// </summary>
        private List<ParameterInfo> _args;

        public ArgsHandler(EntityContext ctx, ActionContext action) {
            _ctx = ctx;
            _action = action;
            _args = new List<ParameterInfo>();
        }

        /// <summary>
        /// Computes the script parameters dialog
        /// </summary>
        /// <param name="scriptparameters"></param>
        /// <returns></returns>
        public IEnumerable<ScriptParameter> ComputeOpenScriptParameters(List<ScriptParameter> scriptparameters, string paramSet) {
            var existingArgs = _action.GetMyArguments().ToList();
            return _ComputeActionParams(scriptparameters, existingArgs, paramSet);
        }

        /// <summary>
        /// Computes the action parameters dialog
        /// </summary>
        /// <param name="scriptparameters"></param>
        /// <returns></returns>
        public IEnumerable<ParameterInfo> ComputeOpenActionParameters(List<ScriptParameter> scriptparameters, string paramSet) {
            var existingArgs = _action.GetMyArguments().ToList();
            // The filtered list is discarded here; the result is the side list _args built during
            // the same pass.
            _ComputeActionParams(scriptparameters, existingArgs, paramSet, extend: true);
            return _args;
        }

        /// <summary>
        /// Computes the action values dialog.
        /// </summary>
        /// <param name="scriptparameters"></param>
        /// <returns></returns>
        public IEnumerable<ParamValueItem> ComputeOpenActionValues(List<ScriptParameter> scriptparameters, string paramSet) {
            var existingArgs = _action.GetMyArguments().ToList();
            var magParams = _ComputeActionParams(scriptparameters, existingArgs.ToList(), paramSet, extend: false);
            // A stored value is returned only if its MyParamProxy_ID equals that of a kept
            // parameter, so values of out-of-set, credential or HideOnRun parameters drop out.
            var idlist = magParams.Select(p => p.MyParamProxy_ID);
            var vals = existingArgs.Where(arg => idlist.Contains(arg.MyParamProxy_ID)).ToList();
            return vals;
        }

        private IEnumerable<ScriptParameter> _ComputeActionParams(List<ScriptParameter> scriptparameters, List<ParamValueItem> existingArgs, string paramSet, bool extend = false) {
            // An empty definition list is returned as the same instance, and no ArgsManager is
            // built.
            if (scriptparameters.Count==0) {
                return scriptparameters;
            }
            var paramsMgr = new ArgsManager(existingArgs, _ctx);
            var lst = new List<ScriptParameter>();
            foreach (var param in scriptparameters) {
                // The stored value found for this definition decides visibility in
                // _IsOperatorParam, where a null result counts as visible.
                var val = paramsMgr.Extract(param, false, false);
                if (_IsParamSetParam(paramSet, param)) {
                    if (_IsOperatorParam(param, val)) {
                        lst.Add(param);
                        if (extend) {
                            // The action's DelegateRequireReason and ParameterSetSelection are
                            // stamped on each ParameterInfo built from the definition.
                            var pi = param.ExtendToZombie<ParameterInfo>();
                            pi.DelegateRequireReason = _action.DelegateRequireReason;
                            pi.ParameterSetSelection = _action.ParameterSetSelection;
                            _args.Add(pi);
                        }
                    }
                }
            }
            return lst;
        }

        private static bool _IsParamSetParam(string paramSet, ScriptParameter param) {
            // A parameter is excluded only when all three conditions hold: a set was requested,
            // the parameter has a set filter, and that filter does not contain the set. For
            // example, an empty paramSet or an empty LIST_ParamSetFilter keeps the parameter
            // regardless.
            if (!string.IsNullOrEmpty(paramSet) &&
                !string.IsNullOrEmpty(param.LIST_ParamSetFilter) &&
                !ModelHelper.ParameterSetContains(paramSet, param, ScriptParameter.SchemaProperties.LIST_ParamSetFilter)
            ) {
                return false;
            }
            return true;
        }

        private static bool _IsOperatorParam(ScriptParameter param, ParamValueItem val) {
            // Output data references are rejected from the definition alone, before any value is
            // looked at, so they stay hidden even when no value is stored.
            if (param!=null && param.ParamType == ParamType.OutDataRef) {
                return false; 
            }
            if (val is ParamCredentialRef) {
                return false;
            }
            // If there's no val it's always OpPara
            if (val == null) {
                return true;
            }
            // A stored value that is not a credential reference is shown unless its HideOnRun flag
            // is set.
            if (!val.HideOnRun) {
                return true;
            }
            return false;
        }

    }

}
