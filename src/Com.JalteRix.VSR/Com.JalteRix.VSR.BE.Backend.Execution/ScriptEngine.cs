using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.Backend.Execution
{
    /// <summary>
    /// Engine for running scripts and other long running tasks.
    /// Starts a process for each job, which executes the Job main (e.g. running the Powershell script).
    /// Monitors these Processes.
    /// </summary>
    internal class ScriptEngine
    {
        /// <summary>
        /// Number of Engines.
        /// </summary>
        internal int Size { get; private set; }

        /// <summary>
        /// Create script engine.
        /// </summary>
        /// <param name="enginesdir">Folder containing the Job Engine images.</param>
        /// <param name="size">Size of the pool - number of engines (processes).</param>
        internal ScriptEngine(
            string enginesdir,
            byte size)
        {
            _EnginesDir = new DirectoryInfo(enginesdir);
            _Engines = new Dictionary<byte, _EngineData>(size); 
            // Engine IDs are 0 to size-1; a null value marks a free engine. With size 0 no job can
            // ever start.
            for (byte b=0; b<size; b++)
            {
                _Engines.Add(b, null);    
            }
            Size = size;
            PerfMon.SCRScripting.ScriptingHostCount.Set(size);
            PerfMon.SCRScripting.ScriptingHostsActivePerc.Set(0, size);
        }

        /// <summary>
        /// Starts the shutdown of the engine, so that newly starting jobs are rejected.
        /// </summary>
        internal void StartShutdown()
        {
            // Only blocks new jobs; jobs already running keep their engines until released.
            _isShuttingDown = true;
            var inuselist = _Engines.Where(p => p.Value!=null).Select(p => p.Key.ToString()).ToList();
            Log.ASR.WarnFormat("Engines starting shutdown - {0} engines still in use ({1}).", inuselist.Count, inuselist.AsLogList(","));
        }

        /// <summary>
        /// Shuts down the engine pool.
        /// </summary>
        internal void Close()
        {
            // Only the counter is reset; processes are not touched here.
            PerfMon.SCRScripting.ScriptingHostCount.Set(0);
        }


        /// <summary>
        /// Starts a pool engine asynchronously with the given job.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="tokmgr">Token manager.</param>
        internal bool StartJob(ScriptJob job, ITokenMgr tokmgr)
        {
            // Rejected before a slot is reserved, so there is nothing to release.
            if (_isShuttingDown)
            {
                Log.ASR.WarnFormat("Can't start job - shutting down: {0}.", job.DbgName);
                job.CancelStarting("Shutting down.", false);
                return false;
            }
            var freeengines = _Engines.Where(p => p.Value == null).Select(p => p.Key);
            // The caller is expected to check IsEngineFree first. This return happens before the
            // try, so no counters are touched.
            if (!Log.ASR.DbgAssert(freeengines.Count() > 0, "No free engine available in ScriptEngine.StartJob???"))
                return false;

            byte engineid = freeengines.FirstOrDefault();
            var enginedata = new _EngineData();
            // Reserve the slot before starting the process so the same engine can't be handed out
            // twice. On failure it is not cleared here, so the slot stays used until Release.
            _Engines[engineid] = enginedata; // mark as reserved/used
            Log.ASR.InfoFormat("[Engine {0}] reserved for job {1} '{2}'...", engineid, job.DbgName, job.DisplayName);
            try
            {
                // Each engine ID has its own work folder (e.g. ID 3 uses "<enginesdir>/3"), reused
                // by every job that runs on it.
                string workdir = Path.Combine(_EnginesDir.FullName, engineid.ToString());
                if (!Directory.Exists(workdir))
                {
                    Log.ASR.WarnFormat("Creating engine workdir folder: {0}", workdir);
                    Directory.CreateDirectory(workdir);
                }

                enginedata.process = job.Start(tokmgr, engineid, workdir);
                // The job can be cancelled during Start; the engine is still reserved then and the
                // caller must Release it.
                return !job.IsCanceled; // maybe we got cancelled!
            }
            catch (Exception x)
            {
                Log.ASR.ErrorFormat(x, "[Engine {0}] Failed to start execution engine for {1} '{2}'", engineid, job.DbgName, job.DisplayName);
                job.CancelStarting(x.GetInnerExceptionsString(), false);
                return false;
            }
            finally
            {
                // These counters are raised whether the start succeeded, threw or ended cancelled,
                // because the slot stays reserved in every case. Release lowers them again for any
                // still-reserved slot, so each reservation must be paired with one Release.
                PerfMon.SCRScripting.ScriptingHostsActiveCount.Inc();
                PerfMon.SCRScripting.ScriptingHostsActivePerc.Inc();
            }
        }

        /// <summary>
        /// Cancels the given job asynchronously.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="reason">Cancel reason.</param>
        internal void CancelJobAsync(ScriptJob job, string reason)
        {
            job.CancelAsync(reason);
        }

        /// <summary>
        /// Determines whether there is any engine currently idle.
        /// </summary>
        internal bool IsEngineFree()
        {
            return _Engines.ContainsValue(null);
        }

        /// <summary>
        /// Called periodically to check if process behind job has exited.
        /// Returns true if process has exited or exited process not found.
        /// </summary>
        /// <param name="job">The job.</param>
        internal bool HasJobExited(ScriptJob job)
        {
            byte engineid = job.Engine;
            // A failed check returns true so the caller stops polling a job whose engine can't be
            // found.
            if (!Log.ASR.DbgAssertFormat(_Engines.ContainsKey(engineid), "FATAL: Invalid engine ID {0} from Job '{1}'", engineid, job.DisplayName))
                return true;
            var engine = _Engines[engineid];
            if (!Log.ASR.DbgAssertFormat(engine!=null, "FATAL: NULL engine {0} from Job '{1}'", engineid, job.DisplayName))
                return true;
            var proc = engine.process;
            // A reserved engine without a process counts as a finished job.
            if (proc == null)
            {
                Log.ASR.WarnFormat("[Engine {0}] No Process anymore ({1}).", engineid, job.DisplayName);
                job.SetFinished();
                return true;
            }
            try
            {
                if (!proc.HasExited)
                    return false;
            }
            catch (Exception x)
            {
                Log.ASR.ErrorFormat(x, "Exception from Process.HasExited");
                if (x.HResult == -2147467259)
                {
                    // The process can't be queried ("Access is denied"); treating the job as exited would
                    // wrongly complete its stage, so keep it running.
                    Log.ASR.Warn("'Access is denied' workaround: assume NOT exited");
                    return false;
                }
                
                // Any exception other than the one above falls through to the exited path.
                Log.ASR.Error("FATAL: can't check process - must treat like exited!");
            }
            Log.ASR.WarnFormat("[Engine {0}] Process seems to have exited ({1} '{2}').", engineid, job.DbgName, job.DisplayName);
            // The job decides whether it really finished, so this may still return false after the
            // process is gone.
            return job.CheckFinished();
        }

        /// <summary>
        /// Releases the engine of the specified job by killing its associated process, if still running.
        /// Can be called after the exit of the process, but also if it is still running.
        /// Afterwards the engine can be used for another job.
        /// </summary>
        /// <param name="job">The job.</param>
        internal void Release(ScriptJob job)
        {
            byte engineid = job.Engine;
            // Unknown or already-free engines are ignored, so a repeated Release doesn't lower the
            // counters twice.
            if (_Engines.ContainsKey(engineid) && _Engines[engineid]!=null)
            {
                try
                {
                    Log.ASR.InfoFormat("[Engine {0}] releasing...", engineid);
                    var process = _Engines[engineid].process;
                    if (process != null)
                    {
                        if (!process.HasExited)
                        {
                            Log.ASR.ErrorFormat("[Engine {0}] Process not exited - killing...", engineid);
                            process.Kill(); // No WaitForExit() - is done by HasJobExited() when timer thread notices the process has exited.
                        }
                        // Releases the process handle; the process object isn't used after this.
                        process.Close();
                    }
                }
                catch (Exception x)
                {
                    Log.ASR.ErrorFormat(x, "[Engine {0}] {1} ({2}) Error releasing script engine!", engineid, job.DbgName, job.DisplayName);
                }
                finally
                {
                    // Always freed, even if Kill or Close threw, so the engine can be reused.
                    _Engines[engineid] = null;
                    PerfMon.SCRScripting.ScriptingHostsActiveCount.Dec();
                    PerfMon.SCRScripting.ScriptingHostsActivePerc.Dec();
                }
            }
        }







        #region internals

        private class _EngineData
        {
            /// The script execution process associated with this engine.
            public System.Diagnostics.Process process { get; set; }

            public _EngineData()
            {
                process = null;
            }
        }

        // Size of the execution pool: Number of Engines.
        private Dictionary<byte, _EngineData> _Engines;

        private DirectoryInfo _EnginesDir;
        private bool _isShuttingDown;

        #endregion
    }
}
