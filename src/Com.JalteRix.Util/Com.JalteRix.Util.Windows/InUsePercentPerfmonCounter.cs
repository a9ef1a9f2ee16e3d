/*
 * Exposes a Perfmon RawFraction counter whose numerator is this object and whose denominator is
 * the inherited base counter. Inc, Dec and Set move the numerator, and IncBase, DecBase and
 * SetBase move the denominator, so Perfmon shows value divided by base as a percentage.
 */
using Com.JalteRix.Util.Logging;
using System.Diagnostics;

namespace Com.JalteRix.Util.Windows
{
    public class PerfmonInUsePerc : PerfmonBasedCtr, InUsePercCounter, ItemCounter
    {
        public PerfmonInUsePerc(string CategoryName, string CounterName, string CounterDescription)
            : base(CategoryName, CounterName, CounterDescription)
        { }

        #region Properties

        /// <inhertdoc />
        public override PerformanceCounterType CtrType
        {
            // RawFraction is shown as value / base × 100; for example, 3 in use with a base of 12
            // shows 25%.
            get { return PerformanceCounterType.RawFraction; }
        }

        #endregion

        #region Methods
        public void Set(int newValue, int baseValue)
        {
            // This takes the same lock as Reset, so the base and the value change as a pair. The
            // single-value methods below update without this lock.
            lock (_syncobj)
            {
                BaseCounter.Set(baseValue);
                SetValue(newValue);
            }

        }

        #region InUsePercCounter Members

        /// <inhertdoc />
        public void Inc()
        {
            this.IncValue();
        }

        /// <inhertdoc />
        public void Dec()
        {
            this.DecValue();
        }

        /// <inhertdoc />
        public void Inc(int delta)
        {
            this.IncValue(delta);
        }

        /// <inhertdoc />
        public void Set(int val)
        {
            this.SetValue(val);
        }

        /// <inhertdoc />
        public void IncBase()
        {
            this.BaseCounter.Inc();
        }

        /// <inhertdoc />
        public void DecBase()
        {
            this.BaseCounter.Dec();
        }

        /// <inhertdoc />
        public void IncBase(int delta)
        {
            this.BaseCounter.Inc(delta);
        }

        /// <inhertdoc />
        public void SetBase(int baseValue)
        {
            this.BaseCounter.Set(baseValue);
        }

        #endregion

        #endregion
    }
}
