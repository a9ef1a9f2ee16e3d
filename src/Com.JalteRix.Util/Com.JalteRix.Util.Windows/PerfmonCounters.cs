using System.Diagnostics;
namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// This class allows you to create generic counter items which are more or less WMI objects and can appear in an infinite amount. Simple counters only provide a single item with no access to instance names.
    /// </summary>
    public class PerfmonCounterItems : PerfmonCtr, ItemCounter
    {
        public PerfmonCounterItems(string CategoryName, string CounterName, string CounterDescription) : base(CategoryName, CounterName, CounterDescription) {}
        public PerfmonCounterItems(string CategoryName, string CounterName, string CounterDescription, string InstanceName) : base(CategoryName, CounterName, CounterDescription, InstanceName) {}
        /// <summary>
        /// NumberOfItems32 shows the raw value as it is, so Inc, Dec and Set directly define what a
        /// reader sees.
        /// </summary>
        public override PerformanceCounterType CtrType { get { return PerformanceCounterType.NumberOfItems32; } }
        public void Inc()
        {
            IncValue();
        }
        public void Dec()
        {
            DecValue();
        }
        public void Inc(int delta)
        {
            IncValue(delta);

        }
        public void Set(int val)
        {
            SetValue(val);
        }
    }
    /// <summary>
    /// A counter that allows you to access an infinite number of counters according to the number of instances, e.g. you may count users by connection type.
    /// </summary>
    public class PerfmonCounterInstance : PerfmonCounterItems, HasInstances
    {
        public PerfmonCounterInstance(string CategoryName, string CounterName, string CounterDescription, string InstanceName) : base(CategoryName, CounterName, CounterDescription, InstanceName) { }
        public bool AddInstance(string InstanceName)
        {
            if (_PerfCounter != null)
            {
                // There is one underlying counter, so switching its instance name redirects every
                // later Inc, Dec and Set to that instance. The count is restarted at 0.
                _PerfCounter.InstanceName = InstanceName;
                // Returns false, with nothing created, when the underlying counter is null.
                _PerfCounter.RawValue = 0;
                return true;
            }
            return false;
        }
        public void RemoveInstance(string InstanceName)
        {
            if (_PerfCounter != null)
            {
                // The counter is left pointing at the removed instance, so pick another instance
                // before writing again.
                _PerfCounter.InstanceName = InstanceName;
                _PerfCounter.RemoveInstance();
            }
        }
    }
    /// <summary>
    /// A counter that keeps track of a rate of values, which maight be a number of operations per seconds etc., which is provided by Windows.
    /// </summary>
    public class PerfmonCounterRate : PerfmonCounterItems
    {
        public PerfmonCounterRate(string CategoryName, string CounterName, string CounterDescription) : base(CategoryName, CounterName, CounterDescription) { }
        /// <summary>
        /// Windows divides the raw-value change between two samples by the elapsed time, so callers
        /// only count events and never compute a rate.
        /// </summary>
        public override PerformanceCounterType CtrType { get { return PerformanceCounterType.RateOfCountsPerSecond32; } }
    }
    /// <summary>
    /// A counter for keeping track of CPU usage of a process, for example.
    /// </summary>
    public class PerfmonCounterUsage : PerfmonCtr, UsageCounter
    {
        public PerfmonCounterUsage(string CategoryName, string CounterName, string CounterDescription) : base(CategoryName, CounterName, CounterDescription) { }
        public override PerformanceCounterType CtrType { get { return PerformanceCounterType.CounterTimer; } }
        /// <summary>
        /// Adds TimeSpan ticks, which are 100-nanosecond units.
        /// </summary>
        public void Inc(System.TimeSpan usage) { IncValue(usage.Ticks); }
    }

    public class PerfmonCounterDuration : PerfmonBasedCtr, DurationCounter
    {
        public PerfmonCounterDuration(string CategoryName, string CounterName, string CounterDescription) : base(CategoryName, CounterName, CounterDescription, "") { }
        public override PerformanceCounterType CtrType { get { return PerformanceCounterType.AverageTimer32; } }
        public void Inc(System.TimeSpan duration)
        {
            // The base counts operations, so readers see the total duration divided by the number
            // of calls.
            BaseCounter.Inc();
            // AverageTimer32 expects Stopwatch ticks. Example: with a Stopwatch.Frequency of
            // 3,000,000, one second (10,000,000 TimeSpan ticks) adds 3,000,000.
            IncValue((long)(duration.Ticks * ((double)Stopwatch.Frequency / System.TimeSpan.TicksPerSecond)));
        }
    }

    public class PerfmonCounterPerc : PerfmonBasedCtr, PercentCounter
    {
        public PerfmonCounterPerc(string CategoryName, string CounterName, string CounterDescription) : base(CategoryName, CounterName, CounterDescription, "") { }
        public override PerformanceCounterType CtrType { get { return PerformanceCounterType.RawFraction; } }
        public void Set(int newValue, int baseValue)
        {
            // Both values are written under one lock, so a concurrent Set in this class cannot
            // interleave a base from one call with a value from another.
            lock (_syncobj)
            {
                BaseCounter.Set(baseValue);
                SetValue(newValue);
            }
        }
        public void Inc(bool doCount)
        {
            // The base counts every call and the value counts only hits. Example: 3 hits out of 4
            // calls shows as 75%.
            BaseCounter.Inc();
            if (doCount)
                IncValue();
        }
        public void Inc(int delta, bool doCount)
        {
            // Adds delta to both counters for hits, and only to the base for misses.
            BaseCounter.Inc(delta);
            if (doCount)
                IncValue(delta);
        }
    }
}
