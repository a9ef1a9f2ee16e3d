namespace Com.JalteRix.Util.Windows
{
  using System.Security;

  /// <summary>
  /// Gives a credential container for the given authentication type.
  /// </summary>
  public interface ICItem
  {
    /// <summary>
    /// authType selects the container. The returned CItem is IDisposable and belongs to the caller.
    /// </summary>
    CItem GetContainer(string authType);
  }
}
