/*
 * Adds CORS origins to the stored list ScriptRunner uses, taking them as an argument or from the
 * pipeline. Each pipeline record rereads the stored list and normalizes each given origin. Empty
 * results, wildcards and entries already present are skipped with a warning. It then writes back
 * the grown list and emits only the newly added origins. A changed flag gathers across records, so
 * EndProcessing hands it once, with the Restart switch, to the shared restart helper.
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
   [Cmdlet(VerbsCommon.Add, "AsrCorsOrigin")]
   public class AddASRCORSOrigin : Cmdlet {
      #region Cmdlet

      /// <summary>
      /// Set once any record adds an origin and never reset, so a later record with no additions
      /// cannot clear it.
      /// </summary>
      private bool    changed        = false;

      [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true
      , HelpMessage = "Add CORS origins ScriptRunner is restricted to on Web App cross-origin requests.")]
      public String[] Origin { get; set; }

      [Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
      public SwitchParameter Restart { get; set; }

      protected override void BeginProcessing() {
         ASRModule.InitOutput(this);
         ASRModule.CheckAdminPrivileges(this);
      }

      protected override void ProcessRecord() {
         try {
            if (Origin == null || Origin.Length == 0) {
               return;
            }
            // Reread for every record, so origins saved by an earlier pipeline record count as
            // already present.
            List<string> existing = ASRModule.GetAppEnv().GetCorsOrigins().ToList();
            var added = new List<string>();
            foreach (var o in Origin) {
               var normalized = ASRModule.GetAppEnv().NormalizeCorsOrigin(o);
               if (string.IsNullOrEmpty(normalized)) {
                  WriteWarning("Invalid origin '" + o + "' - ignored.");
               } else if (normalized.Contains('*')) {
                  WriteWarning("Invalid origin '" + normalized + "' - ignored: wildcards are not allowed for ScriptRunner.");
               } else if (!existing.AddIfNew(normalized, false)) {
                  WriteWarning("Origin '" + normalized + "' is already listed - ignored.");
               } else {
                  added.Add(normalized);
               }
            }
            changed = changed || (added.Count > 0);
            if (added.Count > 0) {
               ASRModule.GetAppEnv().SetCorsOrigins(existing);
               WriteObject(added, true);
            }
            // Also reached when nothing was added, e.g. every input was invalid and the store was
            // already empty.
            if (existing.Count == 0) {
               WriteWarning("No origins set: ScriptRunner will accept all origins.");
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
