/*
 * Adds Perfmon counting to the worker-task framework. PMWorkerFactory holds three optional
 * counters and creates PMWorkerTask instances that share its cancellation token source. Each task
 * starts running from its constructor, reports to the factory's counters around its work, and
 * forwards errors to the factory's ErrorOccured hook. Any counter passed as null is skipped.
 */
using Com.JalteRix.Util.Util;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Com.JalteRix.Util.Windows
{
    public class PMWorkerFactory : WorkerFactory
    {
        /// <summary>
        /// The defaults are 5000 for period and 10000 for dbgLogMS. They reach the base constructor
        /// in the order period, options, dbgLogMS, which differs from the order of this parameter
        /// list.
        /// </summary>
        public PMWorkerFactory(
            int period = 5000,
            int dbgLogMS = 10000,
            TaskCreationOptions options = TaskCreationOptions.None,
            PerfmonCounterItems WorkerThreadsCreated = null,
            PerfmonCounterItems WorkerThreadsActive = null,
            PerfmonCounterUsage WorkerThreadUsage = null
        ) : base(period, options, dbgLogMS)
        {
            WTCreated = WorkerThreadsCreated;
            WTActive = WorkerThreadsActive;
            WTUsage = WorkerThreadUsage;
        }

        public PerfmonCounterItems WTCreated { get; private set; }

        public PerfmonCounterItems WTActive { get; private set; }

        public PerfmonCounterUsage WTUsage { get; private set; }
        #region Overridables

        /// <summary>
        /// This does nothing by default; override it to see failures from every task this factory
        /// created, each identified by scope, target and task id.
        /// </summary>
        public virtual void ErrorOccured(Exception ex, string dbgScope, object target, int taskid)
        {
        }
        #endregion

        #region Overrides of WorkerFactory

        public override WorkerTask<object> StartNewPeriodic(WorkerTask<object>.Worker worker, string dbgScope, int period)
        {
            // Every overload passes the factory's token source, so cancelling that source reaches
            // all of the factory's tasks. This object-typed overload passes null as the data.
            return new PMWorkerTask<object>(this, worker, null, dbgScope, _tokenSource.Token, period, DefaultOptions);
        }

        public override WorkerTask<T> StartNewPeriodic<T>(WorkerTask<T>.Worker worker, T data, string dbgScope)
        {
            return new PMWorkerTask<T>(this, worker, data, dbgScope, _tokenSource.Token, DefaultPeriod, DefaultOptions);
        }

        public override WorkerTask<T> StartNewPeriodic<T>(WorkerTask<T>.Worker worker, T data, string dbgScope, int period)
        {
            return new PMWorkerTask<T>(this, worker, data, dbgScope, _tokenSource.Token, period, DefaultOptions);
        }

        public override WorkerTask<T> StartNewPeriodic<T>(WorkerTask<T>.Worker worker, T data, string dbgScope, TaskCreationOptions options,
            int period)
        {
            return new PMWorkerTask<T>(this, worker, data, dbgScope, _tokenSource.Token, period, options);
        }
        #endregion

        #region Overrides of WorkerFactory

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion
    }

    public class PMWorkerTask<T> : WorkerTask<T>
    {
        private PMWorkerFactory _factory;

        public PMWorkerTask(PMWorkerFactory factory, Worker callback, T data, string dbgScope, CancellationToken cancelToken, TaskCreationOptions options = TaskCreationOptions.None)
            : base(callback, dbgScope, factory.DBGLogMS, cancelToken)
        {
            // _factory must be assigned before the run starts, because Run, DoWork and
            // ErrorOccured all read it.
            _factory = factory;
            this.RunNonPeriodic(data, options);
        }

        public PMWorkerTask(PMWorkerFactory factory, Worker callback, T data, string dbgScope,
            CancellationToken cancelToken, int period,
            TaskCreationOptions options = TaskCreationOptions.None)
            : base(callback, dbgScope, factory.DBGLogMS, cancelToken)
        {
            _factory = factory;
            this.RunPeriodic(data, period, options);
        }

        #region Overrides of WorkerTask

        protected override void Run(object state)
        {
            // WTActive serves as the in-use count and WTUsage as the usage counter. WTActive
            // therefore rises for the length of each run, and WTUsage adds that run's duration.
            using (new PerfmonResourceHelper(_factory.WTActive, null, null, _factory.WTUsage))
            {
                base.Run((T)state);
            }
        }

        protected override void DoWork(object state)
        {
            // WTCreated goes up before base.DoWork and down after it returns, so it counts the
            // tasks currently inside DoWork rather than a running total.
            if (_factory.WTCreated != null)
                _factory.WTCreated.Inc();
            base.DoWork(state);
            if (_factory.WTCreated != null)
                _factory.WTCreated.Dec();
        }

        protected override void DoWork(object state, int period)
        {
            if (_factory.WTCreated != null)
                _factory.WTCreated.Inc();
            base.DoWork(state, period);
            if (_factory.WTCreated != null)
                _factory.WTCreated.Dec();
        }

        #endregion

        #region Overrides of WorkerTask

        protected override void ErrorOccured(Exception ex, object target, int taskid)
        {
            base.ErrorOccured(ex, target, taskid);

            // The base handling runs first; the factory hook then also receives this task's debug
            // scope.
            _factory.ErrorOccured(ex, base.DBGScope, target, taskid);
        }
        #endregion

    }
}
