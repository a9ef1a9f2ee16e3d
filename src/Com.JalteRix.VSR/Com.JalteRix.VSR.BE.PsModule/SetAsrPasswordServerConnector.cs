/*
 * Updates the password server connector in the application configuration from PowerShell
 * parameters. BeginProcessing loads the ConfigMgr and runs the license check. ProcessRecord
 * applies the supplied connection values first and the On/Off switches last, then recomputes the
 * runtime status text. EndProcessing saves through the same ConfigMgr and optionally restarts the
 * service. Passwords go to ConnectorHelper.SetPwdData as a SecureString rather than onto the
 * connector object.
 */
using System;
using System.Management.Automation;
using Com.JalteRix.Util;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.ModelData.Helper;

#pragma warning disable CS1591   // missing XML comments for public Cmdlets (documentation via help)
namespace Com.JalteRix.VSR.BE.PsModule
{
	[Cmdlet(VerbsCommon.Set, "AsrPasswordServerConnector", DefaultParameterSetName = "NoPassword")]
	public class SetAsrPasswordServerConnector : Cmdlet
	{
		ConfigMgr _cfgMgr;

		[Parameter(Position = 0, HelpMessage = "Password Server Host (FQDN or IP address).")]
		public String Host { get; set; }

		[Parameter(Position = 1, HelpMessage = "Add an explicit Password Server port to the URL.")]
		public int? Port { get; set; }

		[Parameter(HelpMessage = "Use SSL encryption (HTTPS) (recommended default).")]
		[ValidateSet ("yes", "no")]
		public String UseSSL { get; set; }

		[Parameter(HelpMessage = "Option: Non-default IIS application URI segment of the Password Server root.")]
		public String WebInstance { get; set; }

		[Parameter(HelpMessage = "Password Server access user account name.")]
		public String User { get; set; }

		[Parameter(ParameterSetName = "SecureString", HelpMessage = "Password Server access password as SecureString.")]
		public System.Security.SecureString Password { get; set; }

		[Parameter(ParameterSetName = "ClearString", HelpMessage = "Password Server access password as clear string.")]
		public String ClearPassword { get; set; }

		[Parameter(Position = 2, HelpMessage = "Password Server API to connect to.")]
		[ValidateSet ("Pleasant Password Server (APIv4)", "Thycotic Secret Server", "Thycotic (WINIntegrated)", "CyberArk AIM API", "NONE")]
		public String API { get; set; }

		[Parameter(HelpMessage = "Optional: Try impersonation (consider for Windows Integrated access).")]
		[ValidateSet ("yes", "no")]
		public String OptImpersonate { get; set; }

		[Parameter(HelpMessage = "Set active, so password retrieval will be enabled.")]
		public SwitchParameter On { get; set; }

		[Parameter(HelpMessage = "Set inactive, so password retrieval will be skipped.")]
		public SwitchParameter Off { get; set; }

