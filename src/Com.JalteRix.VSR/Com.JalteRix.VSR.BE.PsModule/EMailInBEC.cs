/*
 * Three PowerShell cmdlets read, change and test the inbound IMAP email connector kept in the
 * add-on configuration. In each cmdlet, BeginProcessing prepares output, checks admin privileges
 * and builds a ConfigMgr; the Set and Test cmdlets also run a license check on the connector.
 * ProcessRecord fetches the connector from that ConfigMgr: Set overwrites only the fields whose
 * parameters were bound, Test connects with a supplied password, and Get prints the settings. Set
 * alone saves, in EndProcessing, through the same ConfigMgr and may restart the service. Any
 * exception in ProcessRecord becomes a terminating error built by ASRModule.CreateErrorRecord.
 */
using System;
using System.Management.Automation;
using System.Security;
using System.Management.Automation.Runspaces; // Snapin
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
using Com.JalteRix.VSR.BE.PsModule;

namespace Com.JalteRix.VSR.BE.PsModule
{
#region Cmdlet(s)

// .NAME NounName is a key identifier: Set-ASR"EMailInboundConnector"
// Do not use verb 'New' because IMAP connector exists by default.
[Cmdlet(VerbsCommon.Set,"AsrEMailInboundConnector",DefaultParameterSetName="NoPassword")]
public class SetASREMailInboundConnector : Cmdlet
{

    #region Members

    /// <summary>
    /// Created in BeginProcessing, read again in ProcessRecord and saved in EndProcessing, so all
    /// three stages work on one loaded configuration.
    /// </summary>
    private ConfigMgr _cfgMgr;

    #endregion

    #region Parameters and backing properties

    /// <summary>
    /// On and Off are not mutually exclusive; when both are given, Off is applied last and wins.
    /// </summary>
    [Parameter(HelpMessage = "Set active, so emails will be received and processed.")]
    public SwitchParameter On
    {
        get; set;
    }

    [Parameter(HelpMessage = "Set inactive, so no emails will be received.")]
    public SwitchParameter Off
    {
        get; set;
    }

    /// <summary>
    /// A null Host leaves the stored host unchanged.
    /// </summary>
    [Parameter(Position = 0, HelpMessage = "IMAP Server (FQDN or IP address).")]
    public string Host { get; set; }

    /// <summary>
    /// Nullable so that leaving it out keeps the stored port; no range check is made here.
    /// </summary>
    [Parameter(Position = 1, HelpMessage = "IMAP Port (default 143; 993 for IMAPS).")]
    public Int32? Port { get; set; }

    /// <summary>
    /// Taken as yes/no text instead of a switch; ProcessRecord converts it with BoolOption.Create
    /// and only changes the connector when the result HasValue, so omitting it keeps the stored
    /// mode.
    /// </summary>
    [Parameter(HelpMessage = "Use SSL encryption.")]
    [ValidateSet("yes","no")]
    public string UseSSL { get; set; }

    [Parameter(HelpMessage = "Mailbox account name.")]
    public string MailboxAccount { get; set; }

    /// <summary>
    /// The SecureString and ClearString sets exclude each other, so at most one password form is
    /// bound; the default NoPassword set leaves the stored password alone.
    /// </summary>
    [Parameter(ParameterSetName = "SecureString", HelpMessage = "Password as SecureString.")]
    public SecureString Password { get; set; }

    [Parameter(ParameterSetName = "ClearString", HelpMessage = "Password as clear string.")]
    public string ClearPassword { get; set; }

    /// <summary>
    /// yes stores AppStrings.IMAPIdleDefault as IdleMinutes, no stores 0; Get reports IDLE as yes
    /// whenever IdleMinutes is above 0.
    /// </summary>
    [Parameter(HelpMessage = "Keep idle connection without polling (IDLE).")]
    [ValidateSet("yes","no")]
    public string UseIdle { get; set; }

    /// <summary>
    /// no stores an empty folder name, which is shown as plain INBOX.
    /// </summary>
    [Parameter(HelpMessage = "Restrict receiving to the INBOX subfolder 'SRIn'.")]
    [ValidateSet("yes","no")]
    public string UseInFolder { get; set; }

