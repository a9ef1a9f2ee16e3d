/*
 * Cmdlet that writes the service OData URI and, when the STS options yield one, the STS URI,
 * building both for the same host name. The host is the trimmed CertHost parameter or, failing
 * that, the UI host from the app environment. Any exception becomes a terminating error record.
 */
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using System;
using System.Management.Automation;

namespace Com.JalteRix.VSR.BE.PsModule {
    [Cmdlet(VerbsCommon.Get, "AsrUri")]
    [OutputType(typeof(Uri))]
    public class GetASRURI : Cmdlet {
        #region Parameters
        [Parameter(HelpMessage = "HTTPS: The exact host name, as specified in the certificate.")]
        public string CertHost { get; set; }
        #endregion Parameters
        protected override void ProcessRecord() {
            ASRModule.InitOutput(this);
            try {
                var certHost = "";
                if (!string.IsNullOrEmpty(CertHost)) {
                    certHost = CertHost.Trim();
                }
                // A null, empty or whitespace-only CertHost ends up empty here, so all of them
                // fall back to the UI host.
                if (string.IsNullOrEmpty(certHost)) {
                    certHost = ASRModule.GetAppEnv().UIHost();
                } else {
                    WriteVerbose("Using exact host name '" + certHost + "'...");
                }
                var serviceUri = ConfigHelper.GetServiceODataUri(ASRModule.GetAppEnv(), certHost);
                WriteObject(serviceUri);
                // The STS URI is null when no STS is configured, and then only the service URI is
                // written.
                var stsUri = ConfigHelper.GetSTSODataUri(ASRModule.GetAppEnv().GetSTSOptions(), certHost);
                if (stsUri != null) {
                    WriteObject(stsUri);
                }
            } catch (Exception ex) {
                ThrowTerminatingError(ASRModule.CreateErrorRecord(ex));
            }
        }
    }
}
