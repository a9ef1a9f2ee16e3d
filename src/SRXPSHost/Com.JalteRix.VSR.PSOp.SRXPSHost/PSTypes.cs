/*
 * Helpers for the PowerShell host. One copies INI settings onto a PSSessionOption by reflection,
 * and the other tells output objects apart from text and stream records.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using Com.JalteRix.Util.INI;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.PSOp.SRXPSHost {
    static class PSTypes {
        public const string PSSESSIONOPTION = "PSSessionOption";

        /// <summary>Sets each [PSSessionOption] key of the INI on the option property of that name.</summary>
        public static void LoadOptionFromIni(PSSessionOption option, IINI ini) {
            // Keys match properties ignoring case, so a lower-case key still finds its property;
            // keys with no writable property, and credential properties, are skipped.
            foreach (string key in ini.GetKeys(PSSESSIONOPTION)) {
                var prop = typeof(PSSessionOption).GetProperty(key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (prop == null || !prop.CanWrite || prop.PropertyType == typeof(PSCredential)) {
                    continue;
                }
                string value = ini.GetString(PSSESSIONOPTION, key, "");
                try {
                    // ConvertTo applies PowerShell's conversion rules; a value that fails is
                    // logged and skipped, and the remaining keys still load.
                    prop.SetValue(option, LanguagePrimitives.ConvertTo(value, prop.PropertyType));
                }
                catch (Exception ex) {
                    Log.JobO.WarnFormat(ex, "Ignoring PSSessionOption {0} = '{1}'.", key, value);
                }
            }
        }

        /// <summary>An object of the script's output, not a text or a stream record.</summary>
        public static bool IsObjectType(PSObject obj) {
            object o = obj.BaseObject;
            // A null base object also counts as not an object.
            return o != null && !(o is string) && !(o is InformationalRecord) && !(o is InformationRecord) && !(o is ErrorRecord);
        }
    }
}
