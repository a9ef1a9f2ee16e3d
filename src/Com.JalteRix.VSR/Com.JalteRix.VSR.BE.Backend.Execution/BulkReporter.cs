/*
 * Tracks groups of child jobs under one parent JobControl and rebuilds the parent's summary texts
 * from the children's states. AddBulkJob fills in the parent's start time, flags, parameters,
 * target description and user, marks it running, and queues the group. Each GetFinishedBulkJobs
 * call polls every queued group once through RecreateStatus, which rewrites the parent's report,
 * error and result strings. Groups with children still running go back into the queue; the others
 * are returned with their parent marked finished.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Com.JalteRix.VSR.BE.Backend.Execution {
    class BulkJob {
        #region Fields
        private Base.Services.RunParams _runParams;
        private JobControl _Job;
        private List<JobControl> _Bulklist;
        #endregion

        #region Constructor
        public BulkJob(JobControl bulkjob, IEnumerable<JobControl> jobs, Base.Services.RunParams runParams) {
            _Job = bulkjob;
            _runParams = runParams;
            // A container is only used when there is exactly one target and it is a
            // TargetContainer; with zero or several targets, targetContainer is null and
            // overwriteChildSettings is false.
            var targetContainer = runParams.Targets.Count() != 1 ? null : runParams.Targets.First() as TargetContainer;
            var overwriteChildSettings = targetContainer != null ? targetContainer.OverwriteChildSettings : false;
            _Job.StartUTC = DateTime.UtcNow;
            _Job.RunFlags = Base.Services.RunFlagsHelper.getFlags(_runParams.RunFlags);
            _Job.InParams = ScriptJob.GetInParams(_runParams);
            // For example, 3 jobs under a container named "Servers" give "Servers (3 targets)".
            // jobs is enumerated here and again when the list is filled below.
            string description = "(" + jobs.Count() + " targets)";
            if (targetContainer != null) {
                description = targetContainer.DisplayName + " " + description;
            }
            _Job.InTarget = description;
            UserCredentials userCredentials = ScriptJob.GetEffectiveUser(_runParams, targetContainer, null);
            ScriptJob.SetInUser(_Job, userCredentials, !overwriteChildSettings);
            _Job.Running = true;
            _Bulklist = new List<JobControl>();
            _Bulklist.AddRange(jobs);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns true for an empty child list.
        /// </summary>
        public bool HasJobExited() {
            foreach (JobControl j in _Bulklist) {
                if (j.Running) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Every call recomputes all texts from the children's current Running and IsError flags.
        /// While any child runs, it writes short progress strings. Once none run, it writes
        /// per-child lines with failed jobs before successful ones, then stamps the runtime and
        /// clears Running.
        /// </summary>
        public JobControl RecreateStatus() {
            var successful = _Bulklist.Where(jc => !jc.Running && !jc.IsError).ToList();
            var failed = _Bulklist.Where(jc => !jc.Running && jc.IsError).ToList();
            var running = _Bulklist.Where(jc => jc.Running).ToList();
            var okMsg = string.Format("{0} targets successful, {1} with errors.", successful.Count, failed.Count);
            var maxNumJoblinesDetails = 5;

            // BulkJob's report summary
            if (running.Count > 0) {
                _Job.OutReportString = okMsg + "..";
            } else {
                var sb = new StringBuilder();
                foreach (var job in failed) {
                    _Report(sb, job);
                }
                foreach (var job in successful) {
                    _Report(sb, job);
                }
                _Job.OutReportString = sb.ToString();
            }

            // BulkJob's error summary
            if (running.Count > 0) {
                _Job.OutErrorString = string.Format("{0} targets with errors...", failed.Count);
            } else {
                var sbErr = new StringBuilder();
                int cntErr = 0;
                foreach (var job in failed) {
                    // cntErr is incremented before the comparison, so only the first four failed
                    // jobs (counts 1 to 4, below 5) get their error text, cut to 500 characters.
                    // Later ones pass an empty message, which _WriteToReport replaces with
                    // "error!".
                    string msg = (++cntErr < maxNumJoblinesDetails) ? StrHelper.Truncate(job.OutErrorString, 500, "...") : "";
                    _WriteToReport(sbErr, job, msg);
                }
                _Job.OutErrorString = sbErr.ToString();
            }

            // BulkJob's OutResultMessage = summary
            if (running.Count > 0) {
                _Job.OutResultMessage = okMsg + "..";
            } else if (_Bulklist.Count > 2 * maxNumJoblinesDetails) {
                _Job.OutResultMessage = okMsg;
            } else {
                var sbOutRes = new StringBuilder();
                foreach (var job in _Bulklist) {
                    string msg = StrHelper.Truncate(job.OutResultMessage, 110, "...");
                    _WriteToReport(sbOutRes, job, msg);
                }
                _Job.OutResultMessage = sbOutRes.ToString();
            }

            // Check number of errors, and errors to report
            _Job.OutNumErrors = (long)failed.Count;
            // These are set on every call, so IsError can already be true while children are still
            // running.
            _Job.IsError = failed.Count > 0;
            if (running.Count == 0) {
                _Job.OutRuntime = ScriptJob.CalcBaseRuntime(_Job.StartUTC);
                _Job.Running = false;
            }
            return _Job;
        }
        void _Report(StringBuilder report, JobControl job) {
            string result = job.OutResultMessage;
            result = StrHelper.Truncate(result, 500, "...");
            _WriteToReport(report, job, result);
        }
        static void _WriteToReport(StringBuilder report, JobControl job, string message) {
            // The line marker is "~" for running, "-" for failed and "+" for successful jobs.
            var cnst = job.Running ? "~" : job.IsError ? "-" : "+";
            var target = StrHelper.Truncate(job.InTarget, 80, "...");
            if (string.IsNullOrEmpty(message)) {
                message = job.Running ? "..." : job.IsError ? "error!" : "successful.";
            }
            // A message shorter than 15 characters stays on the target's line. A longer one goes
            // on its own line, indented by three spaces.
            if (message.Length < 15) {
                report.AppendLine(string.Format("{0} {1}: {2}", cnst, target, message));
            } else {
                report.AppendLine(string.Format("{0} {1}:", cnst, target));
                report.AppendLine("   " + message);
            }
        }
        #endregion
    }
    class BulkReporter {
        #region Fields
        ConcurrentQueue<BulkJob> _bulks;
        #endregion

        #region Constructor
        public BulkReporter() {
            _bulks = new ConcurrentQueue<BulkJob>();
        }
        #endregion

        #region Methods
        public BulkJob AddBulkJob(JobControl bulkjob, Base.Services.RunParams runParams, IEnumerable<JobControl> jobs) {
            var bulkJob = new BulkJob(bulkjob, jobs, runParams);
            _bulks.Enqueue(bulkJob);
            return bulkJob;
        }
        public IEnumerable<JobControl> GetFinishedBulkJobs() {
            List<JobControl> finished = new List<JobControl>();
            // n is read once before the loop, so a group re-enqueued during this pass is not
            // dequeued again in the same call. Groups added by other threads meanwhile wait for
            // the next call.
            var n = _bulks.Count;
            for (int i = 0; i < n; i++) {
                BulkJob bulkJob = null;
                bool success = _bulks.TryDequeue(out bulkJob);
                success = success && bulkJob != null;
                // A failed dequeue or a null entry is reported through DbgAssert and skipped.
                Log.ASR.DbgAssert(success, "Unexpected empty BulkJobs ConcurrentQueue");
                if (success) {
                    var jobstatus = bulkJob.RecreateStatus();
                    // A group that is still running goes back to the tail of the queue and is
                    // polled again on a later call.
                    if (jobstatus.Running) {
                        _bulks.Enqueue(bulkJob);
                    } else {
                        finished.Add(jobstatus);
                    }
                }
            }
            return finished;
        }
        #endregion
    }
}
