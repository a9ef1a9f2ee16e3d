/*
 * Replaces the stored CORS origin list with the origins given to this call. Each pipeline record
 * normalizes its origins and drops empty results and wildcards with a warning. The rest are added
 * to a list kept across records, and that whole list is saved, so the store ends up holding the
 * union of all pipeline input rather than only the last record. The changed flag is handed to the
 * restart helper in EndProcessing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.PsModule {
   [Cmdlet(VerbsCommon.Set, "AsrCorsOrigin")]
   [OutputType(typeof(String[]))]
   public class SetASRCORSOrigin : Cmdlet {
      #region Cmdlet

      private bool    changed        = false;
      /// <summary>
      /// Lives for the whole invocation, and each record saves its full contents, so pipeline input
      /// 'a' then 'b' stores both.
      /// </summary>
      private List<string> allOrigins = new List<string>();

      [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true
      ,  HelpMessage = "Set the CORS origins ScriptRunner is restricted to on Web App cross-origin requests (empty = no restriction).")]
      public String[] Origins { get; set; }

      [Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
      public SwitchParameter Restart { get; set; }

      protected override void BeginProcessing() {
         ASRModule.InitOutput(this);
         ASRModule.CheckAdminPrivileges(this);
      }

      protected override void ProcessRecord() {
         try {
            if (Origins == null || Origins.Length == 0) {
               return;
            }
            var origins = new List<string>();
            foreach (var o in Origins) {
               var normalized = ASRModule.GetAppEnv().NormalizeCorsOrigin(o);
               if (string.IsNullOrEmpty(normalized)) {
                  WriteWarning("Invalid origin '" + o + "' - ignored.");
               } else if (normalized.Contains('*')) {
                  WriteWarning("Invalid origin '" + normalized + "' - ignored: wildcards are not allowed for ScriptRunner.");
               } else {
                  origins.AddIfNew(normalized, false);
                  allOrigins.AddIfNew(normalized, false);
               }
            }
            // Set even when every origin was invalid: the accumulated list, possibly empty, is
            // still saved, and an empty list means no restriction, as the warning says.
            changed = true;
            ASRModule.GetAppEnv().SetCorsOrigins(allOrigins);
            // Only this record's valid origins are emitted, not the accumulated list.
            if (origins.Count > 0) {
               WriteObject(origins, true);
            } else {
               WriteWarning("No origins: ScriptRunner will accept all origins.");
            }
         } catch (Exception ex) {
            ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
         }

      }

      protected override void EndProcessing() {
         ASRModule.EndProcessWithRestart(this, Restart, changed);
      }

      #endregion

   }
}
