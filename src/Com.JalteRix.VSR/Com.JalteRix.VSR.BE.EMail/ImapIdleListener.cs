/*
 * Listens for incoming mail over IMAP. CheckNextSYNCED runs one receive pass on a client from
 * GrantIMAPClient, then, if idle minutes are configured, starts an idle waiter on the in-folder
 * for that interval. TriggerReset marks a reset and interrupts an active wait so that the next
 * pass asks for a tested client. Closing detaches and closes the waiter first, so that
 * CheckNextSYNCED can then shut the IMAP client down and mark the listener closed.
 */
using System;
using System.Threading;

using MailKit.Net.Imap;
using MailKit;

using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.VSR.BE.EMail
{
    public class ImapIdleListener : EmailListener
    {
        /// <summary>
        /// _Close and Dispose set this to null before closing the waiter, so later calls no longer
        /// see it.
        /// </summary>
        ImapIdleWaiter _IMAPWaiter;

        /// <summary>
        /// Only CheckNextSYNCED sets this, after shutting the client down while closing; it stops
        /// _Close from repeating the close sequence and makes Dispose warn while still false.
        /// </summary>
        bool _Closed = false;
        /// <summary>
        /// Makes the next GrantIMAPClient call test the client; it is cleared right after that
        /// call.
        /// </summary>
        bool _Reset = false;

        public ImapIdleListener(IEmailInServices services, ImapClientFactory factory, 
                                EmailInConnect eic, CredBucket creds, 
                                ServiceEventLogger eventlogger, 
                                CancellationToken cancelToken) : base(services, factory, 
                                                                      eic, creds, 
                                                                      eventlogger, cancelToken)
        {
            _IMAPWaiter = new ImapIdleWaiter(cancelToken);
        }
        //
        // This is the signal to do SyncReceive
        //
        protected override void TriggerReset(EmailInConnect eic = null)
        {
            _Reset = true;

            // Ending an active wait early lets the reset be handled without waiting out the full
            // idle interval.
            if (_IMAPWaiter.WAITING)
                _IMAPWaiter.StopWaiting();
        }
        //
        // Invoked internally by Close() and Abort(), which are external.
        //
        protected override void _Close()
        {
            base._Close();

            if (!_Closed)
            {
                // The field is nulled before Close so that CheckNextSYNCED below skips its waiting
                // check and can reach the client shutdown.
                var waiter = _IMAPWaiter;
                if (waiter != null)
                {
                    _IMAPWaiter = null;
                    waiter.Close();
                    CheckNextSYNCED();//we hold the lock in this thread
                }
            }
        }
        //
        // Dispose connection and waiter.
        // Closing should have done an orderly shutdown
        // by disposing them first.
        //
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!_Closed)
                {
                    Log.ASR.Warn("[IMAP4] Warning: shutting down, but the IMAP client has not been shutdown yet!");
                }

                var waiter = _IMAPWaiter;
                if (waiter != null)
                {
                    _IMAPWaiter = null;

                    if (waiter.WAITING)
                        Log.ASR.Warn("[IMAP4] Warning: shutting down, but the IMAP waiter is still active!");
                    waiter.Close();
                }
            }

            // The base dispose runs only after the waiter has been released here.
            base.Dispose(disposing);
        }

        protected override void CheckNextSYNCED()//we hold the lock in this thread
        {
            // The client is handed to the waiter in StartWaiting, so while a wait is active both
            // receiving and shutdown are deferred.
            if (_IMAPWaiter != null && _IMAPWaiter.WAITING)
                return;

            if (_Closing)
            {
                //
                // We mustn't close until the waiter is disposed of
                // (we'll get another shot at it after waiter.Close() >>
                // if (waiter.WAITING) in Closed)
                //
                if (_Client != null)
                {
                    Log.ASR.Warn("[IMAP4] Closing: shutting down the IMAP client...");
                    PerfMon.SCRConnectors.ImapIsConnected.Dec();
                    _ClientFactory.ShutdownClient(_Client, _CancelToken);
                    _Client = null;
                }

                _Closed = true;
                return;
            }
            //There's two modes of operation here:
            // el_Start --> LinkConnected; TriggerReset --> _Reset = true; WaiterException --> _Reset = false
            bool testit = _IMAPWaiter.ERROR || _Reset;

            // testit is true after a waiter error or a TriggerReset, and false when neither
            // happened.
            var client = GrantIMAPClient(testit);
            _Reset = false;

            if (!DoNextReceive(client))
                return;

            // A value of zero or less means no waiter is started after this receive.
            int idlemins = _EIC.IdleMinutes;
            if (idlemins > 0)
            {
                //
                // Start idle waiter (async)
                //
                Log.ASR.InfoFormat("[IMAP4] Starting IDLE ({0} minutes)...", idlemins);

                // For example, IdleMinutes of 29 gives a 29-minute interval.
                var idleinterval = TimeSpan.FromMinutes(idlemins);
                var inbox = GetInFolder(client);

                // WAITING is checked afterwards because starting the wait may not leave the waiter
                // active.
                _IMAPWaiter.StartWaiting(client, inbox, idleinterval);
                if (_IMAPWaiter.WAITING)
                {
                    // The label joins host:port, the user, and the folder's separator with its
                    // full name.
                    string inboxname = _ClientFactory.CurrentHost + " " + _EIC.CredUser + inbox.DirectorySeparator + inbox.FullName;
                    // The mode reads "NoOp" when the waiter simulates IDLE and "IDLE" otherwise,
                    // followed by the interval.
                    string idlemode = string.Format("{0} {1}", _IMAPWaiter.SimulateIDLE ? "NoOp" : "IDLE", idleinterval);

                    if (_EventLogger != null)
                        _EventLogger.IIMAPEmailListening(inboxname, idlemode);
                    else
                        Log.ASR.InfoFormat("[IMAP4] Listening on '{0}' ({1})...", inboxname, idlemode);
                }
            }
        }
    }
}
