/*
 * Runs a scripted query as a script job and turns the job's output into a QueryResult.
 * GetQueryData first refuses scheduled runs when the runner's queue is over capacity. It then
 * builds ActionParams under a selection lock through _GetActionParams, which resolves the script,
 * merges stored, credential and caller inputs, checks mandatory parameters and picks a target. The
 * job is started on the shared IRunner and polled by _WaitForResults until it stops, times out or
 * the token is cancelled. Its result lists are then filtered by _ExtractResults. Every refusal and
 * cancellation goes through _ThrowCancelledError, which counts the error and throws.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using System;
using System.Linq;
using System.Threading;

using static Com.JalteRix.VSR.Base.PerfMonAndEvents.PerfMon;

namespace Com.JalteRix.VSR.BE.Queries
{
    /// <summary>
    /// Instance state is set only in the constructor, so one executor uses the same runner and time
    /// limit for every query it runs.
    /// </summary>
    internal class ScriptedExecutor : IQueryExecutor
    {
        private IRunner _Runner;
        /// <summary>
        /// Maximum run time in seconds; it becomes the job's TimeoutSecs and the polling budget in
        /// _WaitForResults.
        /// </summary>
        private int _SCRIPTEDQUERYMAXTIME_;

        public ScriptedExecutor(IRunner runner, int maxtime)
        {
            this._Runner = runner;
            this._SCRIPTEDQUERYMAXTIME_ = maxtime;
        }

        public override QueryResult GetQueryData(ISelection sel, int maxcount, string filter,
            ParamStringValues inputdata, QueryContext qc, CancellationToken cancelToken)
        {
            var query = sel as QueryScripted;

            // CanEnqueueJob is treated as a fill percentage: scheduled queries are rejected only
            // above 100, and interactive ones always go ahead.
            var rqueue = this._Runner.CanEnqueueJob();
            if(!qc.GetInteractive() && 100 < rqueue)
            {
                var cancelmsg = $"Query refresh: Script execution pipeline is full ({rqueue}%)";
                _ThrowCancelledError(query.ToStringD(), cancelmsg);
            }

            using(new PerfmonDoneHelper(SCRScripting.ScriptQueries, SCRScripting.ScriptQueryInteractivePerc, qc.GetInteractive()))
            {
                var action = qc.GetOriginatingAction();
                ActionParams actparams;
                // Only parameter building runs under the named selection lock; the job is started
                // after the lock is released.
                using(LockerFactory.GetSelectionLocker("QueryScriptedExecution", 1, 5))
                {
                    actparams = _GetActionParams(query, inputdata, qc);
                }

                // The runner options get the bare reason, while the form prefixed with the query
                // name goes into the job comment, the logs and any error messages.
                var reason = IQueryExecutor.MakeQueryReason(qc);
                var options = RunOptionsHelper.Create(actparams.Action.ParameterSetSelection, reason);
                reason = "Query '" + sel.DisplayName + "' execution: " + reason;

                var flags = (int[])null;
                // Interactive flags start from null; setQueryExec then marks whichever flag set
                // was built as a query execution.
                if(qc.GetInteractive())
                    flags = RunFlagsHelper.InitFlagsInteractive(flags);
                else
                    flags = RunFlagsHelper.InitFlagsScheduled();
                flags = RunFlagsHelper.setQueryExec(flags);

                // Both branches yield the configured maximum, so interactive and scheduled runs
                // share one limit.
                var maxSecs = qc.GetInteractive() ? this._SCRIPTEDQUERYMAXTIME_ : 1 * this._SCRIPTEDQUERYMAXTIME_;
                actparams.Action.TimeoutSecs = maxSecs;
                actparams.Action.Comment = reason;
                // Checked before the job starts, so no job is launched once shutdown has begun.
                if(cancelToken.IsCancellationRequested)
                {
                    _ThrowCancelledError(reason, "Shutting down");
                }

                using(var running = new PerfmonResourceHelper(SCRScripting.ScriptQueryRunning, null, null, null))
                {
                    var job = this._Runner.RunJob(actparams, options, flags, action, query);
                    var jres = this._WaitForResults(query, job, reason, maxSecs, cancelToken);
                    // _WaitForResults checks the token only between polls, so a shutdown that
                    // starts after its last check is caught here before any results are used.
                    if(cancelToken.IsCancellationRequested)
                    {
                        _ThrowCancelledError(reason, "Shutting down");
                    }

                    int size;
                    QueryResult res;
                    if(jres)
                    {
                        res = _ExtractResults(query, maxcount, filter, job, out size);
                    }
                    else
                    {
                        // On timeout the job is cancelled through the runner and an error result
                        // is returned instead of an exception, so the caller still receives a
                        // QueryResult.
                        var cancelmsg = $"Query timeout - {reason} ({maxSecs} sec)";
                        Log.ASR.WarnFormat("[{0}/{1}] {2}! Cancelling job...", sel, job, cancelmsg);
                        this._Runner.CancelJob(actparams.ReqInfo, job, cancelmsg);

                        size = 0;
                        res = QueryResult.CreateWithError(
                            $"Query execution timeout ({maxSecs} sec)"
                            );
                    }
                    // Script errors and timeouts both land here and raise the same error counter
                    // that _ThrowCancelledError raises.
                    if (res.HasError)
                    {
                        Log.ASR.InfoFormat("[{0}/{1}] Error: {2} ({3}).", sel, job, res.ErrorMsg, running.Elapsed);
                        SCRScripting.ScriptQueryErrors.Inc();
                    }
                    else
                    {
                        Log.ASR.InfoFormat("[{0}/{1}] {2} results ({3} Bytes, {4}).", sel, job, res.Count, size, running.Elapsed);
                    }
                    return res;
                }
            }

        }

        /// <summary>
        /// Counts the failure, logs it and throws a plain Exception whose message ends in "Skipping
        /// query execution"; name appears only in the log line.
        /// </summary>
        private static void _ThrowCancelledError(string name, string error)
        {
            SCRScripting.ScriptQueryErrors.Inc();
            var fullerror = error + "! Skipping query execution";
            Log.ASR.WarnFormat("{0}: {1} - Throwing...", fullerror, name);
            throw new Exception(fullerror);
        }

        /// <summary>
        /// Builds parameters for one job against exactly one target. Inputs are layered into a
        /// single ParamStringValues in this order: the query's stored name and value lists, then
        /// credential keys, then the caller's inputdata.
        /// </summary>
        private ActionParams _GetActionParams(
            QueryScripted query, ParamStringValues inputdata, QueryContext qc)
        {
            var ctx = query.GetContext();

            var proxy = query.MyScriptProxy;
            var script = _GetScript(proxy);

            // A missing proxy and a proxy without a script both reach this point as null; the
            // message falls back to a debug string of the stored proxy ID.
            if(script == null)
            {
                var proxyname = proxy?.DisplayName ?? BaseEntity.DbgString<ScriptProxy>(query.MyScriptProxy_ID);
                _ThrowCancelledError(query.ToStringD(), $"Missing Query script '{proxyname}'");
            }

            var paras = script.GetMyScriptParameters().ToList();
            var names = ParamValues<ScriptParameter>.FromValues(paras, para => para.DisplayName);
            // Input names come from ValInputNames when it has text, otherwise from RT_InputNames;
            // they pair by position with the newline-separated ValParamInputs values.
            var inputnames = !string.IsNullOrEmpty(query.ValInputNames)
                ? ModelHelper.GetStrCollProp(query, SelectionQuery.SchemaProperties.ValInputNames, ",")
                : ModelHelper.GetStrCollProp(query, ISelection.SchemaProperties.RT_InputNames, ",");
            var inputparams = ModelHelper.GetStrCollProp(query, SelectionQuery.SchemaProperties.ValParamInputs, "\n").ToArray();

            var values = ParamStringValues.FromLists(inputnames, inputparams);
            if(!string.IsNullOrEmpty(query.IDLIST_MyMMCredsInputs))
            {
                // Credential IDs pair by position with the same input names, so each ID belongs to
                // the input name at its index.
                var credrefs = IDList.ToIDs(query.IDLIST_MyMMCredsInputs, ',');
                var ids = ParamIDValues.FromLists(inputnames, credrefs);
                if(0 < ids.Count)
                {
                    var vals = this._PrepareCredsInputs(ctx, query, names, ids);
                    values.FillFromOther(vals);
                }
            }
            if(inputdata != null)
            {
                values.FillFromOther(inputdata);
            }

            var paranames = paras.Select((ScriptParameter p) => { return p.Name; }).ToArray();
            var paradisplaynames = paras.Select((ScriptParameter p) => { return p.DisplayName; }).ToArray();

            // Values are picked by the parameters' display names, while paranames passes their
            // internal names to the job.
            var inputs = values.ExtractByNames(paradisplaynames);
            // The check reads the merged values, so an empty string counts as missing, and the
            // first missing mandatory parameter aborts the query.
            foreach(var p in paras.Where(p => p.IsMandatory))
            {
                if(string.IsNullOrEmpty(values.ExtractByName(p.DisplayName)))
                {
                    var err = $"Missing mandatory Query input '{p.DisplayName}'";
                    _ThrowCancelledError(query.ToStringD(), err);
                }
            }

            var dummy = _CreateActionDummy(ctx, query, qc.GetRequestInfo().Owner);

            TargetItem target = null;
            // With DynamicTarget set, the target is the originating action's first target;
            // otherwise it is the query's fixed target. A null in either case falls back to the
            // local execution target, so targets always holds one item.
            if (query.DynamicTarget)
            {
                target = _GetActionTarget(query, qc.GetOriginatingAction() as ActionContext);
            } else
            {
                target = query.MyTargetItem;
            }
            if (target == null) {
                target = WellKnownIDs.GetLocalExecutionTarget(ctx);
            }
            var targets = new[] {target };

            var actparams = new ActionParams(qc.GetRequestInfo(), dummy, qc.GetVerbose(), targets, inputs, null, paranames);
            // Only parameter names are logged, shortened to a brief list, or "-" when the script
            // takes none; input values are never written to the log.
            var inputstring = (0 < paranames.Length ? StrHelper.TruncateListToShortString(paranames, 100, ",", "...", 3) : "-");
            Log.ASR.InfoFormat("[{0}] Script '{1}' on {2} with input: {3}", 
                query, script.FQScriptName, target.ToStringD(), inputstring);

            return actparams;
        }

        /// <summary>
        /// Maps input names to credential keys. A name is skipped when its ID is NullID, when
        /// DbgAssertFormat yields false, or when the parameter is not of type UserCredentials. The
        /// value set is the credential's CredManKey, not its ID.
        /// </summary>
        private ParamStringValues _PrepareCredsInputs(
            EntityContext ctx, QueryScripted query, ParamValues<ScriptParameter> paras, ParamIDValues credrefs)
        {
            var inputs = new ParamStringValues(false);
            foreach (var name in credrefs.Keys)
            {
                var id = credrefs.ExtractByName(name, WellKnownIDs.NullID);
                if (id != WellKnownIDs.NullID)
                {
                    var para = paras.ExtractByName(name);
                    if (Log.ASR.DbgAssertFormat(para != null,
                        "[{0}] Invalid query input name '{1}' - no such ScriptParameter!",
                        query.ToStringD(), name)
                        && para.ParamType == ParamType.UserCredentials)
                    {
                        var cred = ctx.GetEntity<UserCredentials>(id);
                        if (Log.ASR.DbgAssertFormat(cred != null,
                            "[{0}] Invalid query input UserCredentials ID '{1}' - no such UserCredentials!",
                            query.ToStringD(), id)
                            )
                        {
                            inputs.Set(name, cred.CredManKey);
                        }
                    }
                }
            }
            return inputs;
        }

        /// <summary>
        /// Returns null rather than throwing when there is no action or the action has no target;
        /// the caller then uses the local execution target.
        /// </summary>
        private static TargetItem _GetActionTarget(QueryScripted query, ActionContext origaction)
        {
            if (origaction == null)
            {
                Log.ASR.WarnFormat("[{0}] Dynamic target: Action missing, use local target.", query);
                return null;
            }
            var target = origaction.MyTargets.FirstOrDefault();
            if (target == null)
            {
                Log.ASR.WarnFormat("[{0}] Dynamic target: Action target missing, use local target.", query);
            }
            return target;
        }

        private static ScriptRef _GetScript(ScriptProxy proxy)
        {
            if (proxy == null)
                return null;

            return proxy.MyScript;
        }

        /// <summary>
        /// Builds a private ActionContext for the job to run as. It carries the query's name, its
        /// tags plus the query tag, the owner, the script proxy and the profile proxies, with
        /// Insensitive set and Verbose taken from the query.
        /// </summary>
        private ActionContext _CreateActionDummy(EntityContext ctx, QueryScripted query, string owner)
        {
            var dummy = ctx.CreatePrivateEntity<ActionContext>();
            dummy.DisplayName = query.DisplayName;

            var tags = ModelHelper.AddTag(query.IDLIST_Tags, WellKnownIDs.ID_TAG_QUERY, ctx);
            dummy.IDLIST_Tags = IDList.ToSerializedIDs(tags);
            dummy.RT_LIST_TagNames = ModelHelper.ToTagNames(tags);

            dummy.Owner = owner;
            ModelHelper.TransferOwner(query, dummy, ctx);

            dummy.MyScriptProxy_ID = query.MyScriptProxy_ID;
            dummy.RT_ScriptName = query.RT_ScriptName;
            dummy.IDLIST_MyMMProfileScriptProxies = query.IDLIST_MyMMProfileScriptProxies;

            dummy.Insensitive = true;
            dummy.Verbose = query.Verbose;
            return dummy;
        }

        private bool _WaitForResults(QueryScripted query, JobControl job, string reason, int maxSecs, CancellationToken cancelToken)
        {
            // Queries whose last response took under 10000 ms are polled ten times a second,
            // others once a second. For example, maxSecs 60 gives 600 polls of 100 ms or 60 polls
            // of 1000 ms; both cover about 60 seconds.
            var everySec = (query.RT_LastResponseTimeMS < 10000 ? 10 : 1);
            int waits = maxSecs * everySec;
            while (0 < waits)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    _ThrowCancelledError(reason, "Shutting down");
                }

                // Returns true as soon as the job stops running, whether it succeeded or failed;
                // _ExtractResults tells the two apart.
                if(!job.Running)
                {
                    Log.ASR.InfoFormat("[{0}/{1}] Finished: {2}", query, job, reason);
                    return true;
                }

                // True when waits is a multiple of 10, which is once a second at ten polls per
                // second and once every ten seconds at one poll per second; waits / everySec is
                // the seconds left.
                if (waits / 10 * 10 == waits)
                {
                    Log.ASR.InfoFormat("[{0}/{1}] Waiting for another {2} seconds...", query, job, waits / everySec);
                }
                --waits;
                Thread.Sleep(1000 / everySec);
            }
            return false;
        }

        private QueryResult _ExtractResults(QueryScripted query, int maxcount, string filter, JobControl job, out int size)
        {
            var res = job.RT_OutResultList;
            var res2 = job.RT_OutResultList2;
            // The result lists are cleared on the job once they have been read into locals.
            job.RT_OutResultList = string.Empty;
            job.RT_OutResultList2 = string.Empty;

            QueryResult qres;
            JobControl full = _Runner.ToDetailed(job);
            // On error the message is OutResultMessage from the detailed job, or OutErrorString
            // when that is empty; size is then the message length.
            if(job.IsError)
            {
                var err = full.OutResultMessage;
                if(string.IsNullOrEmpty(err))
                {
                    err = full.OutErrorString;
                }
                size = err.Length;
                qres = QueryResult.CreateWithError(err);
            }
            else
            {
                size = res.Length + res2.Length;
                qres = IQueryExecutor._FilterFromStringProps(
                    res, res2, 
                    ModelHelper.GetStrCollSeparator(JobControl.SchemaProperties.RT_OutResultList, "\n"),
                    maxcount, filter, query.FilterWithCase, query.FilterWithKeys);
            }
            // The detailed job's report is attached in both cases, and its length is added to the
            // size that GetQueryData logs.
            qres.InteractiveReport = full.OutReportString;
            size += qres.InteractiveReport.Length;
            return qres;
        }
    }
}
