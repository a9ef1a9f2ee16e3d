/*
 * Starts, stops or restarts the service whose name ASRModule supplies, on behalf of a PowerShell
 * cmdlet. Each public method opens its own ServiceController and disposes it after the private
 * stop or start helper runs; restart runs stop and then start on the same controller. The helpers
 * send a command only when the service is not already in, or moving toward, the target state. They
 * then wait up to five seconds and write the controller to the pipeline once the target state is
 * reached. The cmdlet may be null, in which case nothing is written.
 */
using System;
using System.Management.Automation;
using System.ServiceProcess;

// ====================================================================================================================
// Helper class for end-user interaction with the ASR VSR
// 
namespace Com.JalteRix.VSR.BE.PsModule
{ 
    internal class ServiceHelper 
    {
        // ------------------------------------------------------------------------------------------------------------
        // Restart the ASR service
        //
        internal static void RestartService(Cmdlet cmdlet)
        {
            // The controller is written once before stopping and again after each step succeeds,
            // so one restart can emit up to three objects.
            using (ServiceController service = new ServiceController(ASRModule.GetServiceName()))
            {
                if (cmdlet != null)
                    cmdlet.WriteObject(service);

                _StopService(cmdlet, service);
                _StartService(cmdlet, service);
            }
        }
          
        // ------------------------------------------------------------------------------------------------------------
        // Stop the ASR service
        //
        internal static void StopService(Cmdlet cmdlet)
        {
            using (ServiceController service = new ServiceController(ASRModule.GetServiceName()))
                _StopService(cmdlet, service);
        }

        // ------------------------------------------------------------------------------------------------------------
        // Start the ASR service
        //
        internal static void StartService(Cmdlet cmdlet)
        {
            using (ServiceController service = new ServiceController(ASRModule.GetServiceName()))
                _StartService(cmdlet, service);
        }

        // ============================================================================================================
        // Private Methods
        //
        private static void _StopService(Cmdlet cmdlet, ServiceController service)
        {
            string name = ASRModule.GetServiceName();
            const int timeout = 5000;
            var timeoutSpan = TimeSpan.FromMilliseconds(timeout);

            // A service that is already stopping is not sent a second Stop; it is only waited for.
            if (service.Status != ServiceControllerStatus.Stopped && service.Status != ServiceControllerStatus.StopPending)
            {
                if (cmdlet != null)
                    cmdlet.WriteVerbose("Stopping " + name + "...");
                
                service.Stop();
            }

            // WaitForStatus throws System.ServiceProcess.TimeoutException when Stopped is not
            // reached in time, so a slow stop aborts a restart before the start step.
            service.WaitForStatus(ServiceControllerStatus.Stopped, timeoutSpan);

            if (cmdlet != null && service.Status == ServiceControllerStatus.Stopped)
                cmdlet.WriteObject(service);
        }

        private static void _StartService(Cmdlet cmdlet, ServiceController service)
        {
            string name = ASRModule.GetServiceName();
            const int timeout = 5000;
            var timeoutSpan = TimeSpan.FromMilliseconds(timeout);
            
            // ContinuePending counts as already starting, because that state also leads to
            // Running.
            if (service.Status != ServiceControllerStatus.Running && 
                service.Status != ServiceControllerStatus.StartPending &&
                service.Status != ServiceControllerStatus.ContinuePending)
            {
                if (cmdlet != null)
                    cmdlet.WriteVerbose("Starting " + name + "...");

                service.Start();
            }

            // Throws System.ServiceProcess.TimeoutException when Running is not reached within the
            // timeout; the cmdlets turn such exceptions into terminating errors.
            service.WaitForStatus(ServiceControllerStatus.Running, timeoutSpan);

            if (cmdlet != null && service.Status == ServiceControllerStatus.Running)
                cmdlet.WriteObject(service);
        }
    }
}
