/*
 * Contract for an e-mail notifier that is also a message notifier and disposable. It can be
 * reconfigured with an outgoing connector and item, started with a worker factory, an interval in
 * milliseconds and an errorSkip value, asked to send text or HTML messages to recipient lists, and
 * closed.
 */
using System;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.EMail
{
//-----------------------------------------------------------------------------
  public interface IEmailNotifier : IMessageNotifier, IDisposable
   {
    void ResetConfiguration(EmailOutConnect eoc = null, CItem item = null);
    //----        
    IEmailNotifier Start(PMWorkerFactory workerFactory, int msInterval, int errorSkip);
    bool Notify(string[] to, string subject, string bodyText, string bodyHtml = "");
    void TryClose();
    void Close();
   }//eoi

//-----------------------------------------------------------------------------
}//eons
