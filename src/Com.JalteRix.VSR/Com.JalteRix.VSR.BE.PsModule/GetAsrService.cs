/*
 * Wraps the product's service in two cmdlets: Get-AsrService returns a ServiceController for the
 * name ASRModule supplies, and Restart-AsrService hands the restart to ServiceHelper.
 */
using System;
using System.Management.Automation;
using System.ServiceProcess;

using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.PsModule
{
	[Cmdlet(VerbsCommon.Get, "AsrService")]
	[OutputType(typeof(ServiceController))]
	public class GetASRService : Cmdlet
	{
		#region Overrides
		/// <summary>
		/// Unlike the license cmdlets, neither service cmdlet registers the server model; only
		/// output setup and the elevation check run.
		/// </summary>
		protected override void BeginProcessing()
		{
			ASRModule.InitOutput(this);

			// Check if running elevated
			ASRModule.CheckAdminPrivileges(this);
		}

		protected override void ProcessRecord()
		{
			try
			{
				var service = new ServiceController(ASRModule.GetServiceName());
				WriteObject(service);
			}
			catch (Exception ex)
			{
				ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
			}
		}
		#endregion
	}

	// Restart service
	[Cmdlet(VerbsLifecycle.Restart, "AsrService")]
	[OutputType(typeof(ServiceController[]))]
	public class RestartASRService : Cmdlet
	{
		#region Overrides
		protected override void BeginProcessing()
		{
			ASRModule.InitOutput(this);

			// Check if running elevated
			ASRModule.CheckAdminPrivileges(this);
		}

		protected override void ProcessRecord()
		{
			try
			{
				// Any exception from the restart becomes a terminating error that stops the
				// pipeline.
				ServiceHelper.RestartService(this);
			}
			catch (Exception ex)
			{
				ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
			}
		}
		#endregion
	}
}
