// Stand-in of the service control manager: a named service's status is kept in the file
// <VSR_WINDOWS_ROOT>/services/<name>.status, which Start and Stop change.
using System;
using System.IO;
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
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        string _File
        {
            get { return Path.Combine(WindowsRoot.Folder("services"), WindowsRoot.SafeName(ServiceName) + ".status"); }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                ServiceControllerStatus status;
                return File.Exists(_File) && Enum.TryParse(File.ReadAllText(_File).Trim(), out status) ? status : ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("Service " + ServiceName + " is running");
            File.WriteAllText(_File, ServiceControllerStatus.Running.ToString());
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Service " + ServiceName + " is not running");
            File.WriteAllText(_File, ServiceControllerStatus.Stopped.ToString());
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
