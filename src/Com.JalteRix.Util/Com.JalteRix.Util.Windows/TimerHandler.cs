using System.Threading;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// Simple wrapper around a System.Threading.Timer allows for deferred periodic execution based
    /// on a supplied method. Includes built-in trace diagnostics.
    /// </summary>
    public class TimerHandler : TimerHandlerBase
    {
        public delegate void WorkHandler(object obj);

        private WorkHandler _workHandler;

        public TimerHandler(WorkHandler workHandler)
        {
            _workHandler = workHandler;
        }

        protected override void DoWork(object state)
        {
            // The null check covers both a null handler passed to the constructor and the handler
            // cleared by Dispose; in either case a tick does no work.
            if (_workHandler != null) _workHandler(state);
        }

        protected override void Dispose(bool disposing)
        {
            // for derivatives, dispose its own stuff as needed here
            base.Dispose(disposing);
            // Clearing after base disposal drops the delegate and anything it captures, so later
            // calls to DoWork do nothing.
            _workHandler = null;
        }
    }

    public class TimerHandler<T> : TimerHandlerBase
    {
        public delegate T WorkHandler(object obj);

        private WorkHandler _workHandler;

        public TimerHandler(WorkHandler workHandler)
        {
            _workHandler = workHandler;
        }

        protected override void DoWork(object state)
        {
            // The handler's result of type T is discarded.
            if (_workHandler != null) _workHandler(state);
        }

        protected override void Dispose(bool disposing)
        {
            // for derivatives, dispose its own stuff as needed here
            base.Dispose(disposing);
            _workHandler = null;
        }
    }
}
