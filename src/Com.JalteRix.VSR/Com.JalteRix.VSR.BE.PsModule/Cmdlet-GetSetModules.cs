/*
 * Four cmdlets read and edit the list of implicitly imported PowerShell modules held by the app
 * environment. Get filters that list with a case-insensitive wildcard, and Set replaces it. Add
 * and Remove re-read the stored list, normalize each input name, edit the list and write it back
 * only when something changed. The three editing cmdlets check admin rights in BeginProcessing and
 * keep a changed flag across all pipeline records. In EndProcessing they pass that flag and the
 * Restart switch to EndProcessWithRestart.
 */
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace Com.JalteRix.VSR.BE.PsModule {
    /// <summary>
    /// <para type="synopsis">Gets the implicitly loaded PowerShell modules.</para>
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "AsrPsModule")]
    [OutputType(typeof(string[]))]
    public class GetASRPSModule : Cmdlet {
        #region Parameters
        [Parameter(Position = 0, HelpMessage = "Module name filter, wildcards enabled")]
        public String Filter { get; set; }
        #endregion Parameters
        protected override void BeginProcessing() {
            ASRModule.InitOutput(this);
        }
        protected override void ProcessRecord() {
            // A null or empty Filter becomes "*", which lists every module.
            string mask = !string.IsNullOrEmpty(Filter) ? Filter : "*";
            var wildcard = new WildcardPattern(mask, WildcardOptions.IgnoreCase);
            WriteVerbose("Filter is: " + mask);
            // For example, "active*" matches a stored "ActiveDirectory" because case is ignored.
            var mods = ASRModule.GetAppEnv().GetImportModules().Where(s => wildcard.IsMatch(s)).ToList();
            WriteObject(mods, true);
        }
    }
    /// <summary>
    /// <para type="synopsis">Sets the implicitly loaded PowerShell modules.</para>
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "AsrPsModule")]
    [OutputType(typeof(string[]))]
    public class SetASRPSModule : Cmdlet {
        /// <summary>
        /// Becomes true once any record writes the list, and is never reset, so EndProcessing sees
        /// changes from every record.
        /// </summary>
        private bool changed;
        /// <summary>
        /// Accumulates names across pipeline records. Piping "A" then "B" therefore stores A first
        /// and then A,B, instead of leaving only the last batch.
        /// </summary>
        private List<string> allNames = new List<string>();
        #region Parameters
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, HelpMessage = "Set the module functions of these PowerShell modules, as the module functions directly provided for Actions.")]
        public string[] Modules { get; set; }
        [Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
        public SwitchParameter Restart { get; set; }
        #endregion Parameters
        protected override void BeginProcessing() {
            ASRModule.InitOutput(this);
            ASRModule.CheckAdminPrivileges(this);
        }
        protected override void ProcessRecord() {
            // Nothing is written for an empty array, so the stored list stays as it is.
            if (Modules == null || Modules.Length == 0) {
                return;
            }
            var names = new List<string>();
            foreach (var name in Modules) {
                if (!string.IsNullOrWhiteSpace(name)) {
                    // Names are kept as given, without NormalizeImportModule, unlike Add and
                    // Remove. Whitespace-only entries are dropped.
                    names.AddIfNew(name, false);
                    allNames.AddIfNew(name, false);
                }
            }
            // The list is saved only when the accumulated names differ from the stored ones, so
            // repeating the current list marks nothing as changed.
            if (ASRModule.GetAppEnv().WouldChangeImportModules(allNames)) {
                changed = true;
                ASRModule.GetAppEnv().SetImportModules(allNames);
                // Outputs only the names from this record, not the whole accumulated list.
                WriteObject(names, true);
            }
        }
        protected override void EndProcessing() {
            ASRModule.EndProcessWithRestart(this, Restart, changed, false);
        }
    }
    /// <summary>
    /// <para type="synopsis">Adds the implicitly loaded PowerShell modules.</para>
    /// </summary>
    [Cmdlet(VerbsCommon.Add, "AsrPsModule")]
    public class AddASRPSModule : Cmdlet {
        private bool changed;
        #region Parameters
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, HelpMessage = "Add the module functions of these PowerShell modules, to the module functions directly provided for Actions.")]
        public string[] Modules { get; set; }
        [Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
        public SwitchParameter Restart { get; set; }
        #endregion Parameters
        protected override void BeginProcessing() {
            ASRModule.InitOutput(this);
            ASRModule.CheckAdminPrivileges(this);
        }
        protected override void ProcessRecord() {
            try {
                if (Modules == null || Modules.Length == 0) {
                    return;
                }
                // Re-read for every record, so each record builds on what earlier records already
                // saved.
                var names = ASRModule.GetAppEnv().GetImportModules().ToList();
                var added = new List<string>();
                foreach (var name in Modules) {
                    var check = ASRModule.GetAppEnv().NormalizeImportModule(name);
                    if (!string.IsNullOrWhiteSpace(check)) {
                        // A false return means the name is already in the list. That name is only
                        // warned about and is not saved again.
                        if (!names.AddIfNew(check, true)) {
                            WriteWarning("Module '" + check + "' is already listed - ignored.");
                        } else {
                            added.Add(check);
                        }
                    }
                }
                // Keeps a true value from earlier records even when this record added nothing.
                changed = changed || (added.Count > 0);
                if (added.Count > 0) {
                    // When every name was already listed, neither the settings nor the pipeline
                    // receive anything.
                    ASRModule.GetAppEnv().SetImportModules(names);
                    WriteObject(added, true);
                }
            } catch (Exception ex) {
                // Any exception from reading, normalizing or saving stops the pipeline as a
                // terminating error.
                this.ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
            }
        }
        protected override void EndProcessing() {
            ASRModule.EndProcessWithRestart(this, Restart, changed, false);
        }
    }
    /// <summary>
    /// <para type="synopsis">Removes the implicitly loaded PowerShell modules.</para>
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "AsrPsModule")]
    public class RemoveASRPSModule : Cmdlet {
        private bool changed;
        #region Parameters
        [Parameter(Position = 0, ValueFromPipeline = true, HelpMessage = "Remove the module functions of these PowerShell modules, from the module functions directly provided for Actions.")]
        public string[] Modules { get; set; }
        [Parameter(HelpMessage = "Remove all modules from the provided module functions.")]
        public SwitchParameter All { get; set; }
        [Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
        public SwitchParameter Restart { get; set; }
        #endregion Parameters
        protected override void BeginProcessing() {
            ASRModule.InitOutput(this);
            ASRModule.CheckAdminPrivileges(this);
        }
        protected override void ProcessRecord() {
            try {
                // All takes precedence over Modules. An empty string clears the list, and changed
                // is set even if the list was already empty.
                if (All.IsPresent) {
                    ASRModule.GetAppEnv().SetImportModules("");
                    changed = true;
                    return;
                }
                // Modules is optional here, so a call with neither All nor Modules changes
                // nothing.
                if (Modules == null) {
                    return;
                }
                var names = ASRModule.GetAppEnv().GetImportModules().ToList();
                var removed = new List<string>();
                foreach (var name in Modules) {
                    var check = ASRModule.GetAppEnv().NormalizeImportModule(name);
                    if (!string.IsNullOrWhiteSpace(check)) {
                        // Returns how many entries were removed. A name stored twice returns 2, is
                        // reported once in removed and produces the duplicate warning.
                        int count = names.RemoveAllContained(check, false);
                        if (count == 0) {
                            WriteWarning("Module '" + check + "' is not listed - ignored.");
                        } else {
                            removed.Add(check);
                            if (count > 1) {
                                WriteWarning(string.Format("Module '{0}' was listed {1} times - all occurences removed.", check, count));
                            }
                        }
                    }
                }
                // Same rule as in Add: an earlier true value survives records that remove nothing.
                changed |= (removed.Count > 0);
                if (removed.Count > 0) {
                    ASRModule.GetAppEnv().SetImportModules(names);
                    // Writes the normalized names, which can differ from the input spelling.
                    WriteObject(removed, true);
                }
            } catch (Exception ex) {
                this.ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
            }
        }
        protected override void EndProcessing() {
            ASRModule.EndProcessWithRestart(this, Restart, changed, false);
        }
    }
}
