/*
 * Scoped borrower for the shared SMTP client. GetSmtpClient takes it from the handler.
 * LeaveNotify, the SectionGuard hook, hands it back and drops both references, so a second release
 * does nothing.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using MailKit.Net.Smtp;

namespace Com.JalteRix.VSR.BE.EMail
{
//##############################################################
public class SmtpKitHandlerHolder : SectionGuard
{
  ISmtpKitHandler _SMTP;
  SmtpClient _Client;

  //--------------------------------------
  public SmtpKitHandlerHolder(ISmtpKitHandler smtp)
  {
    _SMTP = smtp;
  }

  //--------------------------------------
	public SmtpClient GetSmtpClient()
  {
    Log.Util.Info("Using SMTP client...");
    // Null when the handler is closed or the client is busy; nothing is then released later.
    SmtpClient res = _SMTP.TryUseSmtp();
    if (res != null)
      { _Client = res; }
    return res;
  }

  //--------------------------------------
  protected override void LeaveNotify(System.TimeSpan duration)
  {
    if ((_SMTP != null) && (_Client != null))
      {
        Log.Util.InfoFormat("...releasing SMTP client ({0})", duration);
        _SMTP.UnuseSmtp(_Client);
      }
    _Client = null;
    _SMTP = null;
  }
  //--------------------------------------
}//eoc

//##############################################################
}//eons
