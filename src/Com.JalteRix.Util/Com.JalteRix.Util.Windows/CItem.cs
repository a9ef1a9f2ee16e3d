namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Base;
  using System;
  using System.Security;

  /// <summary>
  /// Credential entry.  SecureString only.
  /// </summary>
  public interface CItem : IDisposable {

    string TargetName { get; }
    string UserName { get; }
    /// <summary>
    /// The password stays a SecureString, never a plain string. Every instance, including one
    /// returned by Copy, is IDisposable and needs its own Clear or Dispose.
    /// </summary>
    SecureString Password { get; }
    DateTime LastChanged { get; }

    /// <summary>
    /// The credential is not valid / should no longer be used after this
    /// date.  Precisely DateTime.MaxValue = DateTime.Max = indefinite.
    /// Mostly for cached credentials.
    /// </summary>

    DateTime ValidUntil { get; }

    /// <summary>
    /// No data / nothing to save / don't save
    /// </summary>
    bool IsEmpty();

    /// <summary>
    /// Return a new item with the same content, new instance.
    /// </summary>
    CItem Copy();

    /// <summary>
    /// Zero / clear etc.
    /// </summary>
    void Clear();
  }
}
