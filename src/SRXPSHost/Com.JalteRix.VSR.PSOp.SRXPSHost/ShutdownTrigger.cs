/*
 * Watches a running PSRunner script and cancels it when the cancel file appears or when the
 * timeout has passed since the script started. Start hands _Check and _Cancel to a WorkerTrigger.
 * After a true check, _Cancel logs the reason, arms the ProcessKiller and asks the runner to
 * cancel. If the process is still running when the killer's one-shot timer fires, it writes the
 * status and exits with code 1. The reason sits in a static field, so all instances share it.
 */
using System;
using System.IO;
using System.Threading;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.VSR.PSOp.SRXPSHost {
    /// <summary>
    /// Cancels the running script when the engine writes the cancel file, or when the job's timeout has passed since the payload started.
    /// </summary>
    class ShutdownTrigger {
        /// <summary>
        /// Empty means nothing has been cancelled yet; once set, the first reason found stays for
        /// the life of the process.
        /// </summary>
        private static string _Status = "";

        private PSRunner _psr;
        private string _cancelFile;
        private long _timeoutSec;
        private ProcessKiller _killer;

        public ShutdownTrigger(PSRunner psr, string cancelFile, long timeoutSec) {
            _psr = psr;
            _cancelFile = cancelFile;
            _timeoutSec = timeoutSec;
        }

        public ShutdownTrigger Start(WorkerFactory wf, int secs, ProcessKiller killer) {
            _killer = killer;
            new WorkerTrigger("SRX ShutdownTrigger", _Check, _Cancel).Start(wf, secs);
            return this;
        }

        private bool _Check(CancellationToken cancelToken) {
            // A reason already set makes every later check report false.
            if (!string.IsNullOrEmpty(_Status)) {
                return false;
            }
            if (File.Exists(_cancelFile)) {
                _Status = string.Format("Cancelled by the engine ({0}).", _cancelFile);
            }
            else if (_timeoutSec > 0 && DateTime.UtcNow - _psr.ASYNC_GetStartTime() > TimeSpan.FromSeconds(_timeoutSec)) {
                _Status = string.Format("Cancelled after the timeout of {0} seconds.", _timeoutSec);
            }
            return !string.IsNullOrEmpty(_Status);
        }

        private void _Cancel(CancellationToken cancelToken) {
            Log.JobO.Warn(_Status);
            Console.WriteLine("*** SRX: {0}", _Status);
            _killer.Start();
            _psr.ASYNC_Cancel();
        }

        public static void WriteProcessStatus() {
            if (!string.IsNullOrEmpty(_Status)) {
                Log.JobO.WarnFormat("Process status: {0}", _Status);
                Console.WriteLine("SRX: {0}", _Status);
            }
        }
    }

    /// <summary>
    /// Ends the process when a cancelled script does not stop within its grace time.
    /// </summary>
    class ProcessKiller {
        private Action _notify;
        private int _secs;
        private Timer _timer;

        public ProcessKiller(Action notify, int secs) {
            _notify = notify;
            _secs = secs;
        }

        public void Start() {
            // Fires once, because the period is Timeout.Infinite, after the grace time; for
            // example, secs 30 gives a due time of 30000 ms.
            _timer = new Timer(_Kill, null, _secs * 1000, Timeout.Infinite);
        }

        public void Stop() {
            // The field is cleared before disposing, so a second Stop finds null and does nothing.
            Timer timer = _timer;
            _timer = null;
            if (timer != null) {
                timer.Dispose();
            }
        }

        private void _Kill(object state) {
            _notify();
            ShutdownTrigger.WriteProcessStatus();
            Environment.Exit(1);
        }
    }
}
