/*
 * Wraps one Windows performance counter, named by category, counter and instance, which derived
 * classes drive through protected set, increment and decrement helpers. Open creates a writable
 * PerformanceCounter only when the counter exists in its category, and Close clears and disposes
 * it. Before a successful Open and after Close, reads return 0 and writes are skipped. Each helper
 * copies the field into a local first, so its null check and its call use the same reference even
 * if Close clears the field in between.
 */
using System;
using System.Diagnostics;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// Base of all performance counters. A counter counts once opened on an installed category;
    /// before that, or when its category is missing, it stays inert.
    /// </summary>
    public abstract class PerfmonCtr : IPerfmonCtr, IDisposable
    {
        protected PerformanceCounter _PerfCounter;
        private bool _disposed;

        protected PerfmonCtr(string CategoryName, string CounterName, string CounterDescription)
            : this(CategoryName, CounterName, CounterDescription, "")
        {
        }

        protected PerfmonCtr(string CategoryName, string CounterName, string CounterDescription, string InstanceName)
        {
            this.CategoryName = CategoryName;
            this.CounterName = CounterName;
            this.CounterDescription = CounterDescription;
            // A null instance name is stored as the empty string, the same value the shorter
            // constructor passes.
            this.InstanceName = InstanceName ?? "";
        }

        public string CategoryName { get; private set; }
        public string CounterDescription { get; private set; }
        public string CounterName { get; private set; }
        public string InstanceName { get; private set; }

        public abstract PerformanceCounterType CtrType { get; }

        /// <returns>1 when the counter is open, 0 when its category or counter is not installed</returns>
        public virtual int Open()
        {
            // Calling Open again is harmless, because an already open counter returns 1 without
            // checking the category again.
            if (_PerfCounter != null)
                return 1;
            try
            {
                // When the category is missing, CounterExists can throw, and the catch turns that
                // into a logged 0 as well.
                if (!PerformanceCounterCategory.CounterExists(CounterName, CategoryName))
                    return 0;
                // Passing readOnly false makes the counter writable, which the RawValue and
                // Increment helpers need.
                _PerfCounter = new PerformanceCounter(CategoryName, CounterName, InstanceName, false);
                return 1;
            }
            catch (Exception ex)
            {
                Log.Util.WarnFormat(ex, "Performance counter '{0}\\{1}' not opened", CategoryName, CounterName);
                return 0;
            }
        }

        public virtual void Close()
        {
            // The field is cleared before disposing, so the helpers see null instead of reaching a
            // disposed counter through the field.
            var counter = _PerfCounter;
            _PerfCounter = null;
            if (counter != null)
                counter.Dispose();
        }

        public virtual void Reset()
        {
            SetValue(0);
        }

        public float GetValue()
        {
            var counter = _PerfCounter;
            // NextValue calculates the value according to the counter type, and counters that need
            // two samples give 0 on their first read.
            return (counter == null) ? 0 : counter.NextValue();
        }

        protected void SetValue(long value)
        {
            var counter = _PerfCounter;
            if (counter != null) counter.RawValue = value;
        }

        protected void IncValue()
        {
            var counter = _PerfCounter;
            if (counter != null) counter.Increment();
        }

        protected void IncValue(long value)
        {
            var counter = _PerfCounter;
            if (counter != null) counter.IncrementBy(value);
        }

        protected void DecValue()
        {
            var counter = _PerfCounter;
            if (counter != null) counter.Decrement();
        }

        public void Dispose()
        {
            // The _disposed flag turns a repeated Dispose into a no-op.
            if (_disposed) return;
            _disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Close();
        }
    }
}
