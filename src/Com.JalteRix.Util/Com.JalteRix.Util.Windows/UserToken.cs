using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// The logon of a Windows user (advapi32 LogonUserW) that a process is started under.
    /// On this machine the logon goes through the LogonUserW stand-in (stubs/advapi32, its users file), and no process
    /// can be started under another account's token: once the logon succeeded, the process runs as the service's own user.
    /// </summary>
    public class UserToken : IDisposable
    {
        private string _domain;
        private string _user;
        private SecureString _password;
        private bool _loggedOn;

        public UserToken(string domain, string user, SecureString password)
        {
            _domain = domain;
            _user = user;
            _password = password;
        }

        /// <summary>
        /// The Impersonator is built and disposed at once, so this only proves the credentials and
        /// leaves nothing impersonated. Only a Win32Exception yields false; any other exception
        /// escapes with _loggedOn unchanged.
        /// </summary>
        public bool Logon(Impersonator.LogonType logonType, Impersonator.LogonProvider logonProvider)
        {
            try
            {
                using (new Impersonator(_user, _domain, _password, logonType, false, false, logonProvider))
                    _loggedOn = true;
            }
            catch (Win32Exception ex)
            {
                Log.Util.WarnFormat("Logon of '{0}\\{1}' failed: {2}", _domain, _user, ex.Message);
                _loggedOn = false;
            }
            return _loggedOn;
        }

        public Process StartProcess(string exepath, string args, string workdir)
        {
            // Needs a prior successful Logon or StartProcessWithLogon. After Dispose this throws
            // again.
            if (!_loggedOn)
                throw new InvalidOperationException(string.Format("'{0}\\{1}' is not logged on", _domain, _user));
            return _Start(exepath, args, workdir);
        }

        /// <summary>Logs on (interactive) and starts the process; throws the logon error.</summary>
        public Process StartProcessWithLogon(string exepath, string args, string workdir, bool withProfile, bool netCredentialsOnly)
        {
            // A failing logon throws here, before _loggedOn is set.
            new Impersonator(_user, _domain, _password).Dispose();
            _loggedOn = true;
            return _Start(exepath, args, workdir);
        }

        private Process _Start(string exepath, string args, string workdir)
        {
            // CreateNoWindow takes effect only because UseShellExecute is false.
            var info = new ProcessStartInfo(exepath, args) { WorkingDirectory = workdir, UseShellExecute = false, CreateNoWindow = true };
            Log.Util.InfoFormat("Starting '{0} {1}' for '{2}\\{3}' as the current user", exepath, args, _domain, _user);
            return Process.Start(info);
        }

        public void Dispose()
        {
            // The password stays owned by the caller; this only clears the logon state.
            _loggedOn = false;
        }
    }
}
