// Stand-in of the Windows performance counters: categories and counter values live in this process's memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Diagnostics
{
    public enum PerformanceCounterType
    {
        NumberOfItems32, NumberOfItems64, RateOfCountsPerSecond32, CounterTimer, AverageTimer32, AverageCount64, AverageBase,
        RawFraction, RawBase, ElapsedTime, SampleCounter, SampleFraction, SampleBase,
        CounterMultiTimer, CounterMultiTimer100Ns, CounterMultiTimerInverse, CounterMultiTimer100NsInverse, CounterMultiBase
    }

    public enum PerformanceCounterCategoryType
    {
        SingleInstance,
        MultiInstance
    }

    public class CounterCreationData
    {
        public CounterCreationData(string counterName, string counterHelp, PerformanceCounterType counterType)
        {
            CounterName = counterName;
            CounterHelp = counterHelp;
            CounterType = counterType;
        }

        public string CounterName { get; private set; }
        public string CounterHelp { get; private set; }
        public PerformanceCounterType CounterType { get; private set; }
    }

    public class CounterCreationDataCollection : List<CounterCreationData>
    {
    }

    public static class PerformanceCounterCategory
    {
        // category -> counter -> instance -> value
        internal static readonly Dictionary<string, Dictionary<string, Dictionary<string, long>>> _Categories =
            new Dictionary<string, Dictionary<string, Dictionary<string, long>>>(StringComparer.OrdinalIgnoreCase);

        public static bool Exists(string categoryName)
        {
            lock (_Categories) { return _Categories.ContainsKey(categoryName); }
        }

        public static bool CounterExists(string counterName, string categoryName)
        {
            lock (_Categories)
            {
                Dictionary<string, Dictionary<string, long>> counters;
                return _Categories.TryGetValue(categoryName, out counters) && counters.ContainsKey(counterName);
            }
        }

        public static void Create(string categoryName, string categoryHelp, PerformanceCounterCategoryType type, CounterCreationDataCollection counters)
        {
            lock (_Categories)
            {
                if (_Categories.ContainsKey(categoryName))
                    throw new InvalidOperationException("Category " + categoryName + " already exists");
                // The category type and each counter's type are not stored, so every counter acts
                // as a plain stored number, with no per-type behaviour.
                _Categories[categoryName] = counters.ToDictionary(c => c.CounterName, c => new Dictionary<string, long>(), StringComparer.OrdinalIgnoreCase);
            }
        }

        public static void Delete(string categoryName)
        {
            lock (_Categories)
            {
                if (!_Categories.Remove(categoryName))
                    throw new InvalidOperationException("Category " + categoryName + " does not exist");
            }
        }
    }

    public class PerformanceCounter : IDisposable
    {
        private readonly Dictionary<string, long> _instances;

        /// <summary>
        /// The readOnly flag is ignored and the instance name is not checked against the category
        /// type. The .NET class rejects writes through a read-only counter and rejects an instance
        /// name on a single-instance category, both with InvalidOperationException.
        /// </summary>
        public PerformanceCounter(string categoryName, string counterName, string instanceName, bool readOnly)
        {
            lock (PerformanceCounterCategory._Categories)
            {
                Dictionary<string, Dictionary<string, long>> counters;
                if (!PerformanceCounterCategory._Categories.TryGetValue(categoryName, out counters) || !counters.TryGetValue(counterName, out _instances))
                    throw new InvalidOperationException(string.Format("Counter {0}\\{1} does not exist", categoryName, counterName));
            }
            InstanceName = instanceName ?? "";
        }

        public string InstanceName { get; set; }

        public long RawValue
        {
            get { lock (_instances) { long v; return _instances.TryGetValue(InstanceName, out v) ? v : 0; } }
            set { lock (_instances) { _instances[InstanceName] = value; } }
        }

        public long IncrementBy(long value)
        {
            lock (_instances) { return RawValue = RawValue + value; }
        }

        public long Increment() { return IncrementBy(1); }
        public long Decrement() { return IncrementBy(-1); }

        /// <summary>The raw value (no rates or averages are computed here).</summary>
        public float NextValue()
        {
            return RawValue;
        }

        public void RemoveInstance()
        {
            lock (_instances) { _instances.Remove(InstanceName); }
        }

        public void Dispose()
        {
        }
    }
}
