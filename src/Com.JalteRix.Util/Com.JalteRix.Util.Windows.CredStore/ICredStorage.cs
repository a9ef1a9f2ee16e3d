namespace Com.JalteRix.Util.Windows.CredStore
{
  using Com.JalteRix.Base;
  using Com.JalteRix.Util.Windows;
  using System.Collections.Generic;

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
  public interface ICredStore: IPwdStore {

    /// <summary>
    /// Covers both editing and creating a credential.  An access item of null means use the owner of the currently running process.
    /// </summary>
    /// <returns>Null on success, else error string.</returns>
    string SetItem(CItem item, CItem access = null, string usage = "");

    /// <summary>
    /// Unlike SetItem and DeleteItem, this takes no usage argument. Each returned CItem is
    /// IDisposable and holds a SecureString, so the caller owns every item it enumerates and should
    /// dispose each one.
    /// </summary>
    IEnumerable<CItem> GetItems(CItem access = null, string filter = "");

    /// <summary>
    /// Null access means use current process user.
    /// </summary>
    string DeleteItem(string id, CItem access = null, string usage = "");
  }
}
