namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Util.Logging;
  using System;

  using Log = Com.JalteRix.Util.Logging.Log;

  /// <summary>
  /// For duration counters
  /// </summary>
  internal interface DurationCounter {
    /// <summary>
    /// Accumulates time, so callers pass a TimeSpan rather than an integer count.
    /// </summary>
    void Inc(TimeSpan duration);
  }
}
