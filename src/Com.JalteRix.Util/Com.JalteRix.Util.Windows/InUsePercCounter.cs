/*
 * Adds a base value to the item counter, so the count and its base are set together or changed
 * separately.
 */
namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Util.Logging;

  using Log = Com.JalteRix.Util.Logging.Log;

  /// <summary>
  /// For "In Use (%)" counters
  /// </summary>
  internal interface InUsePercCounter : ItemCounter {
    void Set(int newValue, int baseValue);

    void IncBase();
    void DecBase();
    void IncBase(int delta);
    void SetBase(int baseValue);
  }
}
