using System;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// Base of the timer handlers: the work to run and the disposal.
    /// </summary>
    public abstract class TimerHandlerBase : IDisposable
    {
        /// <summary>
        /// Takes one state object, in the shape of a timer callback; derived classes put the
        /// scheduled work here.
        /// </summary>
        protected abstract void DoWork(object state);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty hook: derived classes release their resources when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
