// Stand-in of the service control manager. A service is registered, as an installer would, by the file
// <VSR_WINDOWS_ROOT>/services/<name> that names its program on the first line and its arguments on the following ones.
// Start runs the program (its output goes to services/<name>.log, its process ID to services/<name>.pid), Stop sends it
// SIGTERM, and Status says whether that process runs.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VSR.Stubs.Windows;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int signal);

        private const int SIGTERM = 15;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        string _File(string suffix)
        {
            return Path.Combine(WindowsRoot.Folder("services"), WindowsRoot.SafeName(ServiceName) + suffix);
        }

        int _Pid()
        {
            int pid;
            return File.Exists(_File(".pid")) && int.TryParse(File.ReadAllText(_File(".pid")).Trim(), out pid) ? pid : 0;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                int pid = _Pid();
                try
                {
                    if (pid > 0 && !Process.GetProcessById(pid).HasExited)
                        return ServiceControllerStatus.Running;
                }
                catch (ArgumentException)
                {
                }
                // Only Running or Stopped is ever reported, never a pending or paused state. A
                // name with no registration file also reads as Stopped, where the real class
                // throws InvalidOperationException.
                return ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            if (!File.Exists(_File("")))
                throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("Service " + ServiceName + " is running");
            var command = File.ReadAllLines(_File("")).Where(l => l.Trim().Length > 0).ToList();
            var psi = new ProcessStartInfo("/bin/sh") { UseShellExecute = false };
            psi.ArgumentList.Add("-c");
            psi.ArgumentList.Add("exec \"$0\" \"$@\" >> \"" + _File(".log") + "\" 2>&1");
            foreach (var part in command)
                psi.ArgumentList.Add(part.Trim());
            using (var process = Process.Start(psi))
                File.WriteAllText(_File(".pid"), process.Id.ToString());
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Service " + ServiceName + " is not running");
            kill(_Pid(), SIGTERM);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > until)
                    throw new System.TimeoutException("Service " + ServiceName + " did not reach " + desiredStatus);
                System.Threading.Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
        }
    }
}
