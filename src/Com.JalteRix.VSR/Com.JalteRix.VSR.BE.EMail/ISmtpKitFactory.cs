/*
 * Contract for creating MailKit SMTP clients and shutting them down; SmtpKitHandler depends only
 * on this.
 */
using MailKit.Net.Smtp;
namespace Com.JalteRix.VSR.BE.EMail
{
//##############################################################
public interface ISmtpKitFactory
  {
    SmtpClient CreateSmtpClient();
    void ShutdownSmtpClient(SmtpClient instance);
  }//eor
//##############################################################
}//eons
