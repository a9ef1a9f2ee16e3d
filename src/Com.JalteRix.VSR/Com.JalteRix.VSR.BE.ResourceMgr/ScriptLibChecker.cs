/*
 * Decides when the script library is reloaded. A periodic worker polls CheckNextSchedule, which
 * reloads when Trigger has been called since the last reload or when the interval has passed.
 * Start sets the first deadline and registers the poll. Each reload moves the deadline to now plus
 * the interval and clears the trigger flag under the lock.
 */
using System;
using System.Threading;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.VSR.BE.ResourceMgr {

    internal class ScriptLibChecker {
        private AppSystem _SYS;
        private int _intervalMinutes;
        private DateTime _nextTime;
        private bool _triggered = false;
        private object _lockobj = new object();

        public ScriptLibChecker(AppSystem sys, int intervalMinutes) {
            _SYS = sys;
            _intervalMinutes = intervalMinutes;
        }

        public ScriptLibChecker Start(PMWorkerFactory workerFactory, int msInterval) {
            DateTime now = DateTime.Now;
            _SetNextTime(now);

            workerFactory.StartNewPeriodic(CheckNextSchedule, "ScriptLib", msInterval);
            return this;
        }

        /// <summary>
        /// Repeated triggers before the next reload raise the perf counter only once; the path
        /// arguments appear only in the debug log.
        /// </summary>
        public  void Trigger(string path = "", string name = "", string oldPath = "", string oldName = "") {
            lock (_lockobj) {
                if (!_triggered) {
                    PerfMon.SCRScripting.ScriptLibTriggered.Inc();
                    Log.ASR.DebugFormat("Triggered! ({0}\\{1} -> {2}\\{3})", oldPath, oldName, path, name);
                }
                _triggered = true;
            }
        }

        private void CheckNextSchedule(WorkerTaskBase task, object obj) {
            DateTime now = DateTime.Now;

            // A pending trigger reloads on the next poll regardless of the deadline. Example: with
            // a 60-minute interval started at 10:00, a trigger at 10:05 reloads at the next poll
            // and moves the deadline to about 11:05.
            if (_triggered) {
                Log.ASR.Info("Requesting triggered script library scan...");
            } else if (now > _nextTime) {
                Log.ASR.Info("Requesting scheduled script library scan...");
            } else
                return;

            // The flag is cleared before the reload runs, so a Trigger arriving during the reload
            // sets it again and causes another reload on a later poll.
            lock (_lockobj) {
                _SetNextTime(now);
                _triggered = false;
                PerfMon.SCRScripting.ScriptLibTriggered.Reset();
            }

            
            _PerformScriptReload(task.CancelToken);
        }

        private void _SetNextTime(DateTime now) {
            _nextTime = now.AddMinutes(_intervalMinutes);
        }

        void _PerformScriptReload(CancellationToken cancelToken) {
            _SYS.ReloadScriptLibrary();
        }
    }
}
