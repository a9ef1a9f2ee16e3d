using Com.JalteRix.Util.Logging;
using System.Diagnostics;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// ElapsedTime counter: the raw value holds a start timestamp and Perfmon shows the time
    /// elapsed since then.
    /// </summary>
    public class PerfmonElapsed : PerfmonCtr, ElapsedCounter
    {
        public PerfmonElapsed(string CategoryName, string CounterName, string CounterDescription)
            : base(CategoryName, CounterName, CounterDescription)
        {
        }

        #region Properties

        /// <inhertdoc />
        public override PerformanceCounterType CtrType
        {
            get { return PerformanceCounterType.ElapsedTime; }
        }

        #endregion

        #region Functions

        /// <summary>
        ///  Counts a value that represents when an operation started or stopped. The counter tracks the clock time in milliseconds.
        /// </summary>
        public void Start()
        {
            // Stored as a Stopwatch timestamp, so the elapsed time is taken on the high-resolution
            // clock.
            SetValue(Stopwatch.GetTimestamp());
        }

        /// <inhertdoc />
        public override void Reset()
        {
            // Resetting restarts the elapsed time from now instead of writing zero as a start
            // time.
            Start();
        }

        #endregion
    }
}