		[Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
		public SwitchParameter Restart { get; set; }

		protected override void BeginProcessing ()
		{
			ASRModule.InitOutput (this);
			ASRModule.CheckAdminPrivileges (this);
			WriteVerbose ("Loading current settings...");
			_cfgMgr = new ConfigMgr (ASRModule.GetAppEnv ());
			WriteVerbose ("Checking consistency...");
			var conn = ConnectorHelper.GetPwdConnector (_cfgMgr);
			ConnectorHelper.CheckLic (this, conn);
		}

		protected override void ProcessRecord ()
		{
			try {
				var conn = ConnectorHelper.GetPwdConnector (_cfgMgr);
				if (Host != null) {
					WriteVerbose ($"Setting host:           {Host}");
					conn.Host = Host.Trim();
				}
				if (Port != null) {
					conn.Port = Port.Value;
					WriteVerbose ($"Setting IP port:        {conn.Port}");
				}
				// The SSL flag changes only when BoolOption reports a value; omitting -UseSSL
				// keeps the stored mode.
				BoolOption opt = BoolOption.Create (UseSSL);
				if (opt.HasValue) {
					conn.UseSSL = opt.Value;
					WriteVerbose ($"Setting SSL mode:       {(conn.UseSSL ? "SSL" : "plain")}");
				}
				if (User != null) {
					conn.CredUser = User.Trim();
					WriteVerbose ($"Setting logon account:  '{User}'");
				}
				// WebInstance has three outcomes. Whitespace-only input keeps the default (an
				// empty value). Input made only of slashes, such as ' / ', trims to empty and is
				// stored as '/' to mark an explicitly empty segment. Input such as ' /app/ ' is
				// stored as 'app'.
				if (WebInstance != null) { 
					conn.WebInstance = WebInstance.Trim ().Trim (new char[] { '/', '\\' }).Trim();
					if (String.IsNullOrWhiteSpace (WebInstance))
						WriteVerbose ($"Using IIS URI segment:  (default)");
					else if (String.IsNullOrEmpty (conn.WebInstance)) {
						conn.WebInstance = "/";
						WriteVerbose ($"Using IIS URI segment:  (empty)");
					} else
						WriteVerbose ($"Using IIS URI segment:  '{conn.WebInstance}'");

				}
				if (Password != null) {
					WriteVerbose ($"Setting password...");
					ConnectorHelper.SetPwdData (Password);
				} else if (ClearPassword != null) {
					WriteVerbose ($"Setting password...");
					ConnectorHelper.SetPwdData (DPUtils.StringToSecureString(ClearPassword));
				}
				// Selecting an API that maps to PwdServer.none also sets the connector inactive.
				if (!String.IsNullOrEmpty (API)) {
					conn.PwdAPI = ConnectorHelper.PwdServerKind (API.Trim());
					if (conn.PwdAPI == PwdServer.none) {
						WriteWarning ("Setting Connector OFF.");
						conn.Active = false;
					}
					else
						WriteVerbose ($"Setting API:            {ConnectorHelper.PwdServerName (conn.PwdAPI)}");
				}
				opt = BoolOption.Create (OptImpersonate);
				if (opt.HasValue) {
					conn.Opt_Impersonate = opt.Value;
					WriteVerbose ($"Setting Impersonate:    {opt.OnOffValue}");
				}

				// on/off
				if (On.IsPresent) {
					if (On.ToBool ()) {
						WriteVerbose ($"Setting {conn.DisplayName} ON...");
						if (conn.PwdAPI == PwdServer.none)
							throw new Exception ("Password Server API setting is required (-API parameter) before you can set Password Server Connector to ON.");
						if (String.IsNullOrEmpty (conn.Host))
							throw new Exception ("Host setting is required (-Host parameter) before you can set Password Server Connector to ON.");
						conn.Active = true;
					}
				} 
				// Off is evaluated last and wins over On when both are given.
				if (Off.IsPresent) {
					if (Off.ToBool ()) {
						WriteVerbose ($"Setting {conn.DisplayName} OFF...");
						conn.Active = false;
					}
				}
				// RT_StatusInfo is cleared for an inactive connector. For an active one it reads
				// '<API name> on <HostInstanceURI>', and plain HTTP triggers a warning because the
				// password would travel unencrypted.
				if (!conn.Active) {
					conn.RT_StatusInfo = "";
				} else {
					if (!conn.UseSSL) {
						// avoid unencrypted password!
						WriteWarning ($"Consider using HTTPS for SSL encrypted password transfer (-UseSSL parameter)!");
					}
					conn.RT_StatusInfo = $"{ConnectorHelper.PwdServerName (conn.PwdAPI)} on {conn.HostInstanceURI}";
				}
				// Computed properties are refreshed after RT_StatusInfo is set and before
				// StatusMessage reads them.
				conn.SetComputedProps();
				WriteObject (ConnectorHelper.StatusMessage (conn, true));
			} catch (Exception exc) {
				ThrowTerminatingError(ASRModule.CreateErrorRecord (exc));
			}

		}

		protected override void EndProcessing ()
		{
			// The save runs even when ProcessRecord had nothing to apply; the null check covers a
			// ConfigMgr that was never constructed.
			if (_cfgMgr != null)
				_cfgMgr.SaveConfig ();
			ASRModule.EndProcessWithRestart (this, Restart);
		}
	}
}
#pragma warning restore CS1591   // missing XML comments for public Cmdlets (documentation via help)
