/*
 * Applies license keys through two cmdlets that share one flow: load the current license, print
 * its product header, reject keys that don't fit an OEM license, then activate each key through
 * LicenseOperations and initialize end-user data where the key allows it. Initialize-AsrLicense
 * also registers owner details and can activate the first key offline with an unlock key.
 * Update-AsrLicense requires an already initialized license and accepts both update keys and
 * serial-number keys. Any thrown exception becomes a terminating error, and EndProcessing reloads
 * the license to print its status and optionally restarts the service.
 */
using System;
using System.Management.Automation;

using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.BE.License;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.VSR.BE.PsModule
{
	[Cmdlet(VerbsData.Initialize, "AsrLicense")]
	public class InitializeAsrLicense : Cmdlet
	{
		[Parameter(Mandatory = true, HelpMessage = "Email address")]
		public string Email { get; set; }

		[Parameter(Mandatory = true, HelpMessage = "Company / license owner")]
		public string Company { get; set; }

		[Parameter(Mandatory = false, HelpMessage = "First name")]
		public string Firstname { get; set; }

		[Parameter(Mandatory = false, HelpMessage = "Last name")]
		public string Lastname { get; set; }

		// Keys
		[Parameter(Mandatory = true, HelpMessage = "License activation key to initialize your ScriptRunner license.")]
		[Alias("LK", "Key")]
		public string[] ActivationKey { get; set; }

		// Offline mode
		[Parameter(HelpMessage = "Unlock Key, for offline license activation only.")]
		[Alias("UK")]
		public string UnlockKey { get; set; }

		// Restart
		[Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
		public SwitchParameter Restart { get; set; }

		#region Runtime
		/// <summary>
		/// _changed is set only when ProcessRecord finishes without a terminating error; _start is
		/// the stopwatch whose elapsed time EndProcessing reports.
		/// </summary>
		bool _changed;
		ASRuntime _start;
		#endregion

		#region Overrides
		protected override void BeginProcessing()
		{
			ASRModule.InitOutput(this);

			// Check if running elevated		
			ASRModule.CheckAdminPrivileges(this);

			// Register the machine
			ASRModule.RegisterServerModel();

			// Start stop watch
			_start = new ASRuntime();
		}

		protected override void ProcessRecord()
		{
			try
			{
				WriteVerbose("Loading license...");
				LicInfo old_license = ASRModule.LoadLicense(null);
				string product = ASRModule.GetLicProductString(old_license);
				WriteObject(string.Format("*** {0} ***:", product));

				// Setup user data
				LicFull userData = new LicFull
				{
					LastName = Lastname ?? "",
					FirstName = Firstname ?? "",
					Company = Company,
					MailAddress = Email
				};

				// Check if ActivationKey is matching
				if (old_license.IsOEM())
				{
					// For an OEM license the whole key list is checked at once against the base,
					// OEM and evaluation modules, and a mismatch aborts before any key is
					// activated.
					var mod = new LicenseModule[] { LicenseModule.licBase, LicenseModule.licOEM, LicenseModule.licEval };
					bool match = LicenseOperations.CheckKeyModules(ActivationKey, mod);
					if (!match)
					{
						throw new Exception(string.Format("Error: The license key is not applicable to this product version."));
					}
				}

				// For each ActivationKey
				bool oldKeyUsed = false;
				// When an unlock key is given, only the first valid key goes through offline
				// activation; oldKeyUsed turns true once that succeeds, so later keys take the
				// ActivateLicense path while their verbose message still reads 'Offline'. Both
				// paths receive userData, in which missing names are empty strings.
				string note = string.IsNullOrEmpty(UnlockKey) ? "Online" : "Offline";
				foreach (string activationKey in ActivationKey)
				{
					// Keys that are not serial numbers are skipped with a warning rather than
					// failing the run.
					if (!LicenseOperations.IsSerialNumber(activationKey))
					{
						WriteWarning(string.Format("Ignoring license key '{0}' - not a valid serial number.", activationKey));
						continue;
					}

					// is a re-enable license key?
					if (LicenseOperations.CheckKeyModules(new[] { activationKey }, new[] { LicenseModule.licReEnable }))
					{
						WriteWarning(string.Format("Ignoring license key '{0}' - valid for the Enable-AsrLicensedUser cmdlet only!", activationKey));
						continue;
					}

					// Prepare for online / offline
					string error = "";
					bool isOldKey = false;
					if (!oldKeyUsed && !string.IsNullOrEmpty(UnlockKey))
					{
						// First key - try offline activation
						WriteVerbose(string.Format("Offline license activation for '{0}' at '{1}': {2} with unlock key {3}...",
							Email, Company, activationKey, UnlockKey));
						// A failed offline activation throws, which ends the cmdlet through the
						// terminating error below, so no later key is tried.
						oldKeyUsed = LicenseOperations.ActivateOfflineLicense(userData, UnlockKey, activationKey, out isOldKey, out error);
						if (!oldKeyUsed) { throw new Exception("Error: " + error); }
					}
					else
					{
						WriteVerbose(string.Format("{0} license activation for '{1}' at '{2}': {3}...",
							note, Email, Company, activationKey));
						if (!LicenseOperations.ActivateLicense(userData, activationKey, out isOldKey, out error))
						{ throw new Exception("Error: " + error); }
					}

					// Check if already used?
					if (isOldKey) { WriteWarning(string.Format("Ignoring license key '{0}' - has already been used.", activationKey)); continue; }

					// Can we initialize?
					bool canInit = LicenseOperations.CanInitEndUserData(activationKey, out error);
					// An already-used key is warned about and never reaches this point; otherwise
					// CanInitEndUserData decides from the key, and its error text is reused if
					// LicStore.InitEndUserData fails.
					if (canInit)
					{
						WriteVerbose("Init EndUser license...");
						if (LicStore.InitEndUserData())
						{
							WriteVerbose("EndUser license initialized.");
						}
						else
						{
							// Failure to initialize end-user data is non-terminating, so the
							// remaining keys are still processed.
							WriteError(ASRModule.CreateErrorRecord(new Exception("Init EndUser license failed: " + error)));
						}
						continue;
					}
				}
			}
			catch (Exception ex)
			{
				// ThrowTerminatingError throws, so the _changed assignment after this block is
				// reached only when every key was handled without an exception.
				ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
			}

			// Need restart?
			_changed = true;
		}

		protected override void EndProcessing()
		{
			// Without a completed ProcessRecord there is nothing new to report or restart.
			if (!_changed) return;

			// Print license status
			WriteVerbose(string.Format("...done ({0}).", _start.Elapsed));
			// The license is loaded again so the printed status reflects the keys just activated.
			LicInfo lic = ASRModule.LoadLicense(null);
			ASRModule.WriteLicenseStatus(this, lic);

			// Restart the service if requested
			ASRModule.EndProcessWithRestart(this, Restart, true, false);
		}
		#endregion
	}

	//============================================================================

	#region Update
	[Cmdlet(VerbsData.Update, "AsrLicense")]
	public class UpdateAsrLicense : Cmdlet
	{
		/// <summary>
		/// Key may mix update keys and serial-number activation keys; IsSerialNumber tells them
		/// apart below.
		/// </summary>
		[Parameter(Mandatory = true, Position = 0, HelpMessage = "License update key for your ScriptRunner license.")]
		[Alias("LK")]
		public string[] Key { get; set; }

		// Restart
		[Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
		public SwitchParameter Restart { get; set; }

		#region Overrides
		protected override void BeginProcessing()
		{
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
				WriteVerbose("Loading license...");
				LicInfo lic = ASRModule.LoadLicense(null);
				string product = ASRModule.GetLicProductString(lic);
				WriteObject(string.Format("*** {0} ***:", product));

				// Update keys need an initialized license, so the first key has to come through
				// Initialize-AsrLicense.
				if (!LicenseOperations.IsLicenseInitialized())
				{
					throw new Exception(string.Format("Error: License initialization missing. Use the Initialize-ASRLicense cmdlet for the first license key!"));
				}

				// Check if ActivationKey is matching
				if (lic.IsOEM())
				{
					var mod = new LicenseModule[] { LicenseModule.licBase, LicenseModule.licOEM, LicenseModule.licEval };
					bool match = LicenseOperations.CheckKeyModules(Key, mod);
					if (!match)
					{
						throw new Exception(string.Format("Error: The license key not applicable to this product version."));
					}
				}

				// apply update keys
				string error = "";
				bool usedOnce = false;
				// Two passes over Key: every non-serial update key is added first, then serial
				// keys are activated. For Key = serialA, updateB the work runs updateB then
				// serialA, whatever the argument order.
				foreach (string key in Key)
				{
					// update key
					if (!LicenseOperations.IsSerialNumber(key))
					{
						WriteVerbose("Set license update key: " + key + "...");
						if (!LicenseOperations.AddActivationKey(key, out usedOnce, out error))
						{
							throw new Exception("License update failed: " + error);
						}
					}
				}

				foreach (string key in Key)
				{
					// update activation key
					if (LicenseOperations.IsSerialNumber(key))
					{
						// is a re-enable license key?
						if (LicenseOperations.CheckKeyModules(new[] { key }, new[] { LicenseModule.licReEnable }))
						{
							WriteWarning(string.Format("Ignoring license key '{0}' - valid for the Enable-AsrLicensedUser cmdlet only!", key));
							continue;
						}

						WriteVerbose("Set license activation key: " + key + "...");
						// No owner details are passed here, unlike Initialize-AsrLicense.
						if (!LicenseOperations.ActivateLicense(null, key, out usedOnce, out error))
						{
							throw new Exception("License activation failed: " + error);
						}
						// Activation counts as failed whenever error text comes back, even if the
						// call returned true.
						if (!string.IsNullOrEmpty(error)) { throw new Exception("License activation failed: " + error); }

						// Check if already used?
						if (usedOnce) { WriteWarning(string.Format("Ignoring license key '{0}' - has already been used.", key)); continue; }

						// Can we initialize?
						bool canInit = LicenseOperations.CanInitEndUserData(key, out error);
						if (canInit)
						{
							WriteVerbose("Init EndUser license...");
							if (LicStore.InitEndUserData())
							{
								WriteVerbose("EndUser license initialized.");
							}
							else
							{
								WriteError(ASRModule.CreateErrorRecord(new Exception("Init EndUser license failed: " + error)));
							}
							continue;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
			}
		}

		protected override void EndProcessing()
		{
			// Print license status
			LicInfo lic = ASRModule.LoadLicense(null);
			// There is no change flag in this cmdlet, so the status is printed and the restart
			// request honoured whenever EndProcessing runs.
			ASRModule.WriteLicenseStatus(this, lic);

			// Restart the service if requested
			ASRModule.EndProcessWithRestart(this, Restart, true, false);
		}
		#endregion
	}
	#endregion
}
