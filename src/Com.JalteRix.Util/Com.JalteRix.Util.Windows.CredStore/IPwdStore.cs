namespace Com.JalteRix.Util.Windows.CredStore
{
  using Com.JalteRix.Base;
  using Com.JalteRix.Util.Windows;

  /// <summary>
  /// Detait...
  /// 
  /// For the moment, this is a MAP-specific discovery / implementation interface.  It's not set in stone
  /// and could be changed without ill effect (since the original stores is based on trendstyle but if you
  /// read on the MSDN documentation, the intent of this store is for anonymous, transient clients to cache
  /// and retrieve client credentials for authentication as needed.  That should sound exactly like what we
  /// need the ADUser implementation to call into.
  /// 
  /// I don't know how the Get/ReadCredential call gets satisfied in Unit Test mode.
  /// </summary>
  public interface IPwdStore
  {
    /// <summary>
    /// Same lookup as the overload below, plus an out error string for callers who need the reason
    /// for a failure. ICredStore.SetItem likewise reports failure as a string rather than an
    /// exception.
    /// </summary>
    CItem GetItem(string id, out string error, CItem access = null, string usage = "");

    /// <summary>
    /// Haven't seen a commandline tool in Windows 7 for working with password stores so do this the "fun" way and
    /// have a store that the actual commandline / interactive console tool can also access.
    /// </summary>
    CItem GetItem(string id, CItem access = null, string usage = "");
  }
}
