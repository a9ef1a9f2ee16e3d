/*
 * Changes the outgoing email notification connector in the application configuration from
 * PowerShell parameters. BeginProcessing loads the configuration into a ConfigMgr and runs the
 * license check against the current connector. ProcessRecord applies only the parameters that were
 * supplied, prints a status line and warns about sender and logon combinations. EndProcessing
 * calls SaveConfig on the same ConfigMgr and optionally restarts the service. The password is not
 * written to the connector object; it is handed to ConnectorHelper.SetEOUTData as a SecureString.
 */
using System;
using System.Management.Automation;

using Com.JalteRix.Util;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.PsModule
{
	/// <summary>
	/// The default parameter set lets the cmdlet run without either password parameter; Password
	/// and ClearPassword sit in separate sets, so only one of them can be given per call.
	/// </summary>
	[Cmdlet(VerbsCommon.Set, "AsrEMailNotificationConnector", DefaultParameterSetName = "NoPassword")]
	public class SetASREMailNotificationConnector : Cmdlet
	{
		ConfigMgr _cfgMgr;

		[Parameter(HelpMessage = "Set active, so email notifications will be sent.")]
		public SwitchParameter On { get; set; }

		[Parameter(HelpMessage = "Set inactive, so email notifications will be skipped.")]
		public SwitchParameter Off { get; set; }

		[Parameter(Position = 0, HelpMessage = "SMTP Server (FQDN or IP address).")]
		public String Host { get; set; }

		[Parameter(Position = 1, HelpMessage = "SMTP Port (default 25, 587 with STARTTLS).")]
		public int? Port { get; set; }

		[Parameter(HelpMessage = "Use STARTTLS encryption (RFC 3207, 'SMTP Service Extension for Secure SMTP over Transport Layer Security').")]
		[ValidateSet("yes", "no")]
		public String UseTLS { get; set; }

		[Parameter(HelpMessage = "Mailbox logon account name (normally the email address; UPN for Windows/Exchange). Empty for anonymous logon.")]
		public String MailboxAccount { get; set; }

		[Parameter(ParameterSetName = "SecureString", HelpMessage = "Password as SecureString.")]
		public System.Security.SecureString Password { get; set; }
		[Parameter(ParameterSetName = "ClearString", HelpMessage = "Password as clear string.")]
		public String ClearPassword { get; set; }

		[Parameter(HelpMessage = "The mailbox logon account name (-MailboxAccount) is the email address to be used as email Sender also (no explicit Sender setting required).")]
		[ValidateSet("yes", "no")]
		public String UseMailboxAsSender { get; set; }

		[Parameter(HelpMessage = "Sender and FROM email address of the generated notification emails, receiving user replies and system error bounces.")]
		public String Sender { get; set; }

		[Parameter(HelpMessage = "CC the email sender for every notification sent.")]
		[ValidateSet("yes", "no")]
		public String CCSender { get; set; }

		[Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
		public SwitchParameter Restart { get; set; }

		protected override void BeginProcessing ()
		{
			ASRModule.InitOutput (this);
			ASRModule.CheckAdminPrivileges (this);
			WriteVerbose ("Loading current settings...");
			_cfgMgr = new ConfigMgr (ASRModule.GetAppEnv ());
			WriteVerbose ("Checking consistency...");
			var conn = ConnectorHelper.GetEmailOutConnector (_cfgMgr);
			ConnectorHelper.CheckLic (this, conn);
		}

		protected override void ProcessRecord ()
		{
			try {
				var conn = ConnectorHelper.GetEmailOutConnector (_cfgMgr);
				if (On.IsPresent) {
					if (On.ToBool ()) {
						conn.Active = true; 
						WriteVerbose ($"Setting {conn.DisplayName} ON...");
					}
				} 
				// Off is checked after On, so passing both leaves the connector inactive.
				if (Off.IsPresent) {
					if (Off.ToBool ()) {
						conn.Active = false;
						WriteVerbose ($"Setting {conn.DisplayName} OFF...");
					}
				}
				if (Host != null) {
					WriteVerbose ($"Setting SMTP host:      {Host}");
					conn.Host = Host;
				}
				if (Port != null) {
					conn.Port = Port.Value;
					WriteVerbose ($"Setting SMTP IP port:   {conn.Port}");
				}
				// Each yes/no option changes the stored flag only when BoolOption reports a value,
				// so omitting -UseTLS keeps the current setting.
				BoolOption opt = BoolOption.Create (UseTLS);
				if (opt.HasValue) {
					conn.UseTLS = opt.Value;
					WriteVerbose ($"Setting TLS mode:       {(conn.UseTLS ? "TLS" : "plain")}");
				}
			
				// Null means the parameter was not given; an empty string switches to anonymous
				// logon and clears the user, e.g. -MailboxAccount '' gives Anonymous = true and
				// CredUser = ''.
				if (MailboxAccount != null) {
					conn.Anonymous = String.IsNullOrEmpty (MailboxAccount);
					conn.CredUser = MailboxAccount;
					WriteVerbose ($"Setting logon account:  {(conn.Anonymous ? "(anonymous)" : MailboxAccount)}");
				}
				if (Password != null) {
					WriteVerbose ($"Setting password...");
					ConnectorHelper.SetEOUTData (Password);
				} else if (ClearPassword != null) {
					WriteVerbose ($"Setting password...");
					// A clear-text password is wrapped into a SecureString so both parameter sets
					// reach the same helper.
					ConnectorHelper.SetEOUTData (DPUtils.StringToSecureString(ClearPassword));
				}

				opt = BoolOption.Create (UseMailboxAsSender);
				if (opt.HasValue) {
					conn.UseCredAsSender = opt.Value;
					WriteVerbose ($"Setting email sender:   {(conn.UseCredAsSender ? "= mailbox" : "")}");
				}
				// UseMailboxAsSender is applied before Sender, so -UseMailboxAsSender yes combined
				// with any non-empty -Sender ends with the flag reset to false. An empty Sender
				// clears the address without touching the flag.
				if (Sender != null) {
					WriteVerbose ($"Setting email sender:   {Sender}");
					if (conn.UseCredAsSender && !String.IsNullOrEmpty (Sender)) {
						// can't have both
						WriteWarning ($"Setting an explicit email sender resets the -UseMailboxAsSender option to 'no'.");
						conn.UseCredAsSender = false;
					}
					conn.Sender = Sender;
				}

				opt = BoolOption.Create (CCSender);
				if (opt.HasValue) {
					conn.CCSender = opt.Value;
					WriteVerbose ($"Setting CCSender:       {opt.YesNoValue}");
				}

				// set display props
				conn.SetComputedProps ();
				WriteObject (ConnectorHelper.StatusMessage (conn, true));

				// The sender hints matter only for an active connector. With no Sender and
				// anonymous logon, no configured address can serve as sender. With a logon account
				// but no mailbox-as-sender, the server may reject senders that differ from the
				// mailbox.
				if (conn.Active) {
					if (String.IsNullOrEmpty (conn.Sender) && conn.Anonymous) {
						if (conn.UseCredAsSender)
							WriteWarning ("Neither a MailboxAccount for SMPT access, nor an explicit Sender mailaddress is specified: A default email address will be used as the notification email sender.");
						else
							WriteWarning ("A default email address will be used as the notification email sender. Use -Sender to specify an appropriate email sender mailaddress.");

					}
					if (!conn.Anonymous && !conn.UseCredAsSender) {
						WriteWarning ("Hint: Non-anonymous SMTP may require the email sender mailaddresses to match the mailbox. If your mailbox logon account (-MailboxAccount) is the mailbox email address, consider -UseMailboxAsSender.");
					}
				}
			} catch (Exception exc) {
				ThrowTerminatingError(ASRModule.CreateErrorRecord (exc));
			}

		}

		protected override void EndProcessing ()
		{
			// The null check covers a ConfigMgr that was never created; the save happens before
			// the restart helper is called, so a restart follows the written settings.
			if (_cfgMgr != null)
				_cfgMgr.SaveConfig ();
			ASRModule.EndProcessWithRestart (this, Restart);
		}
	}
}
