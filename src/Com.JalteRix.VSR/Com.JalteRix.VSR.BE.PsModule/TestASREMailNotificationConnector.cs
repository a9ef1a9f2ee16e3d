/*
 * Sends a test email through the stored outgoing email connector to the given recipient and
 * reports the result. It builds a temporary credential from the connector's logon account and the
 * supplied password, or an empty password for anonymous logon. The test runs with the MailKit
 * client when -UseMailKitSMTP is given and with the .NET client otherwise. Only the MailKit path
 * receives the protocol log buffer, which is written as verbose output after success or failure.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Text;

using Com.JalteRix.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.BE.EMail;

namespace Com.JalteRix.VSR.BE.PsModule
{
	[Cmdlet(VerbsDiagnostic.Test, "AsrEMailNotificationConnector", DefaultParameterSetName = "Anonymous")]
	public class TestASREMailNotificationConnector : Cmdlet
	{
		ConfigMgr _cfgMgr;

		[Parameter(Mandatory = true, ParameterSetName = "SecureString", HelpMessage= "Password to access the mailbox, as SecureString.")]
		public System.Security.SecureString Password { get; set; }

		[Parameter(Mandatory = true, ParameterSetName = "ClearString", HelpMessage = "Password to access the mailbox, as clear string.")]
		public String ClearPassword { get; set; }

		[Parameter(Mandatory = true, HelpMessage = "Specify a test email recipient.")]
		public String Recipient { get; set; }

		[Parameter(Mandatory = false, ParameterSetName = "Anonymous", HelpMessage = "Anonymous mailbox access, without a password.")]
		public SwitchParameter Anonymous { get; set; }

		[Parameter(Mandatory = false, HelpMessage = "Use the .NET built-in SMTP client.")]
		public SwitchParameter UseDotNetSMTP { get; set; }

		[Parameter(Mandatory = false, HelpMessage = "Use the MailKit SMTP client.")]
		public SwitchParameter UseMailKitSMTP { get; set; }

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
			MemoryStream logbuf = new MemoryStream ();
			try {
				var conn = ConnectorHelper.GetEmailOutConnector (_cfgMgr);
				if (conn.Active) {
					WriteVerbose ($"{conn.DisplayName} is ON: {conn.RT_DisplayValue}");
				} else {
					WriteWarning ($"{conn.DisplayName} is OFF!");
				}

				// No password is needed when the stored connector is anonymous, when -Anonymous is
				// given, or when no logon account is stored; e.g. a connector with CredUser ''
				// needs no password even without -Anonymous.
				bool suppressPassword = conn.Anonymous || Anonymous.IsPresent || String.IsNullOrEmpty (conn.CredUser); 
				using (var cred = new CItemImpl ("", conn.CredUser)) {
					if (suppressPassword)
						cred.Password = DPUtils.StringToSecureString (""); // empty password
					else if (Password != null)
						cred.Password = Password; 
					else if (ClearPassword != null)
						cred.Password = DPUtils.StringToSecureString (ClearPassword);
					else
						throw new System.ArgumentException ($"Non-anonymous SMTP with mailbox account '{conn.CredUser}' requires the account password! Use the Password or the ClearPassword parameter.");

					string smtpInfo = $"'{conn.Host}:{conn.Port}' ({(suppressPassword ? "anonymous" : conn.CredUser)})";
					WriteObject ($"Testing {smtpInfo}...");
					// Only the -Anonymous switch passes a null credential bucket; the other
					// anonymous cases still pass a bucket holding the empty password.
					var bred = Anonymous.IsPresent ? null : new CredBucket (cred);
					string msg = UseMailKitSMTP.IsPresent ? new SmtpClientFactory (null).Test (conn, bred, Recipient, logbuf) : new SmtpDotNetFactory (null).Test (conn, bred, Recipient);
					if (UseMailKitSMTP.IsPresent)
						_WriteProtocolLog (logbuf.ToArray ());
					WriteObject ("...done: " + msg);
				}
			} catch (Exception exc) {
				// The log is written before ThrowTerminatingError ends the call, so the SMTP
				// dialogue leading up to a failure still reaches the verbose stream.
				if (UseMailKitSMTP.IsPresent)
					_WriteProtocolLog (logbuf.ToArray ());
				ThrowTerminatingError(ASRModule.CreateErrorRecord (exc));
			}

		}

		/// <summary>
		/// Decodes the captured protocol bytes as UTF-8 and writes them as one verbose message; an
		/// empty buffer writes nothing.
		/// </summary>
		private void _WriteProtocolLog(byte[] buf) 
		{
			var text = System.Text.Encoding.UTF8.GetString (buf);
			if (!String.IsNullOrEmpty (text)) {
				WriteVerbose (text);
			}

		}

	}

}
