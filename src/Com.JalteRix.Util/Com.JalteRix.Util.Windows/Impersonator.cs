/*
 * Logs a Windows user on through advapi32 LogonUserW in the constructor and closes the returned
 * token handle in Dispose. The SecureString password is copied into unmanaged Unicode memory only
 * for the call, then zeroed and freed in a finally block whether logon succeeds or fails. A failed
 * logon is logged and thrown as a Win32Exception, so a constructed instance holds a token.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// Logs a Windows user on (advapi32 LogonUserW) for the time of a using block.
    /// </summary>
    public class Impersonator : IDisposable
    {
        /// <summary>
        /// These are the numbers passed as LogonUserW's logonType, and the LOGON32_ members are
        /// aliases of the same values.
        /// </summary>
        public enum LogonType
        {
            Interactive = 2,
            Network = 3,
            Batch = 4,
            Service = 5,
            NetworkCleartext = 8,
            NewCredentials = 9,
            LOGON32_LOGON_INTERACTIVE = Interactive,
            LOGON32_LOGON_BATCH = Batch
        }

        public enum LogonProvider
        {
            Default = 0,
            LOGON32_PROVIDER_DEFAULT = Default
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "LogonUserW")]
        private static extern bool LogonUser(string user, string domain, IntPtr password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        private IntPtr _token;

        public Impersonator(string user, string domain, SecureString password, LogonType logonType = LogonType.Interactive,
                            bool delegation = false, bool fullAccess = false, LogonProvider logonProvider = LogonProvider.Default)
        {
            // A null password passes IntPtr.Zero to LogonUserW, and the finally block then has
            // nothing to free.
            IntPtr pwd = (password == null) ? IntPtr.Zero : Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                if (!LogonUser(user, domain, pwd, (int)logonType, (int)logonProvider, out _token))
                {
                    // The import's SetLastError = true keeps the call's error code so that
                    // GetLastWin32Error can read it here, before any other call overwrites it.
                    var error = new Win32Exception(Marshal.GetLastWin32Error());
                    Log.Util.ErrorFormat("Logon of '{0}\\{1}' ({2}) failed: {3}", domain, user, logonType, error.Message);
                    throw error;
                }
            }
            finally
            {
                if (pwd != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(pwd);
            }
            Log.Util.DebugFormat("Logged on '{0}\\{1}' ({2}, delegation={3}, full={4})", domain, user, logonType, delegation, fullAccess);
        }

        public void Dispose()
        {
            // Zeroing the field after closing makes a second Dispose skip CloseHandle.
            if (_token != IntPtr.Zero)
                CloseHandle(_token);
            _token = IntPtr.Zero;
        }
    }
}
