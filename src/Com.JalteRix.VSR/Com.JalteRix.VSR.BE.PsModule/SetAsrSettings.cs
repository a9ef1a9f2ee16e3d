/*
 * Changes local ScriptRunner host settings or, with no settable parameter, prints help about them.
 * The configuration is loaded in BeginProcessing. ProcessRecord applies each given value, most
 * through AppEnv setters and the instance name on the LocalSettings entity. EndProcessing saves
 * the configuration and hands the changed flag to the restart helper. Parameters left out keep
 * their current values.
 */
using System;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.BE.PsModule {
   /// <summary>
   /// Help is the default set and has no parameters of its own, so a call with none of the Set
   /// parameters, even with Restart, runs the help branch.
   /// </summary>
   [Cmdlet(VerbsCommon.Set, "AsrSettings", DefaultParameterSetName = "Help")]
   public class SetASRSettings : PSCmdlet {
      private ConfigMgr _cfgMgr = null;
      /// <summary>
      /// Becomes true whenever the Set parameter set is used, even if no value ends up changing.
      /// </summary>
      private bool      _changed = false;

      [Parameter(ParameterSetName = "Set", HelpMessage = "Scripts folder for ScriptRunner.")]
      public string ScriptLibraryPath { get; set; }
      [Parameter(ParameterSetName = "Set", HelpMessage = "Number of PowerShell Host Engines for parallel execution.")]
      public Byte? PSEngines { get; set; }
      [Parameter(ParameterSetName = "Set", HelpMessage = "Number of hourly logfiles to keep (mind disk space!).")]
      public Byte? KeepLogs { get; set; }
      [Parameter(ParameterSetName = "Set", HelpMessage = "Custom unique name for this ScriptRunner host (default is FQDN).")]
      public string InstanceName { get; set; }
      [Parameter(ParameterSetName = "Set", HelpMessage = "Archive ISE checked-in script files in a ProgramData folder.")]
      [ValidateSet("yes", "no")]
      public string ArchiveISECheckIn { get; set; }

      [Parameter(HelpMessage = "Restart the ScriptRunner Service to apply changes immediately.")]
      public SwitchParameter Restart { get; set; }

      protected override void BeginProcessing() {
         ASRModule.InitOutput(this);
         ASRModule.CheckAdminPrivileges(this);
         WriteVerbose("Loading current settings...");
         _cfgMgr = new ConfigMgr(ASRModule.GetAppEnv());
      }

      protected override void ProcessRecord() {
         try {
            // Loaded before the branch, so a missing LocalSettings entity fails even a help
            // request.
            LocalSettings   settings = _cfgMgr.Ctx.GetEntities<LocalSettings>(false).FirstOrDefault();
            if (settings == null) {
               throw new Exception("No LocalSettings settings.");
            }

            if (ParameterSetName.Equals("Help")) {
               RuntimeFeedback.InfoEvent("Available settings: ");
               RuntimeFeedback.InfoEvent("ScriptLibraryPath - Scripts folder for ScriptRunner." );
               RuntimeFeedback.InfoEvent("   The ScriptRunner Script Library is a folder on the ScriptRunner Service ");
               RuntimeFeedback.InfoEvent("   host where ScriptRunner expects and manages your script files.");
               RuntimeFeedback.InfoEvent("   ScriptRunner will monitor this folder (and subfolders) to detect any ");
               RuntimeFeedback.InfoEvent("   changes, and will continuously reload new and changed script files.");
               RuntimeFeedback.InfoEvent("   If you use e.g. Subversion or GIT, you can regularily check-out the");
               RuntimeFeedback.InfoEvent("   current versions of your scripts into this folder.");
               RuntimeFeedback.InfoEvent("PSEngines - Number of PowerShell processes used for execution in parallel (default {0}). "
               ,  AppStrings.PSEnginesDefault);
               RuntimeFeedback.InfoEvent("   Additional execution requests are queued until an engine gets available.");
               RuntimeFeedback.InfoEvent("KeepLogs - Number of hourly logfiles to keep (default {0}; mind disk space!). "
               ,  AppStrings.PSEnginesDefault);
               RuntimeFeedback.InfoEvent("InstanceName - Optional unique instance name for this ScriptRunner host (default is FQDN). ");
               RuntimeFeedback.InfoEvent("ArchiveISECheckIn - Write every script file that gets checked-in from the ");
               RuntimeFeedback.InfoEvent("   ISE ScriptRunner AddOn into an archive folder in ProgramData (default true).");
               RuntimeFeedback.InfoEvent("NOTE: All changes require a restart of the ScriptRunner Service to take effect!");
            } else {
               // Marked before any value is checked, so EndProcessing saves and passes the flag
               // even when a given path is rejected.
               _changed = true;
               if (!string.IsNullOrEmpty(ScriptLibraryPath)) {
                  // A missing folder is a non-terminating error, and the remaining settings are
                  // still applied.
                  if (Directory.Exists(ScriptLibraryPath)) {
                     if (ASRModule.GetAppEnv().SetScriptMgrFolder(ScriptLibraryPath)) {
                        WriteVerbose("ScriptLibrary path successfully set to: " + ScriptLibraryPath);
                     } else {
                        WriteWarning("Could not set ScriptLibrary path to: " + ScriptLibraryPath);
                     }
                  } else {
                     var error = new ErrorRecord(
                        new DirectoryNotFoundException( string.Format("Path '{0}' does not exist.", ScriptLibraryPath))
                     ,  "0x01"           // error Id
                     ,  ErrorCategory.ObjectNotFound
                     ,  ScriptLibraryPath );
                     WriteError(error);
                  }
               }
               if (PSEngines != null) {
                  // The Byte type limits the input to 0 through 255 before the cast to int.
                  ASRModule.GetAppEnv().SetPSEngines((int)PSEngines.Value);
               }
               if (KeepLogs != null) {
                  // Compared against the current stored count: raising it warns about disk space,
                  // while lowering or keeping it does not; e.g. current 24 and new 48 warns.
                  long maxLogs = ASRModule.GetAppEnv().GetKeepLogs();
                  if ((long)KeepLogs.Value > maxLogs) {
                     WriteWarning( string.Format("Mind increasing disk space requirements in the log folder: {0}"
                     ,  ASRModule.GetAppEnv().GetLogFolder()));
                  }
                  ASRModule.GetAppEnv().SetKeepLogs((long)KeepLogs.Value);
               }
               if (InstanceName != null) {
                  // Trimmed and written to the entity, which reaches storage through SaveConfig in
                  // EndProcessing.
                  settings.SRInstanceName = InstanceName.Trim();
               }
               // ValidateSet limits the text to yes or no; the setter runs only when the parsed
               // option carries a value.
               BoolOption archiveISECheckInSetting = BoolOption.Create(ArchiveISECheckIn);
               if (archiveISECheckInSetting.HasValue) {
                  ASRModule.GetAppEnv().SetArchiveVersions(archiveISECheckInSetting.Value);
               }
            }
         } catch (Exception ex) {
            ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
         }
      }

      protected override void EndProcessing() {
         // Saves only when the Set branch ran, so a help call writes nothing.
         if (_changed && _cfgMgr != null) {
            _cfgMgr.SaveConfig();
         }
         ASRModule.EndProcessWithRestart(this, Restart, _changed);
      }
   }
}
