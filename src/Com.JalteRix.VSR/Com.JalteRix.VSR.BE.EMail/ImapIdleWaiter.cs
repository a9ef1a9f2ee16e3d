/*
 * Waits in a background task on an IMAP folder until the server reports a new message count, the
 * interval runs out or the wait is stopped. StartWaiting chooses IDLE or a NOOP loop from the
 * server's capabilities. It ties one cancellation source to the outer token, the interval timer
 * and the folder's CountChanged event. StopWaiting and Close cancel that source, and the task
 * clears WAITING and sets ERROR on the way out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using MailKit;
using MailKit.Net.Imap;

using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.BE.EMail
{
    /// <summary>
    /// Waits on an open folder until the server reports a change, the interval ends or the wait is stopped: with IMAP IDLE,
    /// or by NOOP polling where the server lacks IDLE. WAITING while it waits; ERROR after the connection failed.
    /// </summary>
    public class ImapIdleWaiter
    {
        /// <summary>
        /// Pause between two NOOPs when IDLE is simulated.
        /// </summary>
        private static readonly TimeSpan _NOOP_INTERVAL_ = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Outer token: cancelling it ends the wait and also aborts a running IDLE or NOOP command,
        /// which then ends quietly as a cancellation.
        /// </summary>
        private readonly CancellationToken _CancelToken;
        private CancellationTokenSource _Done;
        private Task _Task;

        public ImapIdleWaiter(CancellationToken cancelToken)
        {
            _CancelToken = cancelToken;
        }

        public bool WAITING { get; private set; }
        public bool ERROR { get; private set; }
        public bool SimulateIDLE { get; private set; }

        public void StartWaiting(ImapClient client, IMailFolder folder, TimeSpan interval)
        {
            SimulateIDLE = !client.Capabilities.HasFlag(ImapCapabilities.Idle);
            ERROR = false;
            var done = CancellationTokenSource.CreateLinkedTokenSource(_CancelToken);
            // The source also cancels itself when the interval ends, so a wait never outlasts it.
            done.CancelAfter(interval);
            _Done = done;
            // Any change of the message count ends the wait; the finally block unsubscribes this
            // handler.
            EventHandler<EventArgs> changed = (s, e) => done.Cancel();
            folder.CountChanged += changed;
            WAITING = true;
            _Task = Task.Run(() =>
            {
                try
                {
                    // Example for a two-minute interval: NOOPs at about 0, 30, 60 and 90 seconds,
                    // and the last pause is cut short when the timer cancels at 120. Count changes
                    // reported in the NOOP responses raise CountChanged and end the loop earlier.
                    if (SimulateIDLE)
                    {
                        while (!done.IsCancellationRequested)
                        {
                            client.NoOp(_CancelToken);
                            done.Token.WaitHandle.WaitOne(_NOOP_INTERVAL_);
                        }
                    }
                    else
                    {
                        // MailKit ends IDLE normally when done.Token is cancelled, and aborts the
                        // command when _CancelToken is cancelled.
                        client.Idle(done.Token, _CancelToken);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Log.ASR.Warn(ex, "[IMAP4] Waiting for mail failed.");
                    ERROR = true;
                }
                finally
                {
                    // Runs on every exit path, so the handler goes and WAITING turns false even
                    // after a failure; ERROR is already set at that point.
                    folder.CountChanged -= changed;
                    WAITING = false;
                    // Cancelling before Dispose leaves IsCancellationRequested true, so a later
                    // StopWaiting skips this source.
                    done.Cancel();
                    done.Dispose();
                }
            });
        }

        public void StopWaiting()
        {
            var done = _Done;
            if (done != null && !done.IsCancellationRequested)
                done.Cancel();
        }

        public void Close()
        {
            StopWaiting();
            // Waits at most 10 seconds for the task to end.
            _Task?.Wait(TimeSpan.FromSeconds(10));
        }
    }
}
