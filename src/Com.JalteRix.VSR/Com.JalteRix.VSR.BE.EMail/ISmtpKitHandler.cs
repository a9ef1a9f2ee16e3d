/*
 * Contract for lending one shared MailKit client: borrow with TryUseSmtp, return with UnuseSmtp,
 * close when idle or shutting down.
 */
using MailKit.Net.Smtp;
namespace Com.JalteRix.VSR.BE.EMail
{
//##############################################################
public interface ISmtpKitHandler
{
  SmtpClient TryUseSmtp();
  void UnuseSmtp(SmtpClient client);
  bool CheckCloseConnections();
  bool TryClose();
  void Close();
}//eoi

//##############################################################
}//eons
