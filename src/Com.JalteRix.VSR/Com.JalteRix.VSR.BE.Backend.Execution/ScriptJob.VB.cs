/*
 * Runs a staged VBScript file on the local machine through the Windows Script Host console runner,
 * cscript, and gathers its output. DoStart copies the staged file into a TEMP folder under the
 * common documents directory, checks the target and the argument length, and optionally applies
 * run-as credentials. It then launches the process with stdout and stderr read asynchronously. The
 * event handlers append lines to _output and _errorOut and record a nonzero exit code, and
 * DoGetResults later folds those buffers into the job record.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.IO;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.Backend.Execution
{
    /// <summary>
    /// Implements a job to execute a VB script.
    /// </summary>
    class ScriptJobVB : ScriptJob
    {
        public ScriptJobVB(AppEnv appenv,
            Com.JalteRix.Util.Entities.Framework.EntityContext officialContext,
            Com.JalteRix.Util.Windows.CItem access, Com.JalteRix.Util.Windows.CItem token, IStagingMgr stamgr,
            JobControl job, RunParams runParams, Target target)
            : base(appenv, officialContext, access, token, stamgr, job, runParams, target, null)
        {
        }

        /// <summary>
        /// Records the job's input as the raw parameter values, one per line, with the keys
        /// dropped; values "a" and "b" give "a", a newline, then "b".
        /// </summary>
        protected override void SetInParams()
        {
            var argList = from p in _MyRunParams.RawParams
                          select p.Value.Value;

            _Job.InParams = string.Join(Environment.NewLine, argList);
        }

        /// <summary>
        /// Cancel the execution of the script by terminating the underlying process
        /// </summary>
        protected override void DoCancelAsync(string workdir, string reason)
        {
            Cancel(reason);
        }

        // Begin executing the script, return immediately.
        protected override Process DoStart(string workdir, ITokenMgr tokmgr,
                                Com.JalteRix.Util.Windows.CItem access,
                                Com.JalteRix.Util.Windows.CItem token,
                                ScriptItem script, string stagefile)
        {
            // Setup
            PSScript ps = script as PSScript;
            string src = stagefile;
            string tmpssript = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            tmpssript = System.IO.Path.Combine(tmpssript, "TEMP");

            // The copy is named after the script's display name, so scripts with the same display
            // name share one path, and the overwriting File.Copy replaces whatever file is there.
            _scriptfilePath = Path.Combine(tmpssript, ps.DisplayName);

            try
            {
                Directory.CreateDirectory(tmpssript);
                File.Copy(src, _scriptfilePath, true);
            }
            catch (Exception e)
            {
                string err = string.Format("FileSystem Error at {0} - {1}", _scriptfilePath, e.Message);
                return _CancelStart(err);
            }

            // Only the local execution target is accepted; the copy already exists at this point,
            // so _CancelStart removes it again.
            if (_EffectiveTarget.ID != WellKnownIDs.ID_TARGETITEM_LOCALEXECUTION)
            {
                string err = string.Format("VBScript Invalid Target. Id: {0} - {1}", _EffectiveTarget.ID.ToString(), ScriptJob.GetTargetName(_EffectiveTarget));
                return _CancelStart(err);
            }

            string arguments = string.Empty;
            int numberOfRawParams = _MyRunParams.RawParams.Count;
            // The assert only reports more than one value. The loop keeps the last non-empty value
            // it sees, and an empty value never overwrites an earlier one.
            Log.ASR.DbgAssertFormat(numberOfRawParams <= 1, "Too many arguments for VBS: {0}", numberOfRawParams);
            foreach (var p in _MyRunParams.RawParams.Keys)
            {
                ScriptValue val = _MyRunParams.RawParams[p];
                if (!string.IsNullOrEmpty(val.Value))
                    arguments = val.Value;
            }

            // Use Windows Scripting Host for vbs: aka CSCRIPT
            ProcessStartInfo startinfo = new ProcessStartInfo();
            startinfo.FileName = "Cscript";
            // //I selects interactive mode and //Nologo suppresses the banner. The script path is
            // quoted but the argument is appended as-is, so a value "a b" with script path P gives
            // ` //I //Nologo "P" a b`, which reaches the script as two arguments.
            startinfo.Arguments = " //I //Nologo \"" + _scriptfilePath + "\" " + arguments;
            // The length counts the whole argument string, including the leading space, so 32699
            // characters or more are refused.
            if (startinfo.Arguments.Length >= 32699)
            {
                string err = string.Format("VBScript argument list is too long ({0}). Length must be less than 32699 characters. Argument list: {1}",
                    startinfo.Arguments.Length, startinfo.Arguments);
                return _CancelStart(err);
            }
            startinfo.WorkingDirectory = tmpssript;
            startinfo.ErrorDialog = false;
            // UseShellExecute must be false for stream redirection and for the UserName, Domain
            // and Password settings to take effect.
            startinfo.UseShellExecute = false;
            startinfo.RedirectStandardOutput = true;
            startinfo.RedirectStandardError = true;
            startinfo.WindowStyle = ProcessWindowStyle.Hidden;
            startinfo.CreateNoWindow = true;

            UserCredentials user = _EffectiveUser;
            if (user != null)
            {
                string msg = "";
                using (var cred = GetRunAs(user, tokmgr, out msg))
                {
                    // A missing credential aborts the start, and the reason text from GetRunAs is
                    // included in the error.
                    if (cred == null)
                    {
                        string errMsg = string.Format("Unable to start script as user '{0}': Failed to retrieve RunAs credential ({1}). Reason: {2}",
                                                        user.Username, user.CredManKey, msg);
                        return _CancelStart(errMsg);
                    }
                    startinfo.UserName = cred.UserName.GetWinUsername();
                    startinfo.Domain = cred.UserName.GetWinDomain();
                    startinfo.Password = cred.Password;
                    Log.ASR.WarnFormat("Running VB as '{0}'-> {1}", user.DisplayName, cred.UserName);
                }
            }

            Process proc = new Process();
            proc.StartInfo = startinfo;
            // EnableRaisingEvents is needed for Exited to fire, and all handlers are attached
            // before Start so no event is missed.
            proc.EnableRaisingEvents = true;
            proc.Exited += ProcessExited;
            proc.OutputDataReceived += ProcessOutputDataReceived;
            proc.ErrorDataReceived += ProcessErrorDataReceived;

            // Start the process. Output will be collected asynchronously.
            Log.ASR.InfoFormat("*** Starting script on '{0}' as '{1}': '{2}'",
                                _Job.InTarget, _Job.InUser, DisplayName);
            try
            {
                if (proc.Start())
                {
                    // Asynchronous reading has to begin after Start; only then are the data events
                    // raised for each line.
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    return proc;
                }
            }
            catch (Exception e)
            {
                return _CancelStart("Error: unable to start script. - " + e.Message);
            }

            return _CancelStart("Error: unable to start script.");
        }

        /// <summary>
        /// Each failed start in DoStart comes through here, so the temporary copy is deleted and a
        /// warning is logged before the base CancelStart result is returned.
        /// </summary>
        private Process _CancelStart(string msg)
        {
            _RemoveTempScript();
            Log.ASR.WarnFormat("*** Unable to run VB script on '{0}': {1} ({2})",
                                _Job.InTarget, msg, DisplayName);
            return CancelStart(msg, false);
        }

        // Handle the items emitted on StdErr stream
        string _errorOut = string.Empty;
        private void ProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Each non-empty stderr line is appended and counted as one error, so three lines
            // raise OutNumErrors by three.
            if (!string.IsNullOrEmpty(e.Data))
            {
                _errorOut += e.Data + Environment.NewLine;
                _Job.OutNumErrors++;
            }
        }

        // Handle the items emitted on StdOut stream
        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                _output += e.Data + Environment.NewLine;
            }
        }

        // Called when process is exited.
        private void ProcessExited(object sender, EventArgs e)
        {
            CalcBaseRuntime();

            Process proc = sender as Process;
            // A nonzero exit code adds one more error on top of any stderr lines and marks the job
            // failed.
            if (proc != null && proc.ExitCode != 0)
            {
                this._Job.OutNumErrors++;
                this._Job.IsError = true;
                this._Job.OutErrorString += string.Format("Windows Scripting Host exited with ErrorCode: {0}\r\n", 
                                                proc.ExitCode);
            }

            _RemoveTempScript();
        }

        /// <summary>
        /// Deletion failures are only logged, so cleanup never throws to its caller; an empty path
        /// skips the delete.
        /// </summary>
        private void _RemoveTempScript()
        {
            try
            {
                if (!string.IsNullOrEmpty(_scriptfilePath))
                    File.Delete(_scriptfilePath);
            }
            catch (Exception e)
            {
                Log.ASR.WarnFormat(e, "Could not remove temporary script file '{0}'", _scriptfilePath);
            }
        }

        /// <see cref="ScriptJob.DoGetResults"/>
        string _scriptfilePath = string.Empty;
        /// <summary>
        /// Holds the accumulated stdout lines, each followed by a newline; empty lines are dropped
        /// by the handler.
        /// </summary>
        string _output = string.Empty;
        protected override JobControl DoGetResults(string workdir, Com.JalteRix.VSR.Base.Services.ServiceEventLogger eventlog)
        {
            // Waits two seconds before reading the buffers the asynchronous handlers fill; lines
            // arriving after this point are left out of the report.
            Thread.Sleep(2000);
            // Any stderr text at all marks the job as failed, even when the exit code was zero.
            if (!string.IsNullOrEmpty(_errorOut))
            {
                this._Job.IsError = true;
                this._Job.OutErrorString += string.Format("Error: {0}\r\n",_errorOut);
            }
            this._Job.OutReportString += _output;
            return this._Job;
        }
    }
}
