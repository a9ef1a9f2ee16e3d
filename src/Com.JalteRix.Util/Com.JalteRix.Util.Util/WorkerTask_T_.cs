using System;
using System.Threading.Tasks;
using System.Threading;

namespace Com.JalteRix.Util.Util
{
  /// <summary>
  /// Generic worker task.
  /// Provides a generic delegate to allow people as the app level to code the 'logic'.
  /// Task runs always with OS worker pool, not UI thread :-)
  /// </summary>
  public class WorkerTask<T> : WorkerTaskBase
  {
    public delegate void Worker(WorkerTaskBase task, T data);

    #region Public API
    /// <summary>
    /// Both public constructors start the task immediately, so TaskHandle is set once construction
    /// returns.
    /// </summary>
    public WorkerTask(Worker callback, T data, string dbgScope, int dbgLogMS, CancellationToken cancelToken,
                      int period, TaskCreationOptions options = TaskCreationOptions.None)
      : this(callback, dbgScope, dbgLogMS, cancelToken)
    {
      RunPeriodic(data, period, options);
    }

    public WorkerTask(Worker callback, T data, string dbgScope, int dbgLogMS, CancellationToken cancelToken,
                      TaskCreationOptions options = TaskCreationOptions.None)
      : this(callback, dbgScope, dbgLogMS, cancelToken)
    {
      RunNonPeriodic(data, options);
    }
    #endregion

    protected Worker _worker;

    protected WorkerTask(Worker worker, string dbgScope, int dbgLogMS, CancellationToken cancelToken) 
      : base(cancelToken, dbgScope, dbgLogMS)
    {
      _worker = worker;
    }

    protected void RunPeriodic(T data, int period, TaskCreationOptions options = TaskCreationOptions.None)
    {
      // LongRunning is forced because the loop holds its thread for the task's whole life. The
      // default scheduler then uses a dedicated thread instead of a pool thread.
      _OSTask = Task.Factory.StartNew(() => DoWork(data, period),    // task specific delegate / procedure
                                      CancelToken,                   // token
                                      options
                                        | TaskCreationOptions.LongRunning,                     // periodic tasks are long runners
                                      TaskScheduler.Default);        // always default worker for this
    }

    protected void RunNonPeriodic(T data, TaskCreationOptions options = TaskCreationOptions.None)
    {
      // If CancelToken is already cancelled when scheduled, the delegate never runs and the task
      // ends as Canceled.
      _OSTask = Task.Factory.StartNew(() => DoWork(data),       // task specific delegate / procedure
                                      CancelToken,              // token
                                      options,
                                      TaskScheduler.Default);   // always default worker for this
    }

    protected override void Run(object data)
    {
      try
      {
        // A null worker makes Run a no-op.
        if (_worker != null)
        { 
          using (new RuntimeLogger("WorkerTask " + DBGScope, DBGLogMS == 0, DBGLogMS))
          {
            _worker(this, (T)data);
          }
        }
      }
      catch (Exception ex)
      { 
        // Worker exceptions are caught here, so a periodic loop keeps running after a failure and
        // TaskHandle does not fault because of them.
        ErrorOccured(ex, _worker.Target, _OSTask.Id);  // special procedure for app level statistics
      }
    }
  }
}
