namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Util.Logging;
  using System.Net.Mail;

  using Log = Com.JalteRix.Util.Logging.Log;

  /// <summary>
  /// Trying to build single com interface that can give out untyped obj to actors
  /// Disambiguation with smtp client handler allows clients
  /// with no perfmon or direct connection policy to be written / used
  /// </summary>
  public interface ISmtpFactory {

    /// <summary>
    /// The returned SmtpClient is IDisposable. This factory offers no way to hand it back, so
    /// disposing it is left to the caller.
    /// </summary>
    SmtpClient CreateSmtpClient();
  }
}
