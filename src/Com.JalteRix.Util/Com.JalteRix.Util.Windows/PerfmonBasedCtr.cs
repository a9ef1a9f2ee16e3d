/*
 * Base class for Perfmon counters that need a second, denominator counter. Each instance creates a
 * companion counter in the same category and instance, named after its own counter with a "_BASE"
 * suffix. Reset, Open, Close and Dispose forward to that companion as well as to this counter.
 * Once Close has run, the companion reference is null and GetValueBase reports 0.
 */
using Com.JalteRix.Util.Util;
using System;

namespace Com.JalteRix.Util.Windows
{
    public abstract class PerfmonBasedCtr : PerfmonCtr, IDisposable
    {
        #region Member

        protected PerfmonCounterItems BaseCounter = null;

        #endregion

        #region Constructors

        protected PerfmonBasedCtr(string CategoryName, string CounterName, string CounterDescription, string InstanceName = "")
            : base(CategoryName, CounterName, CounterDescription, InstanceName)
        {
            // The companion shares this counter's category and instance name; the suffix keeps the
            // two counter names distinct.
            BaseCounter = new PerfmonCounterItems(CategoryName, CounterName + "_BASE", "BASE", InstanceName);
        }

        #endregion

        #region Business Logic

        /// <summary>
        /// Returns the recent base value from the performance counter
        /// </summary>
        /// <returns>Base counter value</returns>
        public float GetValueBase()
        {
            return (BaseCounter == null) ? 0 : BaseCounter.GetValue();
        }

        #endregion

        /// <summary>
        /// This lock guards paired value and base updates, and subclasses lock it too, as
        /// PerfmonInUsePerc.Set does.
        /// </summary>
        protected readonly object _syncobj = new object();
        #region Overrides of PerfmonCtr

        public override void Reset()
        {
            lock (_syncobj)
            {
                if (BaseCounter != null)
                    BaseCounter.Reset();
                base.Reset();
            }
        }

        public override int Open()
        {
            // This sums the counts reported by the base counter's Open and by this counter's own
            // Open.
            int count = 0;
            if (BaseCounter != null)
                count += BaseCounter.Open();
            count += base.Open();

            return count;
        }

        public override void Close()
        {
            if (BaseCounter != null)
                BaseCounter.Close();
            // Setting the reference to null makes later Reset, Open and GetValueBase skip the base
            // counter.
            BaseCounter = null;
            base.Close();
        }

        #endregion

        #region Overrides of Object

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (BaseCounter != null)
                {
                    BaseCounter.Close();
                    BaseCounter.Dispose();
                    BaseCounter = null;
                }
            }
            Dispose();
        }

        #endregion
    }
}
