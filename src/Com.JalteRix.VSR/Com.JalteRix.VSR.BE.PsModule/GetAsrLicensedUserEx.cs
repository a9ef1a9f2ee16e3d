/*
 * Lists licensed user names from the main license module, filtered by a case-insensitive wildcard
 * pattern and optionally joined by disabled users. BeginProcessing runs the shared setup, loads
 * the license once and builds the pattern. ProcessRecord reads the active list, adds the disabled
 * list on request, sorts the result and emits each name on its own.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.License;
using Com.JalteRix.Util.Util;
using System.Linq;

namespace Com.JalteRix.VSR.BE.PsModule
{
	[Cmdlet(VerbsCommon.Get, "AsrLicensedUserEx")]
	[OutputType(typeof(string[]))]
	public class GetAsrLicensedUserEx : Cmdlet
	{
		// Filter
		[Parameter(Position = 0, HelpMessage = "User name filter, wildcards enabled")]
		public string Filter { get; set; }

		[Parameter(HelpMessage = "Show disabled users also")]
		public SwitchParameter ShowDisabled { get; set; }

		#region Runtime
		/// <summary>
		/// Set once in BeginProcessing and reused by every ProcessRecord call; _mod is the main
		/// module whose user lists are read.
		/// </summary>
		LicInfo _lic;
		LicenseModule _mod;
		WildcardPattern _wildcard;
		#endregion

		#region Overrides
		protected override void BeginProcessing()
		{
			ASRModule.InitOutput(this);

			// Check if running elevated		
			ASRModule.CheckAdminPrivileges(this);

			// Register the machine
			ASRModule.RegisterServerModel();

			WriteVerbose("Loading current settings...");
			_lic = ASRModule.LoadLicense(this);
			_mod = LicenseOperations.GetMainModule(_lic);

			// Define wildcard pattern matcher
			string filter = string.IsNullOrEmpty(Filter) ? "*" : Filter;
			_wildcard = new WildcardPattern(filter, WildcardOptions.IgnoreCase);
			WriteVerbose("Filter is: " + filter);
		}

		private List<string> _filter(IEnumerable<string> list, WildcardPattern wildcard)
		{
			return list.Where(s => wildcard.IsMatch(s)).ToList();
		}

		protected override void ProcessRecord()
		{
			try
			{
				WriteVerbose("Filtering licensed users...");
				// The pattern is applied to the bare names before the disabled list is given its '
				// (disabled)' text, so a pattern matches active and disabled users the same way.
				List<string> users = LicenseOperations.GetUserLicenses(_mod, true).ToList();
				users = _filter(users, _wildcard);

				if (ShowDisabled.IsPresent)
				{
					WriteVerbose("Filtering disabled users...");
					List<string> disabled = LicenseOperations.GetUserLicenses(_mod, false).ToList();
					disabled = _filter(disabled, _wildcard);
					StrHelper.AddPrefix(disabled, null, " (disabled)", false);
					users.AddRange(disabled);
				}
				if (users.Count == 0)
				{
					// No filter, or a filter with wildcards, only gets a verbose note; a literal
					// name such as 'Ops\Admin' that matches nothing writes a non-terminating
					// UserNameNotFound error.
					if (string.IsNullOrEmpty(Filter) || WildcardPattern.ContainsWildcardCharacters(Filter))
					{
						WriteVerbose("No such licensed users.");
					}
					else
					{
						WriteError(new ErrorRecord(new ArgumentException("No such licensed user: '" + Filter + "'."), "UserNameNotFound", ErrorCategory.ObjectNotFound, Filter));
					}
				}

				// Sorting after the merge interleaves disabled entries with active ones by name,
				// and enumerateCollection sends each name as a separate pipeline object.
				users.Sort();

				WriteObject(users, enumerateCollection: true);
			}
			catch (Exception ex)
			{
				ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
			}
		}
		#endregion
	}
}
