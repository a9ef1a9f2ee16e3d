/*
 * Extends PMWorkerFactory so that worker task errors are reported to a ServiceEventLogger. The
 * constructor passes period, debug interval, task options and performance counters to the base.
 * ErrorOccured turns each error into one EWorkerTask entry.
 */
using System.Threading.Tasks;

using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.Base.Services
{
    public class ServiceWorkerFactory : PMWorkerFactory
    {
        private ServiceEventLogger _evt;

        /// <summary>
        /// All arguments are optional; with evt null, ErrorOccured writes nothing.
        /// </summary>
        public ServiceWorkerFactory(int period = 5000, int dbgLogMS = 10000, TaskCreationOptions options = TaskCreationOptions.None, ServiceEventLogger evt = null, PerfmonCounterItems WorkerThreadsCreated = null, PerfmonCounterItems WorkerThreadsActive = null, PerfmonCounterUsage WorkerThreadUsage = null) : base(period, dbgLogMS, options, WorkerThreadsCreated, WorkerThreadsActive, WorkerThreadUsage)
        {
            this._evt = evt;
        }

        public override void ErrorOccured(System.Exception ex, string dbgScope, object target, int taskid)
        {
            if (_evt != null)
            {
                // For example, scope Poll, target Job1 and task 7 give Error on 'Poll(Job1)',
                // running task Id: 7, with the exception text and stack trace following on new
                // lines.
                string text = string.Format("Error on '{0}({1})', running task Id: {2}", dbgScope, target, taskid);
                if (ex != null)
                {
                    text = text + System.Environment.NewLine + ILog.GetInnerExceptionsString(ex, "", "", true, true) + System.Environment.NewLine;
                    // StackTrace is null for an exception that was never thrown, so it is appended
                    // only when present.
                    if (ex.StackTrace != null)
                    {
                        text += ex.StackTrace;
                    }
                }
                _evt.EWorkerTask(text);
            }
        }
    }
}
