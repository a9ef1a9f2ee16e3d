using Com.JalteRix.Util.Logging;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// Base class for performance counting for complete service categories
    /// This class can handle one category with one instance. 
    /// It is used if there is one instance of a service, i.e. it cannot be parallelised.
    /// </summary>
    public abstract class EmptyCategory
    {
        /// <summary>
        /// A category needs a name, is used for the category and the associated category counters
        /// </summary>
        /// <param name="name">Name of category/service</param>
        public EmptyCategory(string name)
        {
            this.Name = name;
            // Counters are collected by AddCounter, usually from subclass constructors; Reset and
            // Open walk this list in the order the counters were added.
            _Counters = new List<PerfmonCtr>();
        }

        public string Name { get; private set; }

        /// <summary>
        /// Reset values of counters
        /// </summary>
        public void Reset()
        {
            foreach (var item in _Counters)
                item.Reset();
        }

        /// <summary>
        /// Open performance counters for Perfmon
        /// </summary>
        /// <returns>Number of new opened counters</returns>
        public int Open()
        {
            // Sum of what each counter reports as newly opened; with no counters the result is 0.
            int count = 0;
            foreach (var item in _Counters)
                count += item.Open();
            return count;
        }

        #region Helper

        /// <summary>
        /// Store a new counter within the instance, all counter will be added to perfmon
        /// </summary>
        /// <typeparam name="CTR_TYPE">Counter type</typeparam>
        /// <param name="ctr">Counter information</param>
        /// <returns>New counter, or the passed counter object</returns>
        protected CTR_TYPE AddCounter<CTR_TYPE>(CTR_TYPE ctr) where CTR_TYPE : PerfmonCtr
        {
            // There is no duplicate check, so adding the same counter twice makes Reset and Open
            // visit it twice. Returning the argument lets a subclass write field = AddCounter(new
            // ...).
            _Counters.Add(ctr);
            return ctr;
        }

        /// <summary> 
        /// List of counters of this instance
        /// </summary>
        protected List<PerfmonCtr> _Counters;
        #endregion
    }

    /// <summary>
    /// Base class for performance counting for parallizable service category
    /// This class can handle one category with several instances.
    /// </summary>
    public abstract class EmptyCategoryInstance : EmptyCategory
    {
        /// <summary>
        /// A category needs a name, is used for the category and the associated category counters
        /// </summary>
        /// <param name="name">Name of category/service</param>
        public EmptyCategoryInstance(string name)
            : base(name)
        {
            // A concurrent dictionary lets instances be added, looked up and removed from several
            // threads without an outside lock. Names are compared case-sensitively by the default
            // string comparer.
            _Instances = new ConcurrentDictionary<string,EmptyCategory>();
        }

        /// <summary>
        /// Check if a service instance exist
        /// </summary>
        /// <param name="InstanceName">Name of instance</param>
        /// <returns>TRUE: Instance does exist</returns>
        public bool ExistInstance(string InstanceName)
        {
            return _Instances.ContainsKey(InstanceName);
        }

        /// <summary>
        /// Fetch the preallocated instance counters record for an instance
        /// </summary>
        /// <param name="InstanceName">Instance name</param>
        /// <returns>Instance counters record instance: Counters has been created previously, NULL no counters initialised for this instance</returns>
        public EmptyCategory GetInstance(string InstanceName)
        {
            EmptyCategory instance;
            // An unknown name logs a warning and returns null, so callers must check the result.
            // ExistInstance checks without the warning.
            if (_Instances.TryGetValue(InstanceName, out instance))
                return instance;
            Log.Util.WarnFormat("PerfCounter category '{0}': instance '{1}' does not exist!", Name, InstanceName);
            return null;
        }

        /// <summary>
        /// Add a new instance of this service category (with a list of instance counters)
        /// </summary>
        /// <param name="InstanceName"></param>
        /// <param name="data">This class (or subclasses) instance used for initialisation for this instance, will be reset</param>
        /// <returns>TRUE: Instance does not exist and counters could be stored</returns>
        public bool AddInstance(string InstanceName, EmptyCategory data)
        {
            // TryAdd keeps the first registration; a duplicate name returns false and the passed
            // record is not stored.
            bool res = _Instances.TryAdd(InstanceName,data);
            if( !res)
                Log.Util.WarnFormat("PerfCounter category '{0}': instance '{1}' does already exist!", Name, InstanceName);
            return res;
        }

        /// <summary>
        /// Returns the removed record, or null with a warning for an unknown name. Its counters are
        /// neither reset nor closed here.
        /// </summary>
        public EmptyCategory RemoveInstance(string InstanceName)
        {
            EmptyCategory data = null;
            if (!_Instances.TryRemove(InstanceName, out data))
                Log.Util.WarnFormat("PerfCounter category '{0}': instance '{1}' does not exist!", Name, InstanceName);
            return data;
        }

        #region Members

        private ConcurrentDictionary<string, EmptyCategory> _Instances;

        #endregion
    }
}
