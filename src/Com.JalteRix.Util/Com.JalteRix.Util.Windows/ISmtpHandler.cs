namespace Com.JalteRix.Util.Windows
{
  using Com.JalteRix.Util.Logging;
  using System.Net.Mail;

  using Log = Com.JalteRix.Util.Logging.Log;

  /// <summary>
  /// Trying to build single com interface that can give out untyped obj to actors
  /// </summary>
  public interface ISmtpHandler {

    SmtpClient TryUseSmtp();
    void UnuseSmtp(SmtpClient client);

    /// <summary>
    /// CheckCloseConnections and TryClose report their outcome as a bool, while Close reports
    /// nothing.
    /// </summary>
    bool CheckCloseConnections();
    bool TryClose();
    void Close();
  }
}
