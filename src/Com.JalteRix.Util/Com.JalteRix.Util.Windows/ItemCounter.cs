/*
 * Integer counter operations: step up or down, add a given delta, or set a new value directly.
 */
namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Util.Logging;

  using Log = Com.JalteRix.Util.Logging.Log;

  /// <summary>
  /// For simple counters
  /// </summary>
  internal interface ItemCounter {
    void Inc();
    void Dec();

    void Inc(int delta);

    void Set(int newValue);
  }

}
