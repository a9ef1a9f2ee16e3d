/*
 * Implements a cmdlet that reports the service configuration, either as aligned text lines or as a
 * hashtable. BeginProcessing checks admin rights and builds a config manager. ProcessRecord uses
 * that manager only to read the local settings entity, and every other value comes straight from
 * the app environment. Both output forms report the same items. Each form leaves out the engine
 * count and log count while they equal their defaults, the instance name while it is empty, and
 * the archive flag while archiving is enabled. GetASRVersion is public and static so the version
 * cmdlet can reuse it.
 */
using Com.JalteRix.VSR.Base.Errors;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Management.Automation;

namespace Com.JalteRix.VSR.BE.PsModule {
    [Cmdlet(VerbsCommon.Get, "AsrSettings")]
    [OutputType(typeof(string[]))]
    public class GetASRSettings : Cmdlet {
        /// <summary>
        /// Assigned in BeginProcessing, which must run before ProcessRecord dereferences it.
        /// </summary>
        private ConfigMgr _cfgMgr;
        #region Parameters
        [Parameter(HelpMessage = "Return a value hashmap object, instead of print string output.")]
        public SwitchParameter AsObject { get; set; }
        #endregion Parameters
        protected override void BeginProcessing() {
            ASRModule.InitOutput(this);
            ASRModule.CheckAdminPrivileges(this);
            WriteVerbose("Loading current settings...");
            _cfgMgr = new ConfigMgr(ASRModule.GetAppEnv());
        }
        protected override void ProcessRecord() {
            // FirstOrDefault yields null when no LocalSettings entity exists, and both formatters
            // check local for null before reading the instance name.
            var local = _cfgMgr.Ctx.GetEntities<LocalSettings>(false).FirstOrDefault();
            // Both conditions are tested, so -AsObject:$false still produces the text form.
            if (AsObject.IsPresent && AsObject.ToBool()) {
                var h = GetSettingsHashtable(local);
                WriteObject(h);
            } else {
                var cfg = GetSettings(local);
                // enumerateCollection true sends each line as its own pipeline object rather than
                // one array.
                WriteObject(cfg, true);
            }
        }
        /// <summary>
        /// Keys mirror the text lines of GetSettings. Optional keys are simply absent when at their
        /// default, so a consumer must treat a missing key as the default value.
        /// </summary>
        private static Hashtable GetSettingsHashtable(LocalSettings local) {
            var version = GetASRVersion();
            var uri = ConfigHelper.GetServiceODataUri(ASRModule.GetAppEnv(), null);
            string sts = _STSSettingsString(ASRModule.GetAppEnv());
            // Read as byte here but as int in GetSettings. Both are compared with the same
            // AppStrings default.
            byte engns = ASRModule.GetAppEnv().GetPSEngines();
            long logs = ASRModule.GetAppEnv().GetKeepLogs();
            var h = new Hashtable();
            h.Add("Version", version.ToString());
            h.Add("Uri", uri.OriginalString);
            if (!string.IsNullOrEmpty(sts)) {
                h.Add("STS", sts);
            }
            h.Add("ScriptLibrary", ASRModule.GetAppEnv().__GetRegScriptMgrFolder());
            h.Add("UseModules", ASRModule.GetAppEnv().GetImportModulesRaw());
            // For example, with the engine count equal to PSEnginesDefault no "PSEngines" key is
            // added.
            if (engns != AppStrings.PSEnginesDefault) {
                h.Add("PSEngines", engns);
            }
            if (logs != AppStrings.LogFileCountDefault) {
                h.Add("KeepLogfiles", logs);
            }
            if (local != null && !string.IsNullOrEmpty(local.SRInstanceName)) {
                h.Add("InstanceName", local.SRInstanceName);
            }
            // Only the disabled state is reported, stored as the boolean false.
            if (!ASRModule.GetAppEnv().GetArchiveVersions()) {
                h.Add("ArchiveScriptVersions", false);
            }
            return h;
        }
        /// <summary>
        /// Each line pads its label to a fixed width so the values line up in the console. Optional
        /// lines are skipped under the same conditions as in GetSettingsHashtable.
        /// </summary>
        public static String[] GetSettings(LocalSettings local) {
            var settings = new List<string>();
            var version = GetASRVersion();
            var uri = ConfigHelper.GetServiceODataUri(ASRModule.GetAppEnv(), null);
            string sts = _STSSettingsString(ASRModule.GetAppEnv());
            int engns = ASRModule.GetAppEnv().GetPSEngines();
            long logs = ASRModule.GetAppEnv().GetKeepLogs();
            settings.Add("ScriptRunner version:     " + version.ToString());
            settings.Add("Service URI:              " + uri.OriginalString);
            if (!string.IsNullOrEmpty(sts)) {
                settings.Add("Service STS:              " + sts);
            }
            settings.Add("ScriptLibrary folder:     " + ASRModule.GetAppEnv().__GetRegScriptMgrFolder());
            settings.Add("Functions from Modules:   " + ASRModule.GetAppEnv().GetImportModulesRaw());
            if (engns != AppStrings.PSEnginesDefault) {
                settings.Add("PS execution engines:     " + engns.ToString());
            }
            if (logs != AppStrings.LogFileCountDefault) {
                settings.Add("Hourly logfiles kept:     " + logs.ToString());
            }
            if (local != null && !string.IsNullOrEmpty(local.SRInstanceName)) {
                settings.Add("ScriptRunner instance:    " + local.SRInstanceName);
            }
            if (!ASRModule.GetAppEnv().GetArchiveVersions()) {
                settings.Add("Archive script versions:  disabled");
            }
            return settings.ToArray();
        }
        /// <summary>
        /// Returns null when the STS options produce no URI, and both callers then omit the STS
        /// entry. Otherwise the result has the form "&lt;uri&gt;: &lt;auth message&gt;".
        /// </summary>
        private static string _STSSettingsString(Com.JalteRix.VSR.Base.Settings.AppEnv env) {
            var sts = env.GetSTSOptions();
            string host = env.UIHost();
            var uri = Com.JalteRix.VSR.Base.Services.ConfigHelper.GetSTSODataUri(sts, host);
            if (uri != null) {
                return string.Format("{0}: {1}", uri.OriginalString, sts.AuthMsg(true));
            }
            return null;
        }
        /// <summary>
        /// Prefers the file version attribute over the assembly version. new Version throws if the
        /// attribute string is not numeric major.minor[.build[.revision]].
        /// </summary>
        public static Version GetASRVersion() {
            object attr = Assembly.GetExecutingAssembly().GetCustomAttributes(
                typeof(AssemblyFileVersionAttribute), true).FirstOrDefault();
            if (attr is AssemblyFileVersionAttribute) {
                var fileVersionAttribute = (AssemblyFileVersionAttribute)attr;
                return new Version(fileVersionAttribute.Version);
            }
            // Fallback used only when no AssemblyFileVersionAttribute is present.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
