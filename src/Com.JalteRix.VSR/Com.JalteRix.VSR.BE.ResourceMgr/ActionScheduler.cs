/*
 * Keeps the next run time of each scheduled action in a dictionary keyed by action ID, and starts
 * each action when its time has come. The constructor fills the dictionary from every stored
 * action, Start registers a periodic worker that calls _RunDue with the current time, and
 * UpdateAction and DeleteAction keep it in step with edits. One lock guards the dictionary;
 * UpdateAction also writes the action's runtime schedule fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.BE.Backend;

namespace Com.JalteRix.VSR.BE.ResourceMgr {

    /// <summary>
    /// Starts each scheduled action at the next time that its Schedule gives (through RunnerService.RunScheduledJob);
    /// the business layer hands it every change (UpdateAction) and deletion (DeleteAction) of an action.
    /// </summary>
    public class ActionScheduler {
        private readonly AppSystem _Sys;
        private readonly RunnerService _Runner;
        /// <summary>
        /// Local times as NextSchedule returns them; only actions with a usable schedule have an
        /// entry.
        /// </summary>
        private readonly Dictionary<long, DateTime> _NextRuns = new Dictionary<long, DateTime>();
        private readonly object _lockobj = new object();

        public ActionScheduler(AppSystem sys, RunnerService runner) {
            _Sys = sys;
            _Runner = runner;
            foreach (var action in sys.SystemEntityContext.GetEntities<ActionContext>(false).ToList())
                UpdateAction(action);
        }

        public ActionScheduler Start(PMWorkerFactory workerFactory, int msInterval) {
            workerFactory.StartNewPeriodic((task, obj) => _RunDue(DateTime.Now), "Scheduler", msInterval);
            return this;
        }

        /// <summary>(Re)computes the action's next run; an action without a valid, active schedule is not run.</summary>
        public void UpdateAction(ActionContext action) {
            lock (_lockobj) {
                // Removing the entry and clearing RT_ScheduledNext first leaves no stale time on
                // any of the paths below.
                _NextRuns.Remove(action.ID);
                action.RT_ScheduledNext = default(DateTime);
                if (!action.IsScheduled || string.IsNullOrWhiteSpace(action.Schedule)) {
                    action.RT_ScheduleState = ScheduleFeedback.schOFFNone;
                    return;
                }
                var schedule = new Schedule(action.Schedule);
                var next = schedule.NextSchedule(DateTime.Now);
                // MinValue from NextSchedule means no further time or a schedule that did not
                // parse; the parse error goes to the log.
                if (next == DateTime.MinValue) {
                    Log.ASR.WarnFormat("{0}: schedule not active ({1})", action, schedule.DbgParseError);
                    action.RT_ScheduleState = ScheduleFeedback.schOFFOther;
                } else if (action.ScheduleEnd != default(DateTime) && next > action.ScheduleEnd) {
                    action.RT_ScheduleState = ScheduleFeedback.schOFFEnd;
                } else {
                    _NextRuns[action.ID] = next;
                    // The dictionary keeps local time, while the action shows the time in UTC.
                    action.RT_ScheduledNext = next.ToUniversalTime();
                    action.RT_ScheduleState = ScheduleFeedback.schOK;
                    Log.ASR.InfoFormat("{0} scheduled for {1}.", action, next);
                }
            }
        }

        public void DeleteAction(ActionContext action) {
            lock (_lockobj)
                _NextRuns.Remove(action.ID);
        }

        private void _RunDue(DateTime now) {
            List<long> due;
            // The due IDs are copied under the lock, so the lock is free while jobs start.
            lock (_lockobj)
                due = _NextRuns.Where(kv => kv.Value <= now).Select(kv => kv.Key).ToList();
            foreach (var id in due) {
                var action = _Sys.SystemEntityContext.GetEntity<ActionContext>(id);
                // An action that no longer exists loses its entry and is not run.
                if (action == null) {
                    lock (_lockobj)
                        _NextRuns.Remove(id);
                    continue;
                }
                // Rescheduling before the start replaces the due time with the schedule's next
                // time after now, or drops the entry, so the next tick does not start the action
                // again.
                UpdateAction(action);   // the next run after this one
                Log.ASR.InfoFormat("Starting scheduled {0}...", action);
                _Runner.RunScheduledJob(action);
            }
        }
    }
}
