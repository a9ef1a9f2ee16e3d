/*
 * Removes CORS origins from the stored list, or clears the whole list with All. Each pipeline
 * record rereads the list and removes every occurrence of each normalized origin. It then saves
 * the list and emits the removed origins, warning about inputs that were not found. The changed
 * flag gathers across records and is handed to the restart helper in EndProcessing.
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
    [Cmdlet(VerbsCommon.Remove, "AsrCorsOrigin")]
    public class RemoveASRCORSOrigin : Cmdlet {
        #region Cmdlet

        private bool changed = false;

        [Parameter(Position = 0, ValueFromPipeline = true, HelpMessage = "Remove CORS origins ScriptRunner is restricted to on Web App cross-origin requests.")]
        public String[] Origin { get; set; }

        [Parameter(HelpMessage = "Remove all CORS origins, making ScriptRunner accept all origins.")]
        public SwitchParameter All { get; set; }

        [Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
        public SwitchParameter Restart { get; set; }

        protected override void BeginProcessing() {
            ASRModule.InitOutput(this);
            ASRModule.CheckAdminPrivileges(this);
        }

        protected override void ProcessRecord() {
            try {
                // All wins over any Origin values and saves null, which the warning describes as
                // no restriction.
                if (All.IsPresent) {
                    ASRModule.GetAppEnv().SetCorsOrigins(null);
                    WriteWarning("No origins set: ScriptRunner will accept all origins.");
                    changed = true;
                    return;
                }
                // Origin is optional because All may be used alone.
                if (Origin == null) {
                    return;
                }
                List<string> existing = ASRModule.GetAppEnv().GetCorsOrigins().ToList();
                var removed = new List<string>();
                foreach (var o in Origin) {
                    var normalized = ASRModule.GetAppEnv().NormalizeCorsOrigin(o);
                    // When the normalizer rejects the input, it is looked up as typed minus
                    // surrounding spaces; null becomes the empty string.
                    if (string.IsNullOrEmpty(normalized)) {
                        normalized = (o == null ? "" : o.Trim());
                    }
                    // Returns how many entries matched; e.g. a list holding 'x' twice yields 2 and
                    // triggers the duplicate warning below.
                    int count = existing.RemoveAllContained(normalized, false);
                    if (count == 0) {
                        WriteWarning("Origin '" + normalized + "' is not listed - ignored.");
                    } else {
                        removed.Add(normalized);
                        if (count > 1) {
                            WriteWarning(string.Format("Origin '{0}' was listed {1} times - all occurences removed.", normalized, count));
                        }
                    }
                }
                changed |= (removed.Count > 0);
                if (removed.Count > 0) {
                    ASRModule.GetAppEnv().SetCorsOrigins(existing);
                    WriteObject(removed, true);
                }
                // Removing the last origin lifts the restriction, hence the warning.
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
