/*
 * Cmdlet that writes the version from GetASRSettings.GetASRVersion, file version first, and turns
 * any exception, such as an unparsable version string, into a terminating error.
 */
using System;
using System.Management.Automation;

namespace Com.JalteRix.VSR.BE.PsModule {
    /// <summary>
    /// <para type="synopsis">Gets the version of the ScriptRunner instance.</para>
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "AsrVersion")]
    [OutputType(typeof(Version))]
    public class GetASRVersion : Cmdlet {
        protected override void ProcessRecord() {
            ASRModule.InitOutput(this);
            try {
                var vers = GetASRSettings.GetASRVersion();
                WriteObject(vers);
            } catch (Exception ex) {
                ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
            }
        }
    }
}
