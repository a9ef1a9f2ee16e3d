/*
 * Shared base for worker tasks: a derived class starts _OSTask on one of the DoWork overloads and
 * supplies Run. Stop only sets a flag that DoWork checks before each run, so a run already in
 * progress finishes. The cancellation token is checked at the same points.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Com.JalteRix.Util.Util
{
  /// <summary>
  /// Base class for specific, derived task classes.
  /// </summary>
  public abstract class WorkerTaskBase
  {
    protected Task _OSTask;
    protected bool _Stopped = false;

    #region Public API
    public CancellationToken CancelToken { get; private set; }
    public int DBGLogMS { get; set; }
    public string DBGScope { get; private set; } // just informational and for debugging

    /// <summary>
    /// Handle of the underlying system task, can be used to set continuations.
    /// </summary>
    public Task TaskHandle 
    { 
      get { return _OSTask; } 
    }

    public void Stop()
    {
      _Stopped = true;
    }
    #endregion

    protected abstract void Run(object state);

    // internals
    protected WorkerTaskBase(CancellationToken cancelToken, string dbgScope, int dbgLogMS)
    {
      CancelToken = cancelToken;
      DBGScope = dbgScope;
      DBGLogMS = dbgLogMS;
    }

    protected virtual void ErrorOccured(Exception ex, object target, int taskid)
    {
      Logging.Log.Util.Error(ex, string.Format("Error on '{0}({1})', running task Id: {2}", DBGScope, target, taskid));
    }

    protected virtual void DoWork(object state)
    {
      if (_Stopped) return;
      if (!CancelToken.IsCancellationRequested)
        Run(state);
    }

    protected virtual void DoWork(object state, int period)
    {
      while (!_Stopped && !CancelToken.IsCancellationRequested)
      {
        Run(state);
        // Waits up to period milliseconds between runs but wakes early on cancellation or Stop.
        // With period 5000, Run starts about every 5 seconds plus its own duration.
        SpinWait.SpinUntil(() => CancelToken.IsCancellationRequested || _Stopped, period);
      }
    }
  }
}
