/*
 * Configures the SQL report connector: active state, user name, password and connection string.
 * BeginProcessing loads the configuration and stops early when the connector is missing or not
 * licensed. ProcessRecord sets the flags and user on the entity, sends the password to the
 * credential store and the connection string to its own storage. It then checks that an active
 * connector has a connection string and reports the pending state. EndProcessing saves the
 * configuration and always reports a change to the restart helper.
 */
using System;
using System.Management.Automation;
using System.Security;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.VSR.BE.EMail;
using Com.JalteRix.VSR.BE.License;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.BE.PsModule {
   /// <summary>
   /// The SecureString and ClearString sets exclude each other, so only one password form can be
   /// bound; NoPassword, with neither, is the default.
   /// </summary>
   [Cmdlet(VerbsCommon.Set, "AsrSqlConnector", DefaultParameterSetName = "NoPassword")]
   [OutputType(typeof(String[]))]
   public class SetAsrSqlConnector : PSCmdlet {
      #region PSCmdlet

      private ConfigMgr          _cfgMgr = null;

      [Parameter(HelpMessage = "Set active, so ScriptRunner will write every report to your SQL database.")]
      public SwitchParameter On { get; set; }

      [Parameter(HelpMessage = "Set inactive, so ScriptRunner will stop writing reports to your SQL database.")]
      public SwitchParameter Off { get; set; }

      [Parameter(Mandatory = false, Position = 0
      ,  HelpMessage = "Connection string for the custom SQL Server database.")]
      public String ConnectionString { get; set; }

      [Parameter(Mandatory = false, HelpMessage = "User name for database access.")]
      public String UserName { get; set; }

      [Parameter(ParameterSetName = "SecureString", HelpMessage = "Password for database access, as SecureString.")]
      public SecureString Password { get; set; }

      [Parameter(ParameterSetName = "ClearString", HelpMessage = "Password for database access, as clear string.")]
      public String ClearPassword { get; set; }

      [Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
      public SwitchParameter Restart { get; set; }

      protected override void BeginProcessing() {
         ASRModule.InitOutput(this);
         ASRModule.CheckAdminPrivileges(this);
         WriteVerbose("Loading current settings...");
         _cfgMgr = new ConfigMgr(ASRModule.GetAppEnv());
         WriteVerbose("Checking consistency...");
         SQLConnect conn = ConnectorHelper.GetSQLConnector(_cfgMgr);
         // Checked before any record is processed, so an unlicensed connector is rejected before
         // any setting is touched.
         ConnectorHelper.CheckLic(this, conn);
      }

      protected override void ProcessRecord() {
         try {
            SQLConnect conn     = ConnectorHelper.GetSQLConnector(_cfgMgr);

            if (On.IsPresent) { if (On.ToBool()) {
               WriteVerbose(String.Format("Setting {0} ON...", conn.DisplayName));
               conn.Active = true;
            } }
            // Off is applied after On, so passing both leaves the connector inactive.
            if (Off.IsPresent) { if (Off.ToBool()) {
               WriteVerbose(String.Format("Setting {0} OFF...", conn.DisplayName));
               conn.Active = false;
            } }

            if (UserName != null) {
               WriteVerbose("Setting DB user:        " + UserName);
               conn.CredUser = UserName;
            }
            // Password is tried first, though the parameter sets already allow only one of the two
            // to be bound.
            if (Password != null) {
               WriteVerbose("Setting password...");
               ConnectorHelper.SetSQLData(Password);
            } else if (ClearPassword != null) {
               WriteVerbose("Setting password...");
               ConnectorHelper.SetSQLData(DPUtils.StringToSecureString(ClearPassword));
            }
            // Without a new string the stored one is read, so the active check below also sees a
            // previously saved value.
            string  connString = ConnectionString;
            if (ConnectionString != null) {
               WriteVerbose("Setting DB connection:  " + ConnectionString);
               ConnectorHelper.SetSQLConnData(ConnectionString);
            } else {
               connString = ConnectorHelper.GetSQLConnData();
            }
            // E.g. -On with no string given and none stored throws here and ends as a terminating
            // error.
            if (conn.Active && String.IsNullOrEmpty(connString)) {
               throw new Exception("Missing database connection string!");
            }

            WriteObject(ConnectorHelper.StatusMessage(conn, true));
            if (conn.Active) WriteObject("   Connection string: " + connString);
         } catch (Exception ex) {
            ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
         }

      }

      protected override void EndProcessing() {
         if (_cfgMgr != null) {
            _cfgMgr.SaveConfig();
         }
         // changed is always true, even when no parameter was given.
         ASRModule.EndProcessWithRestart(this, Restart, changed: true);
      }

      #endregion

   }
}
