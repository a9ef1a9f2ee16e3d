namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Util.Logging;
  using System;

  using Log = Com.JalteRix.Util.Logging.Log;

  /// <summary>
  /// For "% Time In ..." counters
  /// </summary>
  internal interface UsageCounter {
    /// <summary>
    /// Same signature as DurationCounter.Inc, but the two interfaces are unrelated types.
    /// </summary>
    void Inc(TimeSpan duration);
  }
}
