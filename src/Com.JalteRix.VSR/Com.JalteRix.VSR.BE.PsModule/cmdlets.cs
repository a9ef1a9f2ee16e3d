using System;
using System.Management.Automation;
using System.Security.Principal;
using System.ServiceProcess;

using Com.JalteRix.Util.Windows;

// ====================================================================================================================
// ASR cmdlets defined for PowerShell
//
namespace Com.JalteRix.VSR.BE.PsModule
{
    // ----------------------------------------------------------------------------------------------------------------
    // Stop the ASR service
    //
    // Input:   none
    // Output:  ASR service information
    // Errors:  if the ASR service is not registered
    // Notes:   none
    // Security:looks for admin privileges
    //
    [Cmdlet(VerbsLifecycle.Stop, "AsrService")]
    [OutputType(typeof(ServiceController))]
    public class StopASRService : Cmdlet
    {
        /// <summary>
        /// Runs once before ProcessRecord, so the privilege check happens before the service is
        /// touched.
        /// </summary>
        protected override void BeginProcessing()
		{
            ASRModule.InitOutput(this);
            ASRModule.CheckAdminPrivileges(this);
		}

        protected override void ProcessRecord()
        {
            try
            {
                ServiceHelper.StopService(this);
            }
            catch (Exception xcp)
            {
                // Any failure, including a wait timeout, becomes a terminating error that stops
                // the pipeline.
                ThrowTerminatingError(ASRModule.CreateErrorRecord(xcp));
            }
        }
    }

    // ----------------------------------------------------------------------------------------------------------------
    // Start the ASR service
    //
    // Input:   none
    // Output:  ASR service information
    // Errors:  if the ASR service is not registered
    // Notes:   none
    // Security:looks for admin privileges
    //
    [Cmdlet(VerbsLifecycle.Start, "AsrService")]
    [OutputType(typeof(ServiceController))]
    public class StartASRService : Cmdlet
    {
        protected override void BeginProcessing()
        {
            ASRModule.InitOutput(this);
            ASRModule.CheckAdminPrivileges(this);
        }

        /// <summary>
        /// Same flow as StopASRService: the privilege check runs first, and any exception becomes a
        /// terminating error.
        /// </summary>
        protected override void ProcessRecord()
        {
            try
            {
                ServiceHelper.StartService(this);
            }
            catch (Exception xcp)
            {
                ThrowTerminatingError(ASRModule.CreateErrorRecord(xcp));
            }
        }
    }
}
