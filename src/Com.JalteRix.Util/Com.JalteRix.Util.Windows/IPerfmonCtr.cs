namespace Com.JalteRix.Util.Windows
{
  using System.Diagnostics;

  /// <summary>
  /// These are either counter and its instance bundled together and the
  /// instance has no other methods or the instance supports some
  /// abstract capabilities which offer higher-level actions (ie pro-
  /// grammatic access to the counters).  The base set is ItemCounter
  /// which allows incrementing/decrementing etc an arbitrary counter.
  /// This base set is for user interface etc.
  /// 
  /// **Base counter and derived types
  /// 
  /// -To manipulate perfmon data without worrying about
  ///  the type of a counter, use the IPerfmonCtr interface.
  ///  -Any counter based on one (or maybe more) integral counters
  ///   supports ItemCounter which has the generic manipulation
  ///   methods.
  ///  -Counters based on Duration (time accumulators) support
  ///   DurationCounter which expects a timespan as input
  ///   instead of an integer.
  ///  -And huge percentage counters support PercentCounter
  ///   which allows direct manipulation of numerator and
  ///   denominator to a target ratio.
  /// 
  /// -Where the data you need to adjust fits these basic categories,
  ///  IPerfmonCtr provides a uniform interface with variable arguments.
  /// 
  /// ***Convenience interfaces for types of counters
  /// 
  /// -If you know that you need a particular type of counter (rather
  ///  than randomly, as are probably some of the counters that current
  ///  code sets and increments etc.
  ///  -UsageCounter : Counters which measure how much time something is spent doing something
  ///  -InUsePercCounter : Percentage counters with the meaning "Percentage of resources in use"
  ///                      (like how much of a thread pool is occupied right now)
  ///  -PercentCounters : These are any percentage counter in the general sense,
  ///                      meaning the ratio of successes to failures for example"
  /// *These types correspond roughly to PerformanceCounterType::AverageTimer32,
  ///  PassiveFraction and AverageCount64.  They each require a different argument
  ///  type for the operations the counter supports (eg TimeSpans for AverageTimer32;
  ///  numerator/denominator for AverageCount64 etc) though the semantics
  ///  in each case are well-defined.
  ///     
  /// -Code using the convenience interfaces should be accurately readable
  ///  and self-explanatory.  Though this convenience depends on building
  ///  the convenience libraries for low-level perfmon
  ///  see "PerformanceCounter Internals".
  /// -To externally query the sense of the counter (what does increment
  ///  mean?) Use the CounterDescription and CountType properties;
  ///  When you use the convenience interfaces, the type and explanation
  ///  follow directly from these classifications.
  /// </summary>
  public interface IPerfmonCtr {

    /// <summary>
    /// This is the key field, along with the section name and the target instance name.
    /// It's the app-specific category name meant to group together related counters.
    /// This is critical in Perfmon for ordering counters etc but irrelevant for which
    /// counters/instances are in use for example.
    /// </summary>
    string CategoryName { get; }
    /// <summary>
    /// Short debug help string.  Not really needed for jalterix.  Stored
    /// at startup and immutable.
    /// </summary>
    string CounterDescription { get; }
    /// <summary>
    /// Redundant name.  This is unnecessary although it may help
    /// in some instances for self-documenting reasons to code ..
    /// use this instead of providing a literal.  As well as having
    /// it available when enumerating existing counters.  Stored along with CounterDescription
    /// at startup and immutable.
    /// </summary>
    string CounterName { get;  }
    /// <summary>
    /// This is finer-grain and is 99% of the time configured by code/
    /// at runtime.  You need different instances if you are tracking 
    /// several different resources for example over which the counter
    /// is meaningful.  eg for a thread pool, the thread pool instance
    /// name along with something like "occupied / idle threads".  So
    /// this gives you an "idle/occupied" count for every thread pool name.
    /// 
    /// Usually you will code this to use some meaningful but unique instance name
    /// for each object which takes part in a given counter category.
    /// 
    /// Not sure about the hyperlink: http://www.codeproject.com/Articles/20968/How-to-use-Custom-PerformanceCounters-And-CounterS
    /// 
    /// The smallest instance name length is 2 and longest is 127:
    /// http://en.wikipedia.org/wiki/.NET_Framework_Technical_Reference#System.Diagnostics_Namespace
    /// </summary>
    string InstanceName { get;  }
    /// <summary>
    /// Read-only since these are permament attributes of the counter and should not be modified in any way
    /// </summary>
    PerformanceCounterType CtrType { get;  }

    /// <summary>
    /// Returns a float even when the counter is integral, because ratio and average counter types
    /// yield a computed value, not a raw count. The value depends on CtrType, which is fixed for
    /// the counter's lifetime.
    /// </summary>
    float GetValue();
    /// <summary>
    /// Takes no arguments. What a reset means depends on CtrType, so callers should not assume
    /// every counter returns to zero.
    /// </summary>
    void Reset();

    /// <summary>
    /// Open returns an int result while Close returns nothing. A caller that needs to know whether
    /// the counter became available must check this value.
    /// </summary>
    int Open();
    /// <summary>
    /// A counter is identified by CategoryName, CounterName and InstanceName together. Closing one
    /// instance does not close other instances in the same category.
    /// </summary>
    void Close();
    /// <summary>
    /// Dispose is declared here directly, not inherited through IDisposable, so a using statement
    /// will not accept an IPerfmonCtr. Call it explicitly when the counter is no longer needed.
    /// </summary>
    void Dispose();
  }
}
