/*
 * Declares a receiver for job results that takes one JobControl or a sequence of them and returns
 * a success flag.
 */
using System.Collections.Generic;

using Com.JalteRix.Util.Machine;
using Com.JalteRix.Util.Timing;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.Base.Services
{
    public interface IActionReportMgr
    {
        bool Add(IEnumerable<JobControl> jobControls);

        bool Add(JobControl jobControl);
    }
}
