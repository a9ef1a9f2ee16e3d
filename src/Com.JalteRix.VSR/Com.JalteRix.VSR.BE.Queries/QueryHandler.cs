/*
 * Entry point for query execution and cache upkeep. The constructor reads the row cap and the
 * script timeout from the INI, builds the per-schema executors behind an ExecutorMux, and computes
 * props on all selections. GetQueryData serves cached results for non-realtime, non-test calls and
 * otherwise runs the query live. A periodic worker started by Start walks every selection, clears
 * the caches of realtime and choice selections and refreshes stale ones, postponing directory and
 * scripted queries during a startup window. The choice methods delegate to ChoiceHandler and copy
 * choice keys into the ValidateSet of script parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.Backend.Execution;

namespace Com.JalteRix.VSR.BE.Queries
{
  public class QueryHandler : ICacheRefresher, IChoiceFactory, ParamChoices
  {
    readonly private int _QUERYMAXCOUNT_;
    readonly private ExecutorMux _Mux;
    readonly private CacheExecutor _Cache;
    readonly private EntityContext _Ctx;
    readonly private ChoiceHandler _ChoiceHandler;      // Knows about file handling, can update ASR Lists
    readonly private ServiceEventLogger _Eventlogger;

    /// <summary>
    /// Holds the end of the startup window, not the start time; before Start runs it is
    /// DateTime.MinValue, so no window applies.
    /// </summary>
    private DateTime _started;

    public QueryHandler(AppEnv env, EntityContext ctx, CredBucketMulti cred, IRunner runner, ServiceEventLogger eventlogger = null)
    {
      _Ctx = ctx;
      _Eventlogger = eventlogger;
      // This cap applies both to interactive calls and to scheduled cache refreshes.
      _QUERYMAXCOUNT_ = (int)env.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.QueryMaxCount, AppStrings.QueryMaxCountDefault);
      var queryMaxsecs = (int)env.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.QueryMaxSecs, AppStrings.QueryMaxSecsDefault);
      // Created before the executors are registered, because ChoiceExecutor wraps it.
      _ChoiceHandler = new ChoiceHandler(env, this, eventlogger);

      // Register executors per ISelection subtype
      var executors = new Dictionary<EntitySchema, IQueryExecutor>();
      executors.Add(SelectionList.Schema, new ListExecutor());
      executors.Add(SelectionChoice.Schema, new ChoiceExecutor(_ChoiceHandler));
      executors.Add(QueryScripted.Schema, new ScriptedExecutor(runner, queryMaxsecs));
      var addom = new ADExecutor(cred);
      executors.Add(QueryDir.Schema, addom);
      _Mux = new ExecutorMux(executors, eventlogger);

      _Cache = new CacheExecutor();

      _Initialize();
    }

    public void Start(PMWorkerFactory workerFactory, int msInterval)
    {
      // Example: with msInterval 30000 the window is 300000 ms, five minutes, during which refresh
      // cycles skip directory and scripted queries.
      _started = DateTime.UtcNow + TimeSpan.FromMilliseconds(10 * msInterval);      // Delay tasks at service startup
      workerFactory.StartNewPeriodic(this._RefreshCallback, "QueryScheduler", msInterval);
    }

    public QueryResult GetQueryData(RequestInfo reqInfo, ActionContextItem action, ISelection sel, string filter, ParamStringValues inputdata, bool verbose = false)
    {
      // A default CancellationToken never signals, so interactive queries are not cancellable from
      // here.
      var cancel = new CancellationToken();
      // A null action marks a test run, which neither flags the cache nor reads from it.
      var test = action == null;
      reqInfo.Source = test ? ExecutionSource.Test : ExecutionSource.Interactive;
      var qc = new QueryContext().SetInteractive(true).SetRequestInfo(reqInfo).SetOriginatingAction(action).SetVerbose(verbose).SetTest(test);

      if (!test)
        this.NotifyQueryChanged(sel);

      QueryResult result = null;
      // The cache is used only for non-realtime, non-test selections already marked cached; all
      // others run through the mux live.
      if (!sel.Realtime && !test && sel.RT_Cached)
        result = _Cache.GetQueryData(sel, _QUERYMAXCOUNT_, filter, inputdata, qc, cancel);
      else
        result = _Mux.GetQueryData(sel, _QUERYMAXCOUNT_, filter, inputdata, qc, cancel);

      return result;
    }

    public void NotifyQueryChanged(ISelection sel, bool force = false)
    {
      // Forcing always clears the error, recomputes props and marks the cache dirty.
      if (force)
      {
        sel.RT_LastErrorMsg = "";
        sel.SetComputedProps();
        sel.RT_CacheDirty = true;
      }
      else if (!sel.Realtime && !sel.RT_CacheDirty && !(sel is SelectionList))
      {
        var doit = false;
        if (!string.IsNullOrEmpty(sel.RT_LastErrorMsg))
          doit = true;
        else if (sel.CacheIntervalMins == 0)
          doit = true;

        if (doit && ((DateTime.UtcNow - sel.RT_CacheRefreshed) > TimeSpan.FromMinutes(1)))
          sel.RT_CacheDirty = true;
      }
    }

    SelectionChoice _toEntity(string officialName)
    {
      // Matches the choice name ignoring case and takes the first hit.
      return _Ctx.GetEntities<SelectionChoice>(false).Where(s => s.ChoiceName.Equals(officialName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
    }

    public SelectionChoice GrantChoice(string officialName, string info)
    {
      var ret = _toEntity(officialName);
      // An unknown name yields a non-interactive choice named and displayed by the official name.
      if (ret == null)
      {
        ret = _Ctx.CreatePrivateEntity<SelectionChoice>();    // Will NOT be resynced to DB!!!
        ret.ChoiceName = officialName;
        ret.DisplayName = officialName;
        ret.Comment = info;
        ret.Interactive = false;
        ret.Publish(null, false);
      }

      ret.RT_IsBuiltIn = true;
      if (!string.IsNullOrEmpty(info))
      {
        // Each info is appended as its own line, so RT_SourceInfo accumulates across calls until
        // SyncASRChoiceRefs clears it.
        if (!info.EndsWith("\n"))
          info += "\n";

        ret.RT_SourceInfo += info;
      }

      return ret;
    }

    public void SetChoice(string choicename, IEnumerable<string> values, IEnumerable<string> displays)
    {
      var chc = _ChoiceHandler.SetChoice(choicename, values, displays);
      // Forced, so the cache is dirtied whatever its current state.
      this.NotifyQueryChanged(chc, true);
    }

    public int SyncASRChoiceRefs(bool startup = false)
    {
      // Cleanup info attached to known choices before updating
      foreach (var chc in _Ctx.GetEntities<SelectionChoice>(false))      // includes deleted ones...
        chc.RT_SourceInfo = "";

      // Runs after the clearing, so the source info reflects only this sync.
      _ChoiceHandler.LoadChoiceFiles(startup);

      // A deferred query: it is enumerated again by Count() at the end.
      var choiceparams = _Ctx.GetEntities<ScriptParameter>(false).Where(p => !string.IsNullOrEmpty(p.ASRChoiceRef));
      var sep = ModelHelper.GetStrCollSeparator(ISelection.SchemaProperties.RT_CachedKeySet, "\n");      // The list stores multiple entries with this nonprintable char separator
      // This assignment replaces the previous one, so keys are joined with the ValidateSet
      // separator.
      sep = ModelHelper.GetStrCollSeparator(ScriptParameter.SchemaProperties.ValidateSet, "\n");      // The list stores multiple entries with this nonprintable char separator
      var evaluated = new Dictionary<SelectionChoice, string>();
      foreach (var parChoice in choiceparams)
      {
        var choicename = parChoice.ASRChoiceRef;
        var scriptname = parChoice.MyScriptSpec.FQScriptName;
        var chlogsource = string.Format("'#ASR Parameter:{0} Type:Choice({1})' in {2}", parChoice.Name, choicename, scriptname);
        var choice = _ChoiceHandler.GrantChoice(choicename, chlogsource);
        var validset = "";
        var emptyreason = "";
        if (evaluated.ContainsKey(choice))
          validset = evaluated[choice];      // Expensive part is to get values from entities, thus evaluate a Choice once only...
        else
        {
          try
          {
            IEnumerable<string> chkeys, chdisplays;
            _ChoiceHandler.GetChoice(choice, out chkeys, out chdisplays);
            // Set after a successful call, so it explains an empty result; an exception replaces
            // it with the error text and leaves validset empty.
            emptyreason = "File missing or empty";
            validset = chkeys.CollToString(sep, false, ',', '.');
          }
          catch (Exception x)
          {
            emptyreason = Log.GetInnerExceptionsString(x, "Error");
            Log.ASR.Warn(x, chlogsource);
          }

          // Failures are cached as empty too, and later parameters that reuse a cached entry log
          // an empty reason.
          evaluated[choice] = validset;
        }

        // An empty value from a failed or empty choice is written as well, overwriting any earlier
        // set.
        parChoice.ValidateSet = validset;           // Shadow the ASRChoiceRef value with the real one, recalced at startup or sync
        if (string.IsNullOrEmpty(validset))
        {
          Log.ASR.WarnFormat("Choice {0} empty for script: {1}, parameter '{2}' ({3})", choice.ChoiceName, scriptname, parChoice.DisplayName, emptyreason);
          if (_Eventlogger != null)
            _Eventlogger.WQueryChoiceMissing(chlogsource, emptyreason);
        }
      }

      // Counts the parameters with a non-empty ASRChoiceRef, whether or not their choice was
      // empty.
      return choiceparams.Count();
    }

    private void _Initialize()
    {
      var all = _Ctx.GetEntities<ISelection>(false);

      foreach (var sel in all)
        sel.SetComputedProps();
    }

    private void _RefreshCallback(WorkerTaskBase task, object obj)
    {
      // True until the window set by Start has passed.
      var startup = _started > DateTime.UtcNow;     // Did the service just start?
      var queryies_delayed = 0;
      foreach (var sel in _Ctx.GetEntities<ISelection>(false))
      {
        // Cancellation is checked only between selections; a running refresh receives the token
        // itself.
        if (task.CancelToken.IsCancellationRequested)
          break;

        // Realtime and choice selections have their cache cleared on every cycle instead of being
        // refreshed.
        if (sel.Realtime)
          _Cache.Cache_Clear(sel);
        else if (sel is SelectionChoice)
          _Cache.Cache_Clear(sel);
        else if (_RefreshNow(sel))
        {
          // AD is time consuming expecially at startup, and other scripted ones too
          if (startup && (sel is QueryDir || sel is QueryScripted))
          {
            queryies_delayed += 1;
            continue;               // Do not process query at startup
          }

          _RefreshQueryCache(sel, task.CancelToken);
        }
      }
      // Logged on every cycle inside the window, even when the count is zero.
      if (startup)  // Logging here otherwise one will miss the results...
        Log.ASR.WarnFormat("{0} initial Query executions delayed...", queryies_delayed);
    }

    private bool _RefreshNow(ISelection sel)
    {
      // Uncached or dirty selections always refresh, lists included; after that, lists never
      // refresh on schedule, and neither do selections with interval 0.
      if (!sel.RT_Cached)
        return true;

      if (sel.RT_CacheDirty)
        return true;

      if (sel is SelectionList)         // SelectionList is updated on demand
        return false;

      if (sel.CacheIntervalMins == 0)
        return false;

      var timespan = TimeSpan.FromMinutes(sel.CacheIntervalMins);

      // Example: an interval of 15 minutes with a refresh 20 minutes ago returns true.
      return (sel.RT_CacheRefreshed + timespan) < DateTime.UtcNow;
    }

    private void _RefreshQueryCache(ISelection sel, CancellationToken cancelToken)
    {
      Log.ASR.DbgAssertFormat(!sel.Realtime, "_RefreshQueryCache: Unexpected Cache refresh for runtime query {0}", sel.ToStringD());
      var filter = "";
      // Scheduled refreshes run as the scheduler owner, with no filter and null input data, so up
      // to the row cap is fetched.
      var ri = new RequestInfo(AppStrings.SCHEDULER_OWNER, true, null, "");
      ri.Source = ExecutionSource.Iteration;
      var qc = new QueryContext().SetInteractive(false).SetRequestInfo(ri).SetVerbose(sel.Verbose);
      var res = _Mux.GetQueryData(sel, _QUERYMAXCOUNT_, filter, null, qc, cancelToken);
      // Error results never reach Cache_Store; Cache_StoreUnsuccessful is called instead.
      if (res.HasError)
      {
        Log.ASR.WarnFormat("Cache refresh for {0} failed.", sel);
        _Cache.Cache_StoreUnsuccessful(sel);
        return;
      }

      _Cache.Cache_Store(sel, res);
    }
  }
}