    /// <summary>
    /// no stores an empty folder name, which is reported as delete.
    /// </summary>
    [Parameter(HelpMessage = "Move received emails to the SRDone subfolder (otherwise: delete all received emails).")]
    [ValidateSet("yes","no")]
    public string UseDoneFolder { get; set; }

    [Parameter(HelpMessage = "Process emails only if the email subject specifies the name of an action (i.e., the action to start).")]
    [ValidateSet("yes", "no")]
    public string ActionFromSubject { get; set; }

    [Parameter(HelpMessage = "Process emails only if the email subject has a certain prefix.")]
    public string SubjectPrefix { get; set; }

    /// <summary>
    /// Passed to ASRModule.EndProcessWithRestart after the configuration has been saved.
    /// </summary>
    [Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
    public SwitchParameter Restart
    {
        get; set;
    }

    #endregion

    /// <summary>
    /// Runs before any record is processed; its exceptions are not caught by the try block in
    /// ProcessRecord.
    /// </summary>
    protected override void BeginProcessing()
    {
        ASRModule.InitOutput(this);
        ASRModule.CheckAdminPrivileges(this);

        // load current settings
        this.WriteVerbose("Loading current settings...");
        this._cfgMgr = new ConfigMgr(ASRModule.GetAppEnv());

        // optional consistency checks
        this.WriteVerbose("Checking consistency...");
        var inConnector = ConnectorHelper.GetEmailInConnector(this._cfgMgr);
        // The license check sees the connector as loaded, before any parameter is applied.
        ConnectorHelper.CheckLic(this, inConnector);
    }

    // .OUTPUT StatusMessage
    // .CAPTION Get new connector settings as status message.
    protected override void ProcessRecord()
    {
        try
        {
            // Fetched again from the same ConfigMgr, so edits land in the configuration that
            // EndProcessing saves.
            var inConnector = ConnectorHelper.GetEmailInConnector(this._cfgMgr);

        // actions depend on bound parameters
        if (this.On.IsPresent && this.On.ToBool())
        {
            inConnector.Active = true;
            this.WriteVerbose(string.Format("Setting {0} ON...", inConnector.DisplayName));
        }
        // Checked after On, so -On -Off ends with Active false.
        if (this.Off.IsPresent && this.Off.ToBool())
        {
            inConnector.Active = false;
            this.WriteVerbose(string.Format("Setting {0} OFF...", inConnector.DisplayName));
        }

        // set connection params
        if (this.Host!=null)
        {
            inConnector.Host = this.Host;
            this.WriteVerbose(string.Format("Setting IMAP host:      {0}", inConnector.Host));
        }
        if (this.Port.HasValue)
        {
            inConnector.Port = this.Port.Value;
            this.WriteVerbose(string.Format("Setting IMAP IP port:   {0}", inConnector.Port));
        }
        var opUseSSL = BoolOption.Create(this.UseSSL);
        if (opUseSSL.HasValue)
        {
            inConnector.UseSSL = opUseSSL.Value;
            this.WriteVerbose(string.Format("Setting SSL mode:       {0}", inConnector.UseSSL ? "SSL" : "plain"));
        }
        if (this.MailboxAccount != null)
        {
            inConnector.CredUser = this.MailboxAccount;
            this.WriteVerbose(string.Format("Setting mailbox:        {0}", inConnector.CredUser));
        }
        // The password is not stored on the connector object but passed to
        // ConnectorHelper.SetEINData; the SecureString form is checked first.
        if (this.Password != null)
        {
            this.WriteVerbose("Setting password...");
            ConnectorHelper.SetEINData(this.Password);
        }
        else if (this.ClearPassword != null)
        {
            this.WriteVerbose("Setting password...");
            // The clear text is turned into a SecureString so both routes end in the same
            // SetEINData call.
            var sstring = DPUtils.StringToSecureString(this.ClearPassword);
            ConnectorHelper.SetEINData(sstring);
        }

        // set behavior
        var opUseIdle = BoolOption.Create(this.UseIdle);
        if (opUseIdle.HasValue)
        {
            // Example: -UseIdle yes sets IdleMinutes to AppStrings.IMAPIdleDefault, -UseIdle no
            // sets 0.
            inConnector.IdleMinutes = opUseIdle.Value? AppStrings.IMAPIdleDefault : 0;
            this.WriteVerbose(string.Format("Setting IMAP IDLE:      {0}", opUseIdle.YesNoValue));
        }
        var opUseInFolder = BoolOption.Create(this.UseInFolder);
        if (opUseInFolder.HasValue)
        {
            // The verbose line shows INBOX when no subfolder is used, since InFolder is then
            // empty.
            inConnector.InFolder = opUseInFolder.Value? AppStrings.IMAPInStringDefault : "";
            this.WriteVerbose(string.Format("Setting IN folder:      {0}", opUseInFolder.Value? inConnector.InFolder : "INBOX"));
        }
        var opUseDoneFolder = BoolOption.Create(this.UseDoneFolder);
        if (opUseDoneFolder.HasValue)
        {
            // An empty DoneFolder is reported as delete, both here and by Get.
            inConnector.DoneFolder = opUseDoneFolder.Value? AppStrings.IMAPDoneStringDefault : "";
            this.WriteVerbose(string.Format("Setting DONE folder:    {0}", opUseDoneFolder.Value? inConnector.DoneFolder : "delete"));
        }
        var opUseInSubject = BoolOption.Create(this.ActionFromSubject);
        if (opUseInSubject.HasValue)
        {
            inConnector.ActionFromSubject = opUseInSubject.Value;
            // With no, the filter is shown through BoolOption.OnOffValue rather than as the
            // action-name rule.
            this.WriteVerbose(string.Format("Setting subject filter: {0}", opUseInSubject.Value? "= action name" : opUseInSubject.OnOffValue));
        }
        if (this.SubjectPrefix!=null)
        {
            inConnector.InMarker = this.SubjectPrefix;
            this.WriteVerbose(string.Format("Setting subject prefix: {0}", inConnector.InMarker));
        }
        // Called after every field is assigned so that derived properties match the new values
        // before the status message is built.
        inConnector.SetComputedProps();

        // Passing true marks the message as the result of a change; Get passes false.
        this.WriteObject(ConnectorHelper.StatusMessage(inConnector, true));

        }
        catch (Exception ex)
        {
            // ThrowTerminatingError stops the pipeline, so EndProcessing does not run and nothing
            // is saved after a failure.
            this.ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
        }

    }

    /// <summary>
    /// Saves even when no setting parameter was bound, and always reports changed to the restart
    /// helper.
    /// </summary>
    protected override void EndProcessing()
    {
        // save changes (now in memory...)
        if (this._cfgMgr!=null)
            this._cfgMgr.SaveConfig();

        // The restart happens only after SaveConfig, so the service reads the new settings.
        ASRModule.EndProcessWithRestart(this, this.Restart, changed:true);
    }

}

#endregion

#region Cmdlet(s)

// .NAME VerbName is a key identifier: Test-ASR"EMailInboundConnector"
[Cmdlet(VerbsDiagnostic.Test,"AsrEMailInboundConnector")]
public class TestASREMailInboundConnector : Cmdlet
{
    #region Members

