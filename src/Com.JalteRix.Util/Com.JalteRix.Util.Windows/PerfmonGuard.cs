/*
 * Guard objects that update Perfmon counters around a section of work. PerfmonResourceHelper
 * raises its in-use counters when it is constructed; in LeaveNotify it lowers them again and adds
 * the given duration to its time counters. PerfmonDoneHelper changes nothing until LeaveNotify,
 * and then records one finished item. A counter passed as null is skipped, and each helper starts
 * its own timer, which it exposes as Elapsed.
 */
using Com.JalteRix.Util.Util;

using System;

namespace Com.JalteRix.Util.Windows
{
    public class PerfmonResourceHelper : SectionGuard
    {
        private ASRuntime _start;
        private PerfmonCounterItems _InUseCount;
        private PerfmonInUsePerc _InUsePerc;
        private PerfmonCounterDuration _AvgUsedTime;
        private PerfmonCounterUsage _MSUsedPerc;

        public PerfmonResourceHelper(PerfmonCounterItems inUseCount, PerfmonCounterDuration avgUsedTime = null,
            PerfmonInUsePerc inUsePerc = null, PerfmonCounterUsage msUsedPerc = null)
        {
            _InUseCount = inUseCount;
            _InUsePerc = inUsePerc;
            _AvgUsedTime = avgUsedTime;
            _MSUsedPerc = msUsedPerc;
            // The counters are raised at construction, so they include this section while it runs.
            // For example, two overlapping sections show 2 until one of them reaches LeaveNotify
            // and calls Dec.
            if (_InUseCount != null)
                _InUseCount.Inc();
            if (_InUsePerc != null)
                _InUsePerc.Inc();
            _start = new ASRuntime();
        }

        public TimeSpan Elapsed { get { return _start.Elapsed; } }

        protected override void LeaveNotify(TimeSpan duration)
        {
            if (_InUseCount != null)
                _InUseCount.Dec();
            if (_InUsePerc != null)
                _InUsePerc.Dec();
            // Both time counters receive the duration passed to LeaveNotify, not this helper's own
            // Elapsed.
            if (_AvgUsedTime != null)
                _AvgUsedTime.Inc(duration);
            if (_MSUsedPerc != null)
                _MSUsedPerc.Inc(duration);
        }
    }

    public class PerfmonDoneHelper : SectionGuard
    {
        private ASRuntime _start;
        private PerfmonCounterItems _DoneCount;
        private PerfmonCounterPerc _DonePerc;
        private bool _IsPerc;

        public PerfmonDoneHelper(PerfmonCounterItems doneCount, PerfmonCounterPerc donePerc = null, bool isPerc = false)
        {
            _DoneCount = doneCount;
            _DonePerc = donePerc;
            _IsPerc = isPerc;
            _start = new ASRuntime();
        }

        public TimeSpan Elapsed { get { return _start.Elapsed; } }

        protected override void LeaveNotify(TimeSpan duration)
        {
            if (_DoneCount != null)
                _DoneCount.Inc();
            if (_DonePerc != null)
                _DonePerc.Inc(_IsPerc);
        }
    }
}
