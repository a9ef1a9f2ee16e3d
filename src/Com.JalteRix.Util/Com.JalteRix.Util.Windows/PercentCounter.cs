namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Util.Logging;

  using Log = Com.JalteRix.Util.Logging.Log;

  /// <summary>
  /// For "Passive Fraction" counters
  /// </summary>
  internal interface PercentCounter {
    void Inc(bool doCount);
    /// <summary>
    /// Sets numerator and denominator together. This is not ItemCounter.Set, because this interface
    /// does not extend ItemCounter.
    /// </summary>
    void Set(int newValue, int baseValue);
  }
}
