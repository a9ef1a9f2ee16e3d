/*
 * Prints the SQL connector's status line, or with PassThru emits the SQLConnect entity itself. The
 * configuration is loaded once in BeginProcessing. A missing connector makes GetSQLConnector throw
 * out of ProcessRecord, which has no catch here.
 */
using System;
using System.Management.Automation;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.PsModule {
   [Cmdlet(VerbsCommon.Get, "AsrSqlConnector")]
   [OutputType(typeof(String))]
   public class GetAsrSqlConnector : Cmdlet {
      #region Cmdlet

      private ConfigMgr _cfgMgr = null;

      [Parameter(HelpMessage = "Return a value object, instead of print string output.")]
      public SwitchParameter PassThru { get; set; }

      protected override void BeginProcessing() {
         ASRModule.InitOutput(this);
         ASRModule.CheckAdminPrivileges(this);
         WriteVerbose("Loading current settings...");
         _cfgMgr = new ConfigMgr(ASRModule.GetAppEnv());
      }

      protected override void ProcessRecord() {
         SQLConnect conn = ConnectorHelper.GetSQLConnector(_cfgMgr);
         // -PassThru:$false is present but false, so both checks are needed to fall through to the
         // status text.
         if (PassThru.IsPresent) { if (PassThru.ToBool()) {
            WriteObject(conn);
            return;
         } }
         WriteObject(ConnectorHelper.StatusMessage(conn));
      }

      #endregion

   }
}
