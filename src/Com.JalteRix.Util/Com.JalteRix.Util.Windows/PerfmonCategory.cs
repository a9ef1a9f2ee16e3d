using System;
using System.Collections.Generic;
using System.Diagnostics;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// Defines and creates a performance counter category.
    /// </summary>
    public class PerfmonCategory
    {
        /// <summary>
        /// Collection of performance counter definition defining a category
        /// </summary>
        private CounterCreationDataCollection _PerfmonData;
        /// <summary>
        /// When true, CreateCategory deletes an existing category of the same name before creating
        /// it.
        /// </summary>
        private bool _recreate;

        /// <summary>
        /// Initializes a category which can be created by counterCreationDataCollection.
        /// </summary>
        /// <param name="recreate">Delete an existing category and create it again</param>
        public PerfmonCategory(bool recreate = false)
        {
            _recreate = recreate;
            _PerfmonData = new CounterCreationDataCollection();
        }

        /// <summary>
        /// Add a new counter with the given parameters to the category definitions.
        /// </summary>
        /// <param name="CounterName">Factual counter name</param>
        /// <param name="CounterHelp">Name description of the counter</param>
        /// <param name="CounterType">Special type name of the performance indicator</param>
        /// <returns>The number of counters created (1 if this is a simple counter, 2 if this counter needs a base counter as for percentage indicators)</returns>
        public int AddCounter(string CounterName, string CounterHelp, PerformanceCounterType CounterType)
        {
            int cnt = 0;
            // Don't allow to create Counters if PerfmonData hasn't been initialized!
            if (_PerfmonData == null) return cnt;

            // Create Counter
            CounterCreationData newCounter = new CounterCreationData(CounterName, CounterHelp, CounterType);
            // A base counter must come directly after the counter it serves, so both are added
            // here in one step with nothing in between.
            _PerfmonData.Add(newCounter);
            cnt++;

            // Some counters need another counter to calculate values, which we create on demand
            PerformanceCounterType CounterBaseType = GetBaseType(CounterType);
            // GetBaseType returns the input type when no base is needed. For example, "Requests"
            // of type RawFraction also adds "Requests_BASE" of type RawBase, and 2 is returned.
            if (CounterBaseType != CounterType)
            {
                // NOTE: InstanceName stays empty!
                _PerfmonData.Add(new CounterCreationData(CounterName + "_BASE", "BASE", CounterBaseType));
                cnt++;
            }

            // We're done here ...
            return cnt;
        }

        /// <summary>
        /// Adds all counters defined through Windows.Diagnostics.PerfmonCtr instances in the ctrs collection.
        /// </summary>
        /// <returns>The number of Counters added.</returns>
        public int AddCounters(IList<PerfmonCtr> ctrs)
        {
            int cnt = 0;
            // ctrs must not be null. Counters are added even when an assertion below fails; the
            // assertions only check that a PerfmonBasedCtr got a base counter and any other
            // counter got none.
            foreach (PerfmonCtr ctr in ctrs)
            {
                int added = AddCounter(ctr.CounterName, ctr.CounterDescription, ctr.CtrType);
                if (ctr is PerfmonBasedCtr)
                {
                    Log.Util.DbgAssertFormat(added == 2, "PerfmonBasedCtr must have base counter, but size is {0}", added);
                }
                else
                {
                    Log.Util.DbgAssertFormat(added == 1, "Simple counter must have size 1, but size is {0}", added);
                }
                cnt += added;
            }
            return cnt;
        }

        /// <summary>
        /// Create a Performance counter within the Application category.
        /// </summary>
        /// <param name="CategoryName">Name of the category holding the added counters (e.g. Error/sec, Status/min, ...)</param>
        /// <param name="CategoryHelp">Simple text explaining what those counters are used for</param>
        /// <param name="HasInstances">True, if the counters incorporate counters spanning more than one Instance.<br/>
        ///  False, if only simple counters w/o instances are needed (but you could add instance counters that use the default instance - this seems to be only possible from .NET code).
        /// </param>
        /// <returns>Returns 1 if this category could be added, 
        /// and 0 in case this category already exists (even if the selected recrecreate was true but the category could not be deleted) or otherwise (see Log).</returns>
        public int CreateCategory(string CategoryName, string CategoryHelp, bool HasInstances)
        {
            // Exists runs outside the try, so its exceptions, for example for an empty name, reach
            // the caller.
            if (PerformanceCounterCategory.Exists(CategoryName))
            {
                if (this._recreate)
                {
                    // The result is not checked. If deletion fails, Create below throws because
                    // the category still exists, and 0 is returned.
                    DeleteCategory(CategoryName);
                }
                else
                {
                    Log.Util.ErrorFormat("Failed to create Counter category '{0}' - does already exist", CategoryName);
                    return 0;
                }
            }
            try
            {
                // This uses every counter added so far. The collection is never cleared, so a
                // second call creates the same set again.
                PerformanceCounterCategory.Create(CategoryName, CategoryHelp,
                    HasInstances ? PerformanceCounterCategoryType.MultiInstance : PerformanceCounterCategoryType.SingleInstance,
                    _PerfmonData);
                Log.Util.InfoFormat("Counter category '{0}' created with {1} counters.", CategoryName, _PerfmonData.Count);
                return 1;
            }
            catch (Exception e)
            {
                Log.Util.ErrorFormat(e, "Failed to create Counter category '{0}'", CategoryName);
            }
            return 0;
        }

        /// <summary>
        /// Deletes a performance counter by name
        /// Returns 1 if the performance counter could be deleted and 0 if the performance counter does not exist.
        /// </summary>
        public static int DeleteCategory(string CategoryName)
        {
            // Returns 0 both when the category does not exist and when deletion fails; failures
            // are only logged.
            try
            {
                if (PerformanceCounterCategory.Exists(CategoryName))
                {
                    PerformanceCounterCategory.Delete(CategoryName);
                    Log.Util.InfoFormat("Counter category '{0}' deleted.", CategoryName);
                    return 1;
                }
            }
            catch (Exception e)
            {
                Log.Util.ErrorFormat(e, "Failed to delete Counter category '{0}'", CategoryName);
            }
            return 0;
        }

        /// <summary>
        /// Returns the base value for a given counter type.
        /// </summary>
        private PerformanceCounterType GetBaseType(PerformanceCounterType type)
        {
            // Types not listed are treated as needing no base counter.
            switch (type)
            {
                case PerformanceCounterType.AverageTimer32:
                case PerformanceCounterType.AverageCount64:
                    return PerformanceCounterType.AverageBase;
                case PerformanceCounterType.RawFraction:
                    return PerformanceCounterType.RawBase;
                case PerformanceCounterType.SampleCounter:
                case PerformanceCounterType.SampleFraction:
                    return PerformanceCounterType.SampleBase;
                case PerformanceCounterType.CounterMultiTimer:
                case PerformanceCounterType.CounterMultiTimer100Ns:
                case PerformanceCounterType.CounterMultiTimerInverse:
                case PerformanceCounterType.CounterMultiTimer100NsInverse:
                    return PerformanceCounterType.CounterMultiBase;
                default:
                    return type;
            }
        }

    }
}
