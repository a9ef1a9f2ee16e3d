/*
 * Reports the stored password server connector settings as verbose lines and warnings, after
 * BeginProcessing has initialised output and checked for admin privileges. ProcessRecord reads the
 * connector from the ConfigMgr built in BeginProcessing. When an API is selected, it lists the
 * connector's fields. It then emits either the connector object itself (with -PassThru) or a
 * one-line status text.
 */
using Com.JalteRix.Util;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.ModelData.Helper;
using System;
using System.Management.Automation;

#pragma warning disable CS1591   // missing XML comments for public Cmdlets (documentation via help)
namespace Com.JalteRix.VSR.BE.PsModule
{
	[Cmdlet(VerbsCommon.Get, "AsrPasswordServerConnector")]
	public class GetAsrPasswordServerConnector : Cmdlet
	{
		/// <summary>
		/// Created in BeginProcessing and read again in ProcessRecord; this cmdlet has no
		/// EndProcessing, so nothing is saved.
		/// </summary>
		ConfigMgr _cfgMgr;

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

				// is active?
				if (conn.PwdAPI != PwdServer.none) {
					// client state info
					String kind = ConnectorHelper.PwdServerName(conn.PwdAPI);
					WriteVerbose ($"{conn.DisplayName} settings:");
					WriteVerbose ($"  API:            {kind}");
					WriteVerbose ($"  Host:           {conn.Host}");
					WriteVerbose ($"  IP port:        {conn.Port}");
					if (!String.IsNullOrEmpty (conn.WebInstance))
						WriteVerbose ($"  URI segment:    {conn.WebInstance}");
					if (!String.IsNullOrEmpty (conn.CredUser))
						WriteVerbose ($"  PwdServer User: {conn.CredUser}");
					if (conn.Opt_Impersonate)
						WriteVerbose ($"  Impersonate:    yes");
					if (!conn.UseSSL) {
						WriteVerbose ($"  HTTPS (SSL):    no");
					}
					// The AIM options are printed only for the CyberArk API; a missing Application
					// ID produces a warning instead of the ID and safe lines.
					if (conn.PwdAPI == PwdServer.AIM) {
						WriteVerbose ("CyberArk options: (Set-AsrCyberArkConnector cmdlet)");
						if (String.IsNullOrEmpty (conn.Opt_AIMAppID))
							WriteWarning ("A CyberArk Application ID will be required to access the Central Certificate Provider API (use Set-AsrCyberArkConnector -AppID).");
						else {
							WriteVerbose ($"  Application ID: {conn.Opt_AIMAppID}");
							if (!String.IsNullOrEmpty (conn.AIMPath))
								WriteVerbose ($"  Default Safe:   {conn.AIMPath}");
						}
					}
					if (!conn.UseSSL) {
						// avoid unencrypted password!
						WriteWarning ($"Consider using HTTPS for SSL encrypted password transfer (-UseSSL parameter)!");
					}
				} else {
					WriteWarning ("No Password Server API selected (-API parameter) - Password Server Connector is OFF.");
				}

				// print info message or value object
				if (PassThru.IsPresent) {
					if (PassThru.ToBool ()) {
						WriteObject (conn);
						return;
					}
				} 
				if (conn.PwdAPI != PwdServer.none) {
					WriteObject (ConnectorHelper.StatusMessage (conn, false));
				}
			} catch (Exception exc) {
				// Any failure, including one from reading the configuration, becomes a terminating
				// error record, which stops the pipeline.
				ThrowTerminatingError(ASRModule.CreateErrorRecord (exc));
			}
		}

	
	}

} 
#pragma warning restore CS1591   // missing XML comments for public Cmdlets (documentation via help)