    /// <summary>
    /// Only read here; this cmdlet never saves the configuration.
    /// </summary>
    private ConfigMgr _cfgMgr;

    #endregion

    #region Parameters

    /// <summary>
    /// The password is mandatory in either set because the test uses the supplied password rather
    /// than a stored one.
    /// </summary>
    [Parameter(Mandatory=true, ParameterSetName = "SecureString", HelpMessage = "Password to access the mailbox, as SecureString.")]
    public SecureString Password { get; set; }

    [Parameter(Mandatory=true, ParameterSetName = "ClearString", HelpMessage = "Password to access the mailbox, as clear string.")]
    public string ClearPassword { get; set; }

    #endregion

    protected override void BeginProcessing()
    {
        ASRModule.InitOutput(this);
        ASRModule.CheckAdminPrivileges(this);

        // load current settings
        this.WriteVerbose("Loading current settings...");
        this._cfgMgr = new ConfigMgr(ASRModule.GetAppEnv());

        // optional consistency checks
        this.WriteVerbose("Checking consistency...");
        var inConnector = ConnectorHelper.GetEmailInConnector(this._cfgMgr);
        ConnectorHelper.CheckLic(this, inConnector);
    }

    // .OUTPUT StatusMessage
    // .CAPTION Get universal string representation.
    protected override void ProcessRecord()
    {
        try
        {
            var inConnector = ConnectorHelper.GetEmailInConnector(this._cfgMgr);

            // An inactive connector only raises a warning; the connection test still runs.
            if (inConnector.Active)
                this.WriteVerbose(string.Format("{0} is ON: {1}", inConnector.DisplayName,inConnector.RT_DisplayValue));
            else
                this.WriteWarning(string.Format("{0} is OFF!", inConnector.DisplayName));

            // init
            var serverStr = string.Format("{0}:{1} ({2})"
                 , inConnector.Host, inConnector.Port, inConnector.CredUser);

            // do test
            using (var credItem = new CItemImpl("", inConnector.CredUser))
            {
                // Written to the output stream, not as verbose text, so progress is visible
                // without -Verbose.
                this.WriteObject(string.Format("Testing: {0}...", serverStr));
                    
                // extract cred item
                if (this.Password!=null)
                {
                    // The parameter sets guarantee that exactly one of the two password forms is
                    // bound.
                    credItem.Password = this.Password;
                }
                else if (this.ClearPassword!=null)
                {
                    credItem.Password = DPUtils.StringToSecureString(this.ClearPassword);
                }
                // The credential wraps credItem inside the using block, so credItem is disposed
                // once the test ends.
                var cred = new CredBucket(credItem);

                // run
                var factory = new ImapClientFactory(null);
                // An empty or null result means success; any other text is thrown as the exception
                // message and becomes a terminating error.
                var res = factory.Test(inConnector, cred);
                if (string.IsNullOrEmpty(res))
                    this.WriteObject(string.Format("{0} successful.", serverStr));
                else throw new Exception(res);
            }

        }
        catch (Exception ex)
        {
            this.ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
        }
    }

}

#endregion

#region Cmdlet(s)

// .NAME NounName is a key identifier: Get-ASR"EMailInboundConnector"
[Cmdlet(VerbsCommon.Get, "AsrEMailInboundConnector")]
public class GetASREMailInboundConnector : Cmdlet
{
    #region Members

