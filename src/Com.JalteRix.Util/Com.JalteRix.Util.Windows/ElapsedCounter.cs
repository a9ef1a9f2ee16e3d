namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Util.Logging;

  using Log = Com.JalteRix.Util.Logging.Log;

  /// <summary>
  /// For elapsed counters
  /// </summary>
  internal interface ElapsedCounter {
    /// <summary>
    /// Only a start is exposed; this interface gives no way to stop or read the counter.
    /// </summary>
    void Start();
  }
}
