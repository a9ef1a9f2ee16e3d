/*
 * Wraps a Runspace created by RunspaceFactory from a host, optionally with connection info or an
 * initial session state; opening it is left to the caller. Close and CloseAsync skip runspaces
 * already closed or closing, and log instead of throwing, so cleanup paths can call them freely.
 * Dispose closes synchronously and then drops the reference. The static helpers work on any
 * runspace.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.VSR.PSOp.SRXPSHost
{
    public class PSRunspace : IDisposable
    {
        public PSRunspace(PSHost host)
        {
            this.Runspace = RunspaceFactory.CreateRunspace(host);
        }
        public PSRunspace(PSHost host, RunspaceConnectionInfo conInfo)
        {
            this.Runspace = RunspaceFactory.CreateRunspace(host, conInfo);
        }
        public PSRunspace(PSHost host, InitialSessionState iss)
        {
            this.Runspace = RunspaceFactory.CreateRunspace(host, iss);
        }
        public Runspace Runspace { get; private set; }

        public void Close() { if (Runspace != null) Close(Runspace); }
        public void CloseAsync() { if (Runspace != null) CloseAsync(Runspace); }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Close runs whether or not disposing is set; after the first call Runspace is null, so a
        /// later Dispose or Close does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            this.Close();
            if (disposing)
            {
                Runspace = null;
            }
        }
        #endregion

        /// <summary>
        /// Only a runspace not already Closed or Closing is closed, and the state it was in is
        /// logged first. Any exception from Close is logged and swallowed.
        /// </summary>
        public static void Close(Runspace runspace)
        {
            if (runspace == null) return;
            try
            {
                if (runspace.RunspaceStateInfo.State != RunspaceState.Closed &&
                    runspace.RunspaceStateInfo.State != RunspaceState.Closing)
            {
                    Log.JobO.WarnFormat("Closing runspace ({0})", runspace.RunspaceStateInfo.State);
                    runspace.Close();
                }
            }
            catch (Exception ex)
            {
                Log.JobO.ErrorFormat(ex, "Runspace Close failed");
            }
        }
        /// <summary>
        /// Same state check as Close, but it starts CloseAsync and returns at once; exceptions
        /// raised while starting it are logged and swallowed.
        /// </summary>
        public static void CloseAsync(Runspace runspace)
        {
            if (runspace == null) return;
            try
            {
                if (runspace.RunspaceStateInfo.State != RunspaceState.Closed &&
                    runspace.RunspaceStateInfo.State != RunspaceState.Closing)
            {
                    Log.JobO.WarnFormat("Closing runspace async ({0})", runspace.RunspaceStateInfo.State);
                    runspace.CloseAsync();
                }
            }
            catch (Exception ex)
            {
                Log.JobO.ErrorFormat(ex, "Runspace CloseAsync failed");
            }
        }

    }// class PSRunspace

}//namespace
