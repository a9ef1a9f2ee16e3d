using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Security;
using System.Management.Automation.Runspaces; // Snapin
using System.Runtime.InteropServices;
using Com.JalteRix.VSR.BE.EMail;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.BE.PsModule
{
#region ConfigMgr

/// <summary>
/// In addon cmdlets: manage config access.
/// </summary>
class ConfigMgr  
{

    /// <summary>
    /// Loads, repairs and upgrades the add-on config at construction, so each cmdlet builds its own
    /// instance in BeginProcessing.
    /// </summary>
    public ConfigMgr(AppEnv appEnv)
    {
        this.Handler = _LoadAddonConfig(appEnv);
    }

    public EntityXMLHandler Handler { get; private set; }


    public EntityContext Ctx
    {
        get { return this.Handler.GetCtx(); }
    }

    /// <summary>
    /// Returns the value from SaveChanges(false); the cmdlets shown ignore it.
    /// </summary>
    public Int64 SaveConfig()
    {
        var xmlTime = this.Handler.SaveChanges(false);
        return xmlTime;
    }

    /// <summary>Setup the base XML model serverside environment.</summary>
    /// <returns>The updated schema registry (available thereafter through the host API).</returns>
    private static SchemaRegistry RegisterServerModel()
    {
        // The RUNTIME tags are set right after registration and before any config is loaded with
        // this registry.
        SchemaRegistry regCurrent = Generated.Register(false);

        IConnect.SchemaProperties.RT_NoLicense.SetTag(DYNTAGS.RUNTIME, true);
        EmailInConnect.SchemaProperties.RT_LicCount.SetTag(DYNTAGS.RUNTIME, true);
        SQLConnect.SchemaProperties.ConnectionString.SetTag(DYNTAGS.RUNTIME, true);

        return regCurrent;
    }
    /// <summary>
    /// Load config XML in model-aware way.
    /// </summary>
    /// <returns>Newly construction handler.</returns>
    private static EntityXMLHandler _LoadAddonConfig(AppEnv appEnv)
    {
        // setup model based environment
        SchemaRegistry modelRegistry = RegisterServerModel();

        // load auxiliary info
        string checkedproductname = AppStrings.ProductRaw;
        string productname = AppStrings.Variant.ServiceName;
        var handler = _ReadAddonConfig(appEnv, modelRegistry
                , checkedproductname, productname);
        
        bool newValues;
        // Run on every load, after reading and before the built-in connectors are restored.
        handler.GetCtx().__GrantEntity<LocalSettings>(1, out newValues);

        // restore default connectors
        ConfigHelper.SetupBuiltInConnectors_Addon(appEnv, handler.GetCtx());

        return handler;
    }

    /// <summary>
    /// Backup in-mem config AFTER sanity checks before writing to disc.
    /// On initial load or failed sanity checks: restore backup if available, else grant new config.
    /// </summary>
    /// <returns>Last known good version.</returns>
    private static EntityXMLHandler _ReadAddonConfig(AppEnv appEnv
        , ISchemaRegistry model, string checkedproductname, string productname)
    {
        // Recovery has three stages: load the main file, else copy the backup over it and load
        // that, else create a fresh config in memory.
        string path = appEnv.GetEntityXMLAddonPath();
        string backupPath = appEnv.GetEntityXMLAddonBackupPath();
        Version versionInfo = WinHelper.GetVersion(true);

        EntityXMLHandler handler = null;

        // try load default config XML
        try
        {
            handler = ConfigHelper.CreateHandlerAndLoadConfig(appEnv, model, path, "");
            ConfigHelper.CheckHandlerProduct(handler._CTX, path, checkedproductname, "ScriptRunnerSvc");
            // The backup is written only after both load and product check succeed, so it always
            // holds the last file that passed them.
            ConfigHelper.BackupConfig(handler, path, backupPath);
        }
        catch (Exception ex)
        {
            Log.ASR.Error(ex, "Failed to load add-on config XML: " + path);
            handler = null;
        }

        // if previous failed: use last known good in-mem config
        if (handler==null)
        {
            // Attention: do not use Backup1 because the file won't be marked as good until successfulls OPS session with this config
            try
            {
                Log.ASR.Warn("!!!Recovering: Use last known good add-on config: " + backupPath);
                // Overwrites the failed main file with the backup; if the backup is missing or
                // bad, the exception leads to a fresh config.
                File.Copy(backupPath, path, true);
                handler = ConfigHelper.CreateHandlerAndLoadConfig(appEnv, model, path, "");
                ConfigHelper.CheckHandlerProduct(handler._CTX, path, checkedproductname, "ScriptRunnerSvc");
            }
            catch (Exception ex)
            {
                Log.ASR.Warn(ex, "Failed to use copy of last known good add-on config: " + backupPath);
                handler = null;
            }
        }          
                
        // if previous failed: create fresh config in memory
        if (handler==null)
        {
            // Attention: do not create XML file here, this is create in BackupConfig (s.a.)
            Log.ASR.Warn("!!!Recovering: Create empty add-on config: " + path);
            // The fresh config exists only in memory at this point; no file is written here.
            var ctx = new EntityContext(model);
            ConfigHelper.GrantDefaultAppConfigs(ctx, checkedproductname, productname);
            handler = ConfigHelper.CreateHandlerAndNewConfig(ctx, path, versionInfo);
        }

        ConfigHelper.VersionStamp(handler, productname, versionInfo);

        var configVersion = handler.SchemaVersion;
        // A config newer than supported is rejected; older ones go on to _UpdateConfig. Example:
        // supported 3.2 rejects 3.3 and 4.0 but accepts 3.1 and 2.9.
        if (configVersion.Major > AppStrings.SchemaVersionMaj
            || (configVersion.Major == AppStrings.SchemaVersionMaj && configVersion.Minor > AppStrings.SchemaVersionMin))
        {
            var errorText = string.Format("{0} {1}: Configuration schema {3}.{4} required, but found {2} in {5}", productname, versionInfo, configVersion, AppStrings.SchemaVersionMaj, AppStrings.SchemaVersionMin, path);
            Log.ASR.Error(errorText);
            throw new Exception(errorText);
        }

        // update configuration
        var changesNew = _UpdateConfig(handler, appEnv, productname, versionInfo);

        // for testing: checks
        var okver = (handler.SchemaVersion.Major == AppStrings.SchemaVersionMaj && handler.SchemaVersion.Minor == AppStrings.SchemaVersionMin);
        // Only logs a mismatch; loading continues.
        Log.ASR.DbgAssertFormat(okver, "Schema version is {0} - {1}.{2} expected. Update missing?", handler.SchemaVersion, AppStrings.SchemaVersionMaj, AppStrings.SchemaVersionMin);

        // filter by extended license info (.NOLICENSE)
        ConfigHelper.FilterConfig(handler.GetCtx());
                
        return handler;
    }

    /// <summary>
    /// Compare XML schema compatibility and update XML data format.
    /// </summary>
    /// <returns>Whether handler is now in new mode (different from the one used last AtoStart()).</returns>
    private static bool _UpdateConfig(EntityXMLHandler handler, AppEnv appEnv
        , string productname, Version productversion)
    {
        var changesNew = false;

        int ver = handler.SchemaVersion.Major;
        // For major version 1 the minor part is used as the effective version.
        if (ver==1) // 1.0.1234.???
        {
            ver = handler.SchemaVersion.Minor;
        }

        return changesNew;
    }

}

#endregion

#region Cmdlet(s)

// .NAME NounName is a key identifier: Get-ASR"EMailNotificationConnector"
[Cmdlet(VerbsCommon.Get, "AsrEMailNotificationConnector")]
public class GetASREMailNotificationConnector : Cmdlet
{
    #region Members

    private ConfigMgr _cfgMgr;

    #endregion

    #region Parameters

    [Parameter(HelpMessage = "Return a value object, instead of print string output.")]
    public SwitchParameter PassThru { get; set; }

    #endregion

    protected override void BeginProcessing()
    {
        ASRModule.InitOutput(this);
        ASRModule.CheckAdminPrivileges(this);

        // load current settings
        this.WriteVerbose("Loading current settings...");
        this._cfgMgr = new ConfigMgr(ASRModule.GetAppEnv());
    }

    // .OUTPUT StatusMessage
    // .CAPTION Get current connector settings as status message.
    protected override void ProcessRecord()
    {
        try
        {
            var outConnector = ConnectorHelper.GetEmailOutConnector(this._cfgMgr);
            this.WriteVerbose(string.Format("{0} settings:", outConnector.DisplayName));
            this.WriteVerbose(string.Format("  SMTP host:      {0}", outConnector.Host));
            this.WriteVerbose(string.Format("  SMTP IP port:   {0}", outConnector.Port));
            this.WriteVerbose(string.Format("  TLS mode:       {0}", (outConnector.UseTLS)?"TLS" : "plain"));
            // Anonymous access shows a placeholder instead of the account name.
            this.WriteVerbose(string.Format("  MailboxAccount: {0}", (outConnector.Anonymous)?"(anonymous)" : outConnector.CredUser));
            // When UseCredAsSender is set, the sender is the mailbox account and Sender is not
            // shown.
            this.WriteVerbose(string.Format("  Email sender:   {0}", (outConnector.UseCredAsSender)?"= mailbox" : outConnector.Sender));
            this.WriteVerbose(string.Format("  CCSender:       {0}", BoolOption.Create(outConnector.CCSender).YesNoValue));

            // PassThru returns the connector object itself; otherwise a status message is
            // returned. The verbose lines are written in both cases.
            if (this.PassThru.IsPresent && this.PassThru.ToBool())                
                this.WriteObject(outConnector);
            else 
                this.WriteObject(ConnectorHelper.StatusMessage(outConnector, false));
        }
        catch (Exception ex)
        {
            this.ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
        }
    }
}

#endregion


} // Com.JalteRix.VSR.BE.PsModule
