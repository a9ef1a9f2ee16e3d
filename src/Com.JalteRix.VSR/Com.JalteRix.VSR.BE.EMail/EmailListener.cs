using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MimeKit;

using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.EMail
{
    /// <summary>
    /// Watches the mailbox of an e-mail inbound connector: each new mail whose subject (after the connector's prefix)
    /// names an action becomes a command for that action, with the "Name=Value" lines of its body as parameter values and
    /// its sender as the address that gets the result; the CommandQ starts it through the service's runner. Received mails
    /// are moved to the done folder, or deleted. A worker thread drives the receive cycle (CheckNextSYNCED) under a lock.
    /// </summary>
    public abstract class EmailListener : IDisposable
    {
        private static readonly int _CYCLE_MS_ = 500;
        private static readonly int _RETRY_MS_ = 5000;

        protected readonly object _lock = new object();
        protected bool _Closing;
        protected ImapClient _Client;
        protected ImapClientFactory _ClientFactory;
        protected CancellationToken _CancelToken;
        protected EmailInConnect _EIC;
        protected ServiceEventLogger _EventLogger;
        protected IEmailInServices _Services;
        protected CredBucket _Creds;

        private readonly CommandQ _Commands;
        private readonly PMWorkerFactory _Workers = new PMWorkerFactory();
        private readonly Thread _Worker;
        private volatile bool _Stopped;

        protected EmailListener(IEmailInServices services, ImapClientFactory factory, EmailInConnect eic, CredBucket creds,
                                ServiceEventLogger eventlogger, CancellationToken cancelToken)
        {
            _Services = services;
            _ClientFactory = factory;
            _EIC = eic;
            _Creds = creds;
            _EventLogger = eventlogger;
            _CancelToken = cancelToken;
            // The runner does the work; the listener only queues commands.
            _Commands = new CommandQ(services.GetRunner(), eventlogger).Start(_Workers, 1000);
            _Worker = new Thread(_Run) { IsBackground = true, Name = "EmailListener" };
            _Worker.Start();
        }

        private void _Run()
        {
            _CancelToken.WaitHandle.WaitOne(_CYCLE_MS_);   // the first cycle after the listener's constructor has ended
            // Waits on the token's handle, so cancellation wakes the thread at once instead of
            // after the delay.
            while (!_Stopped && !_CancelToken.IsCancellationRequested)
            {
                bool connected;
                lock (_lock)
                {
                    // Checked again under the lock: Dispose may have set it while this thread
                    // waited for the lock.
                    if (_Stopped)
                        break;
                    CheckNextSYNCED();
                    // Without a client it waits 5000 ms before the next connection attempt; while
                    // connected or closing it cycles every 500 ms.
                    connected = _Closing || _Client != null;
                }
                _CancelToken.WaitHandle.WaitOne(connected ? _CYCLE_MS_ : _RETRY_MS_);
            }
        }

        /// <summary>Asks the listener to stop; the next cycle shuts the client down.</summary>
        public void StartClosing()
        {
            _Closing = true;
            // Stops the queue first, so no further command starts while the connection is shut
            // down.
            _Commands.Stop();
            TriggerReset();
        }

        /// <summary>Stops the listener and waits for its cycle to end.</summary>
        public void Close()
        {
            StartClosing();
            // Taking the lock keeps _Close from running during a receive cycle.
            lock (_lock)
                _Close();
            _Stopped = true;
            // Returns after 10 s even if the cycle has not ended; as a background thread it does
            // not keep the process alive.
            _Worker.Join(TimeSpan.FromSeconds(10));
        }

        /// <summary>Makes the next cycle check the connection and receive (e.g. after a change of the connector).</summary>
        protected virtual void TriggerReset(EmailInConnect eic = null)
        {
        }

        protected virtual void _Close()
        {
            _Closing = true;
        }

        /// <summary>One receive cycle; called with the lock held.</summary>
        protected abstract void CheckNextSYNCED();

        /// <summary>The connected client: made anew when there is none, or when test is set and the old one is gone.</summary>
        protected ImapClient GrantIMAPClient(bool test)
        {
            if (test && _Client != null)
            {
                try
                {
                    // NoOp probes the link. A failure is only logged; the state check below
                    // decides whether to reconnect.
                    if (_Client.IsConnected && _Client.IsAuthenticated)
                        _Client.NoOp(_CancelToken);
                }
                catch (Exception ex)
                {
                    Log.ASR.Warn(ex, "[IMAP4] Connection lost.");
                }
                if (!_Client.IsConnected || !_Client.IsAuthenticated)
                {
                    // ImapIsConnected is counted up when a client is made and down when one is
                    // dropped, so it follows _Client.
                    PerfMon.SCRConnectors.ImapIsConnected.Dec();
                    _Client.Dispose();
                    _Client = null;
                }
            }
            if (_Client == null)
            {
                try
                {
                    _Client = _ClientFactory.CreateClient(_EIC, _Creds, _CancelToken);
                }
                catch (Exception ex)
                {
                    // _Client stays null and null is returned; the run loop then waits the retry
                    // delay.
                    Log.ASR.Error(ex, "[IMAP4] Failed to connect.");
                    _EventLogger?.EIMAPError("Failed to connect", _ClientFactory.CurrentHost, ex);
                }
                if (_Client != null)
                    PerfMon.SCRConnectors.ImapIsConnected.Inc();
            }
            return _Client;
        }

        /// <summary>The folder that is received from: the inbound folder under INBOX, or INBOX.</summary>
        protected IMailFolder GetInFolder(ImapClient client)
        {
            // InFolder is a subfolder of INBOX, not a full path.
            return string.IsNullOrEmpty(_EIC.InFolder) ? client.Inbox : client.Inbox.GetSubfolder(_EIC.InFolder, _CancelToken);
        }

        /// <summary>Receives the new mails and turns them into commands; false if there is no connection to wait on.</summary>
        protected bool DoNextReceive(ImapClient client)
        {
            if (client == null)
                return false;
            try
            {
                var folder = GetInFolder(client);
                if (!folder.IsOpen)
                {
                    // The folder stays open across cycles, so the connect event fires once per
                    // connection.
                    folder.Open(FolderAccess.ReadWrite, _CancelToken);
                    _EventLogger?.IIMAPEmailConnected(folder.FullName, _ClientFactory.CurrentHost, folder.Count);
                }
                // Only unseen mails are read; the UIDs are taken once, before any mail is handled.
                foreach (var uid in folder.Search(SearchQuery.NotSeen, _CancelToken))
                {
                    var message = folder.GetMessage(uid, _CancelToken);
                    _Receive(message);
                    // A mail is deleted or moved only after _Receive returned. If this step fails,
                    // the mail may already have become a command.
                    if (string.IsNullOrEmpty(_EIC.DoneFolder))
                    {
                        folder.AddFlags(uid, MessageFlags.Deleted, true, _CancelToken);
                        // Expunged now, not when the folder closes, so the mail cannot be read
                        // again.
                        folder.Expunge(new[] { uid }, _CancelToken);
                    }
                    else
                    {
                        folder.AddFlags(uid, MessageFlags.Seen, true, _CancelToken);
                        folder.MoveTo(uid, client.Inbox.GetSubfolder(_EIC.DoneFolder, _CancelToken), _CancelToken);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.ASR.Error(ex, "[IMAP4] Receive failed.");
                _EventLogger?.EIMAPError("Receive failed", _ClientFactory.CurrentHost, ex);
                // Only the listener's own client is dropped and counted down; the next cycle
                // connects anew.
                if (client == _Client)
                {
                    PerfMon.SCRConnectors.ImapIsConnected.Dec();
                    _Client.Dispose();
                    _Client = null;
                }
                return false;
            }
        }

        /// <summary>Turns one mail into a command, or logs why it is not one.</summary>
        private void _Receive(MimeMessage message)
        {
            string from = message.From.Mailboxes.Select(m => m.Address).FirstOrDefault() ?? "";
            string name = (message.Subject ?? "").Trim();
            string prefix = _EIC.InMarker ?? "";
            // An empty or missing prefix accepts every subject. The prefix is compared
            // case-insensitively: with "VSR:", " vsr: Backup " gives the action "Backup".
            if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                Log.ASR.WarnFormat("[IMAP4] Mail from {0} ignored: subject '{1}' lacks the prefix '{2}'.", from, name, prefix);
                return;
            }
            name = name.Substring(prefix.Length).Trim();

            var req = new RequestInfo(from, false, null, from) { Source = ExecutionSource.ConnectorEIn };
            var action = _Services.NameToAction(name) as ActionContext;
            string error;
            // Checked in order: the action exists, starting actions is licensed, then
            // VerifyEmailIn may set an error for this sender.
            if (action == null)
                error = string.Format("No action '{0}'", name);
            else if (!_Services.IsStartActionLicensed())
                error = "Not licensed";
            else
                _Services.VerifyEmailIn(action, _Services.CheckEInInstance(req), req, out error);
            if (!string.IsNullOrEmpty(error))
            {
                _EventLogger?.EIMAPError(error, string.Format("mail '{0}' from {1}", message.Subject, from));
                Log.ASR.WarnFormat("[IMAP4] Mail '{0}' from {1} not started: {2}", message.Subject, from, error);
                return;
            }

            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in (message.TextBody ?? "").Split('\n'))
            {
                // eq > 0 skips lines without '=' and lines with an empty name. The split is at the
                // first '=', so a value may contain more.
                int eq = line.IndexOf('=');
                if (eq > 0)
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            // Keys and Values of the same dictionary enumerate in the same order, so the two
            // arrays stay paired.
            var param = new ActionParams(req, action, false, null, values.Values.ToArray(), null, values.Keys.ToArray());
            var options = RunOptionsHelper.Create(action.ParameterSetSelection, "Email from " + from, from);
            _Commands.AddCommand(new CommandElement(action, param, options, req, message.MessageId));
            _EventLogger?.IIMAPEmailReceived(string.Format("'{0}' from {1}", message.Subject, from), values.Count);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set before the lock, so a cycle waiting for it exits instead of running again.
                _Stopped = true;
                _Commands.Stop();
                _Workers.Dispose();
                lock (_lock)
                {
                    if (_Client != null)
                    {
                        _Client.Dispose();
                        _Client = null;
                    }
                }
            }
        }
    }
}
