/*
 * Builds WorkerTask instances that all receive the token of one CancellationTokenSource owned by
 * the factory, along with a period, creation options and the DBGLogMS value. Each overload ends in
 * a WorkerTask constructor call with _tokenSource.Token, so one Cancel in Dispose reaches every
 * task this factory created. Overloads that omit options or a period fill them from the values
 * fixed at construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Starts worker tasks that share one cancellation; Dispose cancels them all.
    /// </summary>
    public class WorkerFactory : IDisposable {
        /// <summary>
        /// Defaults are period 5000, TaskCreationOptions.None and DBGLogMS 10000.
        /// </summary>
        public WorkerFactory() : this(5000, TaskCreationOptions.None, 10000) { }

        public WorkerFactory(int period, TaskCreationOptions options, int dbgLogMS) {
            DefaultPeriod = period;
            DefaultOptions = options;
            DBGLogMS = dbgLogMS;
            _tokenSource = new CancellationTokenSource();
        }

        public int DBGLogMS { get; private set; }

        protected CancellationTokenSource _tokenSource;
        protected TaskCreationOptions DefaultOptions { get; private set; }
        protected int DefaultPeriod { get; private set; }

        /// <summary>
        /// The untyped overload passes null as data and uses DefaultOptions with the caller's
        /// period.
        /// </summary>
        public virtual WorkerTask<object> StartNewPeriodic(WorkerTask<object>.Worker worker, string dbgScope, int period) {
            return new WorkerTask<object>(worker, null, dbgScope, DBGLogMS, _tokenSource.Token, period, DefaultOptions);
        }

        /// <summary>
        /// Falls back to DefaultPeriod and DefaultOptions, which are 5000 and
        /// TaskCreationOptions.None when the parameterless constructor was used.
        /// </summary>
        public virtual WorkerTask<T> StartNewPeriodic<T>(WorkerTask<T>.Worker worker, T data, string dbgScope) {
            return StartNewPeriodic(worker, data, dbgScope, DefaultOptions, DefaultPeriod);
        }

        public virtual WorkerTask<T> StartNewPeriodic<T>(WorkerTask<T>.Worker worker, T data, string dbgScope, int period) {
            return StartNewPeriodic(worker, data, dbgScope, DefaultOptions, period);
        }

        public virtual WorkerTask<T> StartNewPeriodic<T>(WorkerTask<T>.Worker worker, T data, string dbgScope, TaskCreationOptions options, int period) {
            return new WorkerTask<T>(worker, data, dbgScope, DBGLogMS, _tokenSource.Token, period, options);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // A second Dispose finds cancellation already requested and does nothing, and
            // Dispose(false) never cancels.
            if (disposing && !_tokenSource.IsCancellationRequested) {
                _tokenSource.Cancel();
            }
        }
    }
}
