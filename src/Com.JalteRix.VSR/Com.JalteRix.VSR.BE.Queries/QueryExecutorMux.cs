/*
 * Sends each query to the executor registered for its schema and records timing and error state on
 * the selection. GetQueryData wraps _Execute in a runtime logger. _Execute looks up the executor,
 * runs non-scripted queries inside the "QueryExecution" selection locker, and turns exceptions
 * into error results after logging them and, when an event logger was supplied, writing an event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Com.JalteRix.Util.DirectoryServices;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.BE.Queries
{
  internal class ExecutorMux : IQueryExecutor
  {
    private readonly Dictionary<EntitySchema, IQueryExecutor> _Executors;
    private readonly ServiceEventLogger _Eventlogger;

    public ExecutorMux(Dictionary<EntitySchema, IQueryExecutor> executors, ServiceEventLogger eventlogger)
    {
      _Executors = executors;
      _Eventlogger = eventlogger;
    }

    public override QueryResult GetQueryData(ISelection sel, int maxcount, string filter, ParamStringValues inputdata, QueryContext qc, CancellationToken cancelToken)
    {
      using (var perf = new RuntimeLogger(Log.ASR, "Executing query " + sel.ToStringD(), withDuration: true))
      {
        var result = _Execute(sel, maxcount, filter, inputdata, qc, cancelToken);
        if (result.HasError)
        {
          // A failure stamps the message and time but leaves the response-time average unchanged.
          sel.RT_LastErrorMsg = result.ErrorMsg;
          sel.RT_LastErrorTime = DateTime.UtcNow;
        }
        else
        {
          sel.RT_LastErrorMsg = string.Empty;
          // Running average by halving: a previous 10 s and a current 4 s give (10 + 4) / 2 = 7,
          // with integer division truncating.
          sel.ResponseTimeSec = (sel.ResponseTimeSec + (int)perf.Elapsed.TotalSeconds) / 2;
        }

        // The last response time is recorded for failed and successful runs alike.
        sel.RT_LastResponseTimeMS = (int)perf.Elapsed.TotalMilliseconds;
        return result;
      }
    }

    private QueryResult _Execute(ISelection sel, int maxcount, string filter, ParamStringValues inputdata, QueryContext qc, CancellationToken cancelToken)
    {
      var logContext = "Query '" + sel.DisplayName + "' execution: " + MakeQueryReason(qc);
      QueryResult res;
      try
      {
        IQueryExecutor exec = null;
        var schema = sel.VirtualSchema;
        // A missing or null registration produces an error result rather than an exception.
        if (!_Executors.TryGetValue(schema, out exec) || (exec == null))
        {
          var stype = schema.ClassName;
          Log.ASR.DbgAssertFormat("GetQueryData: Unexpected ISelection schema '{0}' in {1}", stype, logContext);
          res = QueryResult.CreateWithError("Unexpected query type: " + stype);
        }
        else if (sel is QueryScripted)
          res = exec.GetQueryData(sel, maxcount, filter, inputdata, qc, cancelToken);      // Do not co-place when scripted
        else
          using (LockerFactory.GetSelectionLocker("QueryExecution"))
            res = exec.GetQueryData(sel, maxcount, filter, inputdata, qc, cancelToken);
      }
      catch (Exception x)
      {
        Log.ASR.Warn(x, logContext);
        // The text returned to the caller includes the inner exception messages.
        var msg = Log.GetInnerExceptionsString(x);
        if (_Eventlogger != null)
          _Eventlogger.WQueryExecError(logContext, msg);
        res = QueryResult.CreateWithError(msg);
      }

      return res;
    }

    public static int _QUERYMAXCOUNT_ = 100;
  }
}
