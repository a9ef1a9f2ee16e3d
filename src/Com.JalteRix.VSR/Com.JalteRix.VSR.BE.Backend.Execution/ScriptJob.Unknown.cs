/*
 * Handles scripts of an unrecognised type: starting such a job returns whatever the base
 * CancelStart gives for a message naming the script, cancelling does nothing, and result
 * collection yields null.
 */
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using System.Diagnostics;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.Backend.Execution
{
    /// <summary>
    /// ScriptJob implementation for UNKNOWN Script types.
    /// </summary>
    class ScriptJobUnknown : ScriptJob
    {
        public ScriptJobUnknown(AppEnv appenv,
            Com.JalteRix.Util.Entities.Framework.EntityContext officialContext,
            Com.JalteRix.Util.Windows.CItem access, Com.JalteRix.Util.Windows.CItem token, IStagingMgr stamgr,
            JobControl job, RunParams runParams, Target target)
            : base(appenv, officialContext, access, token, stamgr, job, runParams, target, null)
        {
        }

        /// <summary>
        /// Always fails as unknown scripts cannot be run.
        /// </summary>
        protected override Process DoStart(string workdir, ITokenMgr tokmgr,
                                            Com.JalteRix.Util.Windows.CItem access,
                                            Com.JalteRix.Util.Windows.CItem token,
                                            ScriptItem script, string stagefile)
        {
            // The false flag is passed unchanged to the base CancelStart, and no process is ever
            // created here.
            return CancelStart("Unknown script type - unable to execute script: " + script.DisplayName, false);
        }

        /// <summary>
        /// There is nothing to stop, because DoStart never launches a process.
        /// </summary>
        protected override void DoCancelAsync(string workdir, string reason)
        {
        }

        protected override JobControl DoGetResults(string workdir, Com.JalteRix.VSR.Base.Services.ServiceEventLogger eventlog)
        {
            // No job record is returned, since nothing was executed.
            return null;
        }
    }
}
