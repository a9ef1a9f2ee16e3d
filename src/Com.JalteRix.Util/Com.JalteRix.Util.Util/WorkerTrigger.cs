/*
 * Polling trigger. Start hands CheckNextSchedule to WorkerFactory.StartNewPeriodic and keeps the
 * returned task. On each pass, CheckNextSchedule runs the execute delegate inside a RuntimeLogger
 * scope, but only when the check delegate returns true. Both delegates receive the task's
 * cancellation token.
 */
using System.Threading;

namespace Com.JalteRix.Util.Util
{
  /// <summary>
  /// Periodical polling trigger. Delegates do the logic.
  /// </summary>
  public class WorkerTrigger
  {
    public delegate bool CheckEvent(CancellationToken cancelToken);
    public delegate void ExecuteTrigger(CancellationToken cancelToken);

    private string _dbgScope;
    private WorkerTaskBase _workerTask;
    // trigger event/action delegates
    private CheckEvent _checkTrigger;
    private ExecuteTrigger _executeTrigger;

    #region Public API
    /// <summary>
    /// new trigger
    /// </summary>
    public WorkerTrigger(string dbgScope, CheckEvent checkfunc, ExecuteTrigger triggerfunc)
    {
      _dbgScope = dbgScope;
      _checkTrigger = checkfunc; // delegate procedure
      _executeTrigger = triggerfunc; // delegate procedure
    }
    /// <summary>
    /// only one task per trigger
    /// </summary>
    public WorkerTrigger Start(WorkerFactory workerFactory, int intervalSecs)
    {
      Logging.Log.Util.InfoFormat("Starting trigger WorkerTask '{0}'.", _dbgScope);
      // Seconds become milliseconds for the period, e.g. 30 gives 30000.
      _workerTask = workerFactory.StartNewPeriodic(new WorkerTask<object>.Worker(CheckNextSchedule), _dbgScope, intervalSecs * 1000);
      return this;
    }

    public WorkerTrigger Stop()
    {
      // The field is cleared before stopping, so a second Stop finds null and does nothing. Stop
      // sets the task's stop flag, which WorkerTaskBase.DoWork checks between runs.
      var task = _workerTask;
      _workerTask = null;
      if (task != null)
      {
        Logging.Log.Util.InfoFormat("Stopping trigger WorkerTask '{0}'.", _dbgScope);
        task.Stop();
      }
      return this;
    }
    #endregion

    void CheckNextSchedule(WorkerTaskBase task, object obj)
    {
      if (_checkTrigger(task.CancelToken))
      {
        using (new RuntimeLogger("WorkerTask " + _dbgScope, true))
        {
          _executeTrigger(task.CancelToken);
        }
      }
    }
  }
}
