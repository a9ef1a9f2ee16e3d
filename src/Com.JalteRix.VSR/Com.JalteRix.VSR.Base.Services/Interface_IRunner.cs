using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using System;

namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// Service Interface
    /// </summary>
    public interface IRunner
    {
        /// <summary>
        /// runflags, accountingAction and query default to null, so callers may pass only para and
        /// options; implementations must accept all three being null.
        /// </summary>
        JobControl RunJob(ActionParams para, string[] options, int[] runflags = null, ActionContextItem accountingAction = null, SelectionQuery query = null);

        /// <summary>
        /// Cancel a Job in the Queued state.
        /// </summary>
        Boolean CancelJob(RequestInfo req, JobControl job, String reason);

        /// <summary>
        /// Count the number of queued jobs. If > 0 there are jobs queued.
        /// </summary>
        int CanEnqueueJob();

        /// <summary>
        /// Get the ActionContext by name
        /// </summary>
        ActionContext NameToAction(String name);

        /// <summary>
        /// Fill this Jobcontrol with expanded fields
        /// </summary>
        JobControl ToDetailed(JobControl job);
    }
}
