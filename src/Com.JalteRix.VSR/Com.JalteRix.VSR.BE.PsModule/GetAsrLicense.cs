/*
 * Reports the current license: shared setup runs first, then the license is loaded and either
 * returned as a status object or printed as a product header followed by status lines.
 */
using System;
using System.Management.Automation;

using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.BE.PsModule
{
	[Cmdlet(VerbsCommon.Get, "AsrLicense")]
	public class GetAsrLicense : Cmdlet
	{
		[Parameter(HelpMessage = "Return a value hashmap object, instead of print string output.")]
		public SwitchParameter AsObject { get; set; }

		#region Overrides
		protected override void BeginProcessing()
		{
			// Output setup, the elevation check and machine registration run in this order before
			// any license is read, as in the other license cmdlets.
			ASRModule.InitOutput(this);

			// Check if running elevated
			ASRModule.CheckAdminPrivileges(this);

			// Register the machine
			ASRModule.RegisterServerModel();
		}

		protected override void ProcessRecord()
		{
			try
			{
				// With -AsObject the status object from GetLicenseStatusObject is the only output,
				// and the header line is not written.
				if (AsObject.IsPresent && AsObject.ToBool())
				{
					WriteVerbose("Loading license...");
					LicInfo license = ASRModule.LoadLicense(null);
					var hash = ASRModule.GetLicenseStatusObject(this, license);
					WriteObject(hash);
					return;
				}
				
				WriteVerbose("Loading license...");
				LicInfo lic = ASRModule.LoadLicense(null);
				string product = ASRModule.GetLicProductString(lic);
				WriteObject(string.Format("*** {0} ***:", product));
				ASRModule.WriteLicenseStatus(this, lic);
			}
			catch (Exception ex)
			{
				ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
			}
		}
		#endregion
	}
}
