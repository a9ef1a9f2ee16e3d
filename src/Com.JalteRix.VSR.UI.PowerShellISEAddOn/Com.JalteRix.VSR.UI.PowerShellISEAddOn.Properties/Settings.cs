using System.Configuration;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.Properties
{
    /// <summary>
    /// The add-on's settings, read by SettingsProviderISEAddOn from the add-on's .dll.config
    /// (element Com.JalteRix.VSR.UI.PowerShellISEAddOn.Settings).
    /// </summary>
    [SettingsProvider(typeof(SettingsProviderISEAddOn))]
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// PSScriptDataProvider reads this setting from a background task.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The service's OData root, e.g. http://server:8091/ScriptRunner/</summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:8091/ScriptRunner/")]
        public string BackendURI
        {
            // This setting is application-scoped and has no setter. The attribute's default
            // applies when the config file does not set it.
            get { return (string)this["BackendURI"]; }
        }
    }
}
