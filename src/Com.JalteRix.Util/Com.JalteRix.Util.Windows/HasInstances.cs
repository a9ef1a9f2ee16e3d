namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Util.Logging;

  using Log = Com.JalteRix.Util.Logging.Log;

  /// <summary>
  /// So far internal only
  /// </summary>
  internal interface HasInstances
  {
    /// <summary>
    /// True if succeeded in first registration of an instance with this name,
    /// false if it's a duplicate and should be ignored, for example.
    /// </summary>
    bool AddInstance(string InstanceName);

    /// <summary>
    /// Counterpart of AddInstance. It returns nothing, so callers are not told when a name was
    /// never registered.
    /// </summary>
    void RemoveInstance(string InstanceName);
  }
}
