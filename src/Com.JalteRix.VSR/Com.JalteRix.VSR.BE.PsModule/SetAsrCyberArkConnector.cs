/*
 * Adds the CyberArk AIM options (application ID, default safe and default folder) to a password
 * server connector whose API is already AIM; any other API makes ProcessRecord throw. Values are
 * trimmed and normalised in ProcessRecord, and _changed records whether any option was given.
 * EndProcessing saves the ConfigMgr and passes _changed on to the restart helper.
 */
using Com.JalteRix.Util;
using Com.JalteRix.VSR.Base.ModelData;
using System;
using System.Management.Automation;

#pragma warning disable CS1591   // missing XML comments for public Cmdlets (documentation via help)
namespace Com.JalteRix.VSR.BE.PsModule
{
	[Cmdlet(VerbsCommon.Set, "AsrCyberArkConnector")]
	public class SetAsrCyberArkConnector : Cmdlet
	{
		ConfigMgr _cfgMgr;
		/// <summary>
		/// Set to true by any of the three option parameters; it stays false when the cmdlet is
		/// only run to report.
		/// </summary>
		bool _changed;

		[Parameter(HelpMessage = "Configured Application ID of the ScriptRunner application in CyberArk.")]
		public String AppID { get; set; }

		[Parameter(HelpMessage = "Default CyberArk safe to search for a password.")]
		public String DefaultSafe { get; set; }

		[Parameter(HelpMessage = "Default CyberArk folder to search for a password.")]
		public String DefaultFolder { get; set; }

		[Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
		public SwitchParameter Restart { get; set; }

		[Parameter(HelpMessage = "Return a value object, instead of print string output.")]
		public SwitchParameter PassThru { get; set; }

		protected override void BeginProcessing ()
		{
			ASRModule.InitOutput (this);
			ASRModule.CheckAdminPrivileges (this);
			WriteVerbose ("Loading current settings...");
			_cfgMgr = new ConfigMgr (ASRModule.GetAppEnv ());
		}

		protected override void ProcessRecord ()
		{
			try {
				var conn = ConnectorHelper.GetPwdConnector (_cfgMgr);
				string pn = ConnectorHelper.PwdServerName (PwdServer.AIM);
				if (conn.PwdAPI != PwdServer.AIM)
					throw new Exception ($"The configured Password Server API must be '{pn}' to add CyberArk specific options. (Use Set-AsrPasswordServerConnector -API)");
				if (AppID != null) {
					WriteVerbose ($"Setting Application ID: '{AppID}'");
					conn.Opt_AIMAppID = AppID.Trim();
					_changed = true;
				}
				if (DefaultSafe != null) {
					// Normalises a path-like value: ' /Safe1/Sub/ ' becomes '/Safe1/Sub/', then
					// '\Safe1\Sub\', then 'Safe1\Sub' once the outer backslashes and whitespace
					// are trimmed.
					conn.Opt_AIMDefaultSafe = DefaultSafe.Trim().Replace('/', '\\').Trim(new char[] { '\\' }).Trim();
					WriteVerbose ($"Setting default Safe:   '{conn.Opt_AIMDefaultSafe}'");
					_changed = true;
				}
				if (DefaultFolder != null) {
					conn.Opt_AIMDefaultFolder = DefaultFolder.Trim().Replace('/', '\\').Trim(new char[] { '\\' }).Trim();
					WriteVerbose ($"Setting default Folder: '{conn.Opt_AIMDefaultFolder}'");
					_changed = true;
				}

				conn.SetComputedProps ();

				if (String.IsNullOrEmpty (conn.Opt_AIMAppID))
					WriteWarning ("A CyberArk Application ID will be required to access the Central Certificate Provider API (-AppID parameter).");

				// With -PassThru the connector object replaces the text output.
				if (PassThru.IsPresent && PassThru.ToBool ()) {
					WriteObject (conn);
					return;
				}

				// on success, output a state message
				string txt = ConnectorHelper.StatusMessage (conn, false);
				// The status line is written only when an Application ID is set, otherwise the
				// warning above is the only feedback; the AIMPath part is appended only when it is
				// non-empty.
				if (!String.IsNullOrEmpty (conn.Opt_AIMAppID)) {
					txt += $" (CyberArk Application ID: '{conn.Opt_AIMAppID}'";
					if (!String.IsNullOrEmpty (conn.AIMPath))
						txt += $" for '{conn.AIMPath}'";
					WriteObject (txt + ")");
				}
			} catch (Exception exc) {
				ThrowTerminatingError(ASRModule.CreateErrorRecord (exc));
			}
		}

		protected override void EndProcessing ()
		{
			if (_cfgMgr != null)
				_cfgMgr.SaveConfig ();
			// Unlike the other Set cmdlets, this one passes _changed, so the restart helper learns
			// whether any option was actually set.
			ASRModule.EndProcessWithRestart (this, Restart, _changed);
		}
	}
} 
#pragma warning restore CS1591   // missing XML comments for public Cmdlets (documentation via help)
