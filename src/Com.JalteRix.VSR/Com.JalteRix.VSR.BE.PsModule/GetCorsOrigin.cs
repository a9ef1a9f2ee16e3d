/*
 * Lists stored CORS origins, optionally narrowed by a case-insensitive PowerShell wildcard filter.
 * It only reads, so unlike the other CORS cmdlets it skips the admin check and never restarts the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.PsModule {
    [Cmdlet(VerbsCommon.Get, "AsrCorsOrigin")]
    [OutputType(typeof(String[]))]
    public class GetASRCORSOrigin : Cmdlet {
        #region Cmdlet

        [Parameter(Position = 0, HelpMessage = "Origins filter, wildcards enabled")]
        public string Filter { get; set; }

        protected override void BeginProcessing() {
            ASRModule.InitOutput(this);
        }

        protected override void ProcessRecord() {
            // A blank or whitespace-only filter becomes '*', matching every origin.
            if (Filter != null) Filter = Filter.Trim();
            bool filterSet = !string.IsNullOrEmpty(Filter);
            string filter = filterSet ? Filter : "*";
            var wildcardPattern = new WildcardPattern(filter, WildcardOptions.IgnoreCase);
            if (filterSet) WriteVerbose("Filter is: " + filter);
            IEnumerable<string> origins = ASRModule.GetAppEnv().GetCorsOrigins();
            var list = origins.Where(s => wildcardPattern.IsMatch(s)).ToList();
            if (list.Count > 0) {
                WriteObject(list, true);
            } else {
                // Warns only when the store itself is empty; a filter that matches nothing stays
                // silent.
                if (origins.Count() == 0) {
                    WriteWarning("No origins: ScriptRunner will accept all origins.");
                }
            }
        }

        #endregion

    }
}