    /// <summary>
    /// Unlike the Set and Test cmdlets, BeginProcessing here runs no license check, and nothing is
    /// saved.
    /// </summary>
    private ConfigMgr _cfgMgr;

    #endregion

    #region Parameters

    /// <summary>
    /// With PassThru, the connector object itself is written instead of a status message.
    /// </summary>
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
            var inConnector = ConnectorHelper.GetEmailInConnector(this._cfgMgr);
            this.WriteVerbose(string.Format("{0} settings:", inConnector.DisplayName));
            this.WriteVerbose(string.Format("  IMAP host:      {0}", inConnector.Host));
            this.WriteVerbose(string.Format("  IMAP IP port:   {0}", inConnector.Port));
            this.WriteVerbose(string.Format("  SSL mode:       {0}", (inConnector.UseSSL)?"SSL":"plain"));
            this.WriteVerbose(string.Format("  Mailbox:        {0}", inConnector.CredUser));
            // IDLE is derived rather than stored: IdleMinutes 0 prints no, any positive value
            // prints yes.
            this.WriteVerbose(string.Format("  IMAP IDLE:      {0}", BoolOption.Create(inConnector.IdleMinutes>0).YesNoValue));
            // Example: InFolder "Jobs" prints INBOX/Jobs, and an empty InFolder prints INBOX.
            this.WriteVerbose(string.Format("  IN folder:      {0}", (!string.IsNullOrEmpty(inConnector.InFolder))? "INBOX/"+inConnector.InFolder : "INBOX"));
            this.WriteVerbose(string.Format("  DONE folder:    {0}", (!string.IsNullOrEmpty(inConnector.DoneFolder))? "INBOX/"+inConnector.DoneFolder : "delete"));
            this.WriteVerbose(string.Format("  Subject filter: {0}", inConnector.ActionFromSubject? "= action name" : BoolOption.Off));
            this.WriteVerbose(string.Format("  Subject prefix: {0}", inConnector.InMarker));

            // Verbose lines are written in both cases; only the output object differs.
            if (this.PassThru.IsPresent && this.PassThru.ToBool())                
                this.WriteObject(inConnector);
            else 
                this.WriteObject(ConnectorHelper.StatusMessage(inConnector, false));
        }
        catch (Exception ex)
        {
            // Any failure, including a failed config load, reaches the caller as a terminating
            // error.
            this.ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
        }
    }
}

#endregion


} // Com.JalteRix.VSR.BE.PsModule
