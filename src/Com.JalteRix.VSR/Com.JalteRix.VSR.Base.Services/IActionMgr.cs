/*
 * Declares the operations on actions: creation and change notifications, parameter and target
 * edits, reading values and open parameters, and query inputs and results. It also declares
 * several ways to start or cancel runs, each yielding JobControl results, and lookup by name. Most
 * calls carry a RequestInfo describing the request.
 */
using System.Collections.Generic;

using Com.JalteRix.Util.Machine;
using Com.JalteRix.Util.Timing;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.Base.Services
{
    public interface IActionMgr
    {
        void NotifyActionChanged(ActionContextItem action);

        void NotifyActionDeleted(ActionContextItem action);

        ActionContextItem CreateAction(RequestInfo ReqInfo, string Title, long OwnerID, string Comment, long ScriptID, string IDLIST_Tags);

        IEnumerable<EntityInfo> GetUsedBy(RequestInfo reqInfo, ActionContext entity);

        /// <summary>
        /// Parameter settings arrive as five separate arrays rather than as one record per
        /// parameter.
        /// </summary>
        bool ChangeActionParams(RequestInfo ReqInfo, ActionContext me, long[] ScriptParameters, string[] Values, bool[] Hides, string[] Hints, string[] InputRefs);

        bool ChangeActionTargets(RequestInfo ReqInfo, ActionContext me, string IDLIST_Targets);

        IEnumerable<ParamValueItem> GetAllActionValues(RequestInfo reqInfo, ActionContextItem me);

        /// <summary>
        /// Unlike the other start methods, this one takes no RequestInfo; targets come as one
        /// string and parameters as an ActionParams.
        /// </summary>
        IEnumerable<JobControl> StartAction(ActionContextItem me, ActionParams parms, string tids, string[] Options, int[] runFlags);

        IEnumerable<JobControl> CancelAction(RequestInfo reqInfo, ActionContextItem me);

        ScriptRef GetOpenActionScript(RequestInfo reqInfo, ActionContextItem me);

        IEnumerable<ScriptParameter> GetOpenActionParams(RequestInfo reqInfo, ActionContextItem me);

        IEnumerable<ParamValueItem> GetOpenActionValues(RequestInfo reqInfo, ActionContextItem me);

        ParamStringValues GetActionQueryInput(RequestInfo reqInfo, ActionContextItem me, ParamQueryRef queryref, string[] inputs, string[] names);

        QueryResult UNSYNC_GetActionQueryValues(RequestInfo reqInfo, ActionContextItem me, ISelection sel, string filter, ParamStringValues dynInputs);

        IEnumerable<JobControl> StartActionSimple(RequestInfo reqInfo, ActionContextItem me, bool Verbose, string[] Values, long[] ScriptParameters, string[] Options, int[] runFlags);

        /// <summary>
        /// Targets and parameters are identified by name here, where StartActionSimple takes
        /// numeric parameter references.
        /// </summary>
        IEnumerable<JobControl> StartASRAction(RequestInfo reqInfo, ActionContextItem me, string[] TargetNames, string[] ParamValues, string[] ParamNames, string[] Options, int[] runFlags);

        IEnumerable<ParameterInfo> GetParameterInfo(RequestInfo reqInfo, ActionContextItem action);

        ActionContextItem NameToAction(string name);
    }
}
