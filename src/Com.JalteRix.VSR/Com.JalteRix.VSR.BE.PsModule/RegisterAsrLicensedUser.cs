/*
 * Manages individual user licenses through three confirmation-gated cmdlets.
 * Register-AsrLicensedUser reserves a license for each normalized name, Disable-AsrLicensedUser
 * deactivates named or syntactically invalid entries and can re-enable disabled entries with valid
 * syntax, and Enable-AsrLicensedUser first applies a re-enable activation key once in
 * BeginProcessing and then re-enables each piped user. Each cmdlet runs the shared setup and loads
 * the license in BeginProcessing, then keeps that LicInfo for all pipeline records and passes it
 * with the main module to LicenseOperations. Errors inside ProcessRecord are written as
 * non-terminating, so later pipeline input is still processed.
 */
using System;
using System.Linq;
using System.Management.Automation;

using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.BE.License;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.BE.PsModule
{
	[Cmdlet(VerbsLifecycle.Register, "AsrLicensedUser", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
	public class RegisterAsrLicensedUser : Cmdlet
	{
		[Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true,
			HelpMessage = "Exact string (including case!) for the licensed user account to register")]
		[Alias("User")]
		public string[] ExactLicensedUserString { get; set; }

		[Parameter(HelpMessage = "Override confirmation.")]
		public SwitchParameter Force { get; set; }

		#region Runtime
		/// <summary>
		/// Loaded once in BeginProcessing; its Comment is read for the failure text after a failed
		/// registration.
		/// </summary>
		LicInfo lic;
		#endregion

		#region Overrides
		protected override void BeginProcessing()
		{
			ASRModule.InitOutput(this);

			// Check if running elevated		
			ASRModule.CheckAdminPrivileges(this);

			// Register the machine
			ASRModule.RegisterServerModel();

			// Load current settings
			WriteVerbose("Loading current settings...");
			lic = ASRModule.LoadLicense(this);
		}

		protected override void ProcessRecord()
		{
			try
			{
				var mod = LicenseOperations.GetMainModule(lic);
				foreach (var user in ExactLicensedUserString)
				{
					// ToNormalized decides whether the string is usable as a user name; an empty
					// result rejects it, and the record's other names continue.
					var puser = LicenseOperations.ToNormalized(user);
					if (string.IsNullOrEmpty(puser))
					{
						WriteError(ASRModule.CreateErrorRecord(string.Format("Invalid user string: '{0}'.", user)));
						continue;
					}

					WriteWarning(string.Format("Caution: This will reserve a user license for name '{0}'!", puser));
					// -Force skips the prompt; otherwise ShouldProcess, with ConfirmImpact High,
					// asks for confirmation under default preferences and honours -WhatIf.
					if (Force.ToBool() || ShouldProcess(puser, "register as licensed user"))
					{
						// The last argument is the enableDeactivated flag; Register passes false,
						// while Enable and the repair path pass true.
						if (LicenseOperations.CheckUserLicense(mod, lic, puser, false))
						{
							WriteObject(puser);
						}
						else
						{
							WriteError(ASRModule.CreateErrorRecord(string.Format("Error registering a licensed user for '{0}': {1}", puser, lic.Comment)));
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A thrown exception stops the rest of this record's names but, being
				// non-terminating, lets later pipeline records run.
				WriteError(ASRModule.CreateErrorRecord(ex));
			}
		}
		#endregion
	}

	//================================================================================

	[Cmdlet(VerbsLifecycle.Disable, "AsrLicensedUser", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High, DefaultParameterSetName="User")]
	[OutputType(typeof(string[]))]
	public class DisableAsrLicensedUser : PSCmdlet
	{
		/// <summary>
		/// The class derives from PSCmdlet so that ParameterSetName can be read; the default 'User'
		/// set takes names, and the 'Invalid' set takes the two switches.
		/// </summary>
		[Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true,
			ParameterSetName = "User", HelpMessage = "Exact string (including case!) for the licensed user account to disable")]
		[Alias("User")]
		public string[] ExactLicensedUserString { get; set; }

		[Parameter(ParameterSetName = "Invalid", HelpMessage = "Disable all invalid licensed user entries.")]
		public SwitchParameter Invalid { get; set; }

		[Parameter(ParameterSetName = "Invalid", HelpMessage = "Repair disabled users with correct syntax.")]
		public SwitchParameter Repair { get; set; }

		#region Runtime
		/// <summary>
		/// _lics holds the active user names fetched once in BeginProcessing and is the list every
		/// input name is matched against.
		/// </summary>
		LicInfo _lic;
		LicenseModule _mod;
		System.Collections.Generic.IEnumerable<string> _lics;
		#endregion

		#region Internals
		//------------------------------------------------------------------------------
		private System.Collections.Generic.IEnumerable<string> _GetInvalidEntries(System.Collections.Generic.IEnumerable<string> lics)
		{
			// Invalid entries are active names that WouldNormalize flags; when FORCENORMALIZE is
			// off, no entry counts as invalid and an empty list is returned.
			if (LicenseOperations.FORCENORMALIZE)
			{
				return lics.Where(user => LicenseOperations.WouldNormalize(user));
			}
			return new System.Collections.Generic.List<string>();
		}

		private System.Collections.Generic.IEnumerable<string> _GetValidEntries(System.Collections.Generic.IEnumerable<string> lics)
		{
			// The complement of the invalid filter, used by repair on disabled names; it is also
			// empty when FORCENORMALIZE is off, so repair then does nothing.
			if (LicenseOperations.FORCENORMALIZE)
			{
				return lics.Where(user => !LicenseOperations.WouldNormalize(user));
			}
			return new System.Collections.Generic.List<string>();
		}

		//------------------------------------------------------------------------------
		private string _normalize(System.Collections.Generic.IEnumerable<string> users, string pn)
		{
			// Maps an input to the stored spelling: an exact match wins, then the first
			// case-insensitive match in the current culture, otherwise an empty string. With
			// stored 'Ops\Admin', the input 'ops\admin' returns 'Ops\Admin' and 'Ops\Guest'
			// returns empty.
			if (users.Contains(pn)) return pn;
			foreach (string user in users)
			{
				if (user.Equals(pn, StringComparison.CurrentCultureIgnoreCase))
				{
					return user;
				}
			}
			return "";
		}

		#endregion

		#region Overrides
		protected override void BeginProcessing()
		{
			ASRModule.InitOutput(this);

			// Check if running elevated		
			ASRModule.CheckAdminPrivileges(this);

			// Register the machine
			ASRModule.RegisterServerModel();

			// Load current settings
			WriteVerbose("Loading current settings...");
			_lic = ASRModule.LoadLicense(this);
			_mod = LicenseOperations.GetMainModule(_lic);
			_lics = LicenseOperations.GetUserLicenses(_mod, true);
		}

		protected override void ProcessRecord()
		{
			try
			{
				// build list
				System.Collections.Generic.List<string> list;
				if (ParameterSetName.Equals("Invalid"))
				{
					// In the 'Invalid' set the list comes only from -Invalid, so -Repair alone
					// warns 'Nothing to disable' and then just runs the repair step.
					list = Invalid.IsPresent ? _GetInvalidEntries(_lics).ToList() : new System.Collections.Generic.List<string>();
					if (list.Count == 0)
					{
						WriteWarning("Nothing to disable.");
					}
				}
				else
				{
					list = new System.Collections.Generic.List<string>(ExactLicensedUserString);
				}
				if (list.Count > 0)
				{
					WriteWarning("Caution: There is no way to re-enable a disabled licensed user!");
				}

				// process
				foreach (var user in list)
				{
					// Names carrying the ' (disabled)' suffix are skipped; this check is
					// case-sensitive.
					if (user.EndsWith(" (disabled)"))
					{
						WriteWarning("Already disabled: " + user);
						continue;
					}
					var puser = _normalize(_lics, user);
					if (string.IsNullOrEmpty(puser))
					{
						WriteError(ASRModule.CreateErrorRecord(new Exception(string.Format("No such licensed user: '{0}'.", user))));
						continue;
					}

					// No -Force exists here, so each disable goes through ShouldProcess, which
					// prompts by default because of the High confirm impact.
					if (ShouldProcess(puser, "disable"))
					{
						if (LicenseOperations.DeactivateUserLicense(_mod, _lic, puser))
						{
							WriteObject(puser);
						}
						else
						{
							WriteError(ASRModule.CreateErrorRecord(new Exception(string.Format("Error disabling licensed user '{0}': {1}.", puser, _lic.Comment))));
						}
					}
				}

				// Repair?
				if (ParameterSetName.Equals("Invalid") && Repair.IsPresent)
				{
					// Repair reads the disabled list (false) and re-enables each entry whose
					// syntax is valid, with one ShouldProcess per entry.
					var users = LicenseOperations.GetUserLicenses(_mod, false);
					foreach (var user in _GetValidEntries(users).ToList())
					{
						if (ShouldProcess(user, "repair"))
						{
							if (LicenseOperations.CheckUserLicense(_mod, _lic, user, true))
							{
								WriteVerbose("Repaired licensed user: " + user);
							}
							else
							{
								WriteError(ASRModule.CreateErrorRecord(new Exception(string.Format("Error repairing license for '{0}': {1}", user, _lic.Comment))));
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				WriteError(ASRModule.CreateErrorRecord(ex));
			}
		}
		#endregion
	}

	//================================================================================

	[Cmdlet(VerbsLifecycle.Enable, "AsrLicensedUser", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
	public class EnableAsrLicensedUser : Cmdlet
	{
		[Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true,
			HelpMessage = "Exact string (including case!) for the licensed user account to reactivate.")]
		[Alias("User")]
		public string[] ExactLicensedUserString { get; set; }

		/// <summary>
		/// A single key serves every piped user; it is applied once in BeginProcessing, not per
		/// record.
		/// </summary>
		[Parameter(Mandatory = true, Position = 1, HelpMessage = "License activation key to reactivate a previously disabled user account.")]
		[Alias("LK", "Key")]
		public string ActivationKey { get; set; }

		[Parameter(HelpMessage = "Override confirmation.")]
		public SwitchParameter Force { get; set; }

		#region Runtime
		LicInfo lic;
		/// <summary>
		/// activated records that the apply step was confirmed; ProcessRecord refuses to enable
		/// anyone while it is false.
		/// </summary>
		bool activated;
		#endregion

		#region Overrides
		protected override void BeginProcessing()
		{
			ASRModule.InitOutput(this);

			// Check if running elevated		
			ASRModule.CheckAdminPrivileges(this);

			// Register the machine
			ASRModule.RegisterServerModel();

			// Load current settings
			WriteVerbose("Loading current settings...");
			lic = ASRModule.LoadLicense(this);

			// Check session license
			try
			{
				// Session valid?
				if (lic.UsersRemaining == 0)
				{
					// First of four checks that run in order: a free user license, a serial-number
					// key, a key of the re-enable module, and a key that CheckKeyExpired reports
					// as not expired. The first failure becomes a terminating error, so no record
					// is processed.
					throw new Exception("No more free licenses available.");
				}

				// Serial number?
				if (!LicenseOperations.IsSerialNumber(ActivationKey))
				{
					throw new Exception(string.Format("Error: The activation key is not a valid serial number ({0}).", ActivationKey));
				}

				// Is re-enable key?
				if (!LicenseOperations.CheckKeyModules(new[] { ActivationKey }, new[] { LicenseModule.licReEnable }))
				{
					throw new Exception(string.Format("Error: The activation key is not a valid for use with this cmdlet ({0}).", ActivationKey));
				}

				// Is not expired?
				if (!LicenseOperations.CheckKeyExpired(new[] { ActivationKey }, false))
				{
					throw new Exception(string.Format("Error: The activation key is already expired ({0}).", ActivationKey));
				}

				// Apply license key
				string error = "";
				bool isOldKey = false;
				WriteVerbose("Applying license activation key: " + ActivationKey + "...");
				// With -Force the key is applied without a prompt; if the prompt is declined,
				// activated stays false and the key is never sent.
				if ((Force.IsPresent && Force.ToBool()) || ShouldProcess("License activation key", "apply"))
				{
					activated = true;
					if (!LicenseOperations.ActivateLicense(null, ActivationKey, out isOldKey, out error))
					{
						throw new Exception(string.Format("License activation failed: '{0}'", error));
					}
					// Returned error text, or a key reported as already used, also counts as
					// failure.
					if (!string.IsNullOrEmpty(error)) { throw new Exception(string.Format("License activation failed: '{0}'", error)); }

					// Check if already used?
					if (isOldKey) { throw new Exception(string.Format("License activation failed: The activation key '{0}' has already been used.", ActivationKey)); }
				}
			}
			catch (Exception ex)
			{
				ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
			}
		}

		protected override void ProcessRecord()
		{
			try
			{
				var mod = LicenseOperations.GetMainModule(lic);
				foreach (var user in ExactLicensedUserString)
				{
					var puser = LicenseOperations.ToNormalized(user);
					if (string.IsNullOrEmpty(puser))
					{
						WriteError(ASRModule.CreateErrorRecord(string.Format("Invalid user string: '{0}'.", user)));
						continue;
					}

					// make sure its normalized and exists
					if (!LicenseOperations.ExistUserLicense(mod, lic, puser))
					{
						// try to normalize
						bool found = false;
						// When the normalized name is not found but ends in ' (disabled)' in any
						// case, the 11-character suffix is cut and the bare name retried, so
						// 'Ops\Admin (disabled)' becomes 'Ops\Admin'.
						if (puser.EndsWith(" (disabled)", StringComparison.OrdinalIgnoreCase))
						{
							string repaired = puser.Substring(0, puser.Length - " (disabled)".Length);
							if (LicenseOperations.ExistUserLicense(mod, lic, repaired))
							{
								puser = repaired;
								found = true;
							}
						}
						if (!found)
						{
							WriteError(ASRModule.CreateErrorRecord(string.Format("Error: The user '{0}' is not a registered user.", user)));
							continue;
						}
					}

					WriteWarning(string.Format("Caution: This will reserve a user license for name '{0}'!", puser));
					// This per-user prompt is separate from the key prompt in BeginProcessing;
					// declining it skips only this user.
					if ((!Force.IsPresent || !Force.ToBool()) && !ShouldProcess(puser, "re-enable disabled licensed user"))
					{
						continue;
					}

					if (!activated)
					{
						WriteError(ASRModule.CreateErrorRecord(string.Format("Can't re-enable user '{0}' this time - license ActivationKey was not applied.", puser)));
						continue;
					}
					// UsersRemaining is checked again for each user; a zero throws into the catch
					// below, which ends this record's remaining names with one error.
					if (lic.UsersRemaining == 0)
					{
						throw new Exception(string.Format("No more free licenses available."));
					}
						
					// Enable
					if (LicenseOperations.CheckUserLicense(mod, lic, puser, enableDeactivated: true))
					{
						WriteObject(puser);
					}
					else
					{
						WriteError(ASRModule.CreateErrorRecord(string.Format("Error registering a licensed user for '{0}': {1}", puser, lic.Comment)));
					}
				}
			}
			catch (Exception ex)
			{
				WriteError(ASRModule.CreateErrorRecord(ex));
			}
		}

		protected override void EndProcessing()
		{
		}
		#endregion
	}
}
