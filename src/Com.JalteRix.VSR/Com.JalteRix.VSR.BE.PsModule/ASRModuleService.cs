/*
 * Checks privileges and licensing for classic service access, and supplies a certificate policy
 * that accepts a server certificate only when validation reported no problem. IsNativeLicense
 * first demands elevation and registers the server model, then loads the license. A missing or
 * invalid license throws.
 */
using Com.JalteRix.Util.LicProtector.LicenseWrapper;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Errors;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.EMail;
using System;
using System.Management.Automation;
using System.ServiceProcess;

namespace Com.JalteRix.VSR.BE.PsModule {
    /// <summary>Accepts server certificates that passed validation</summary>
    public class SRTrustPolicy : System.Net.ICertificatePolicy {
        public bool CheckValidationResult(System.Net.ServicePoint srvPoint,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                System.Net.WebRequest request, int certificateProblem) {
            // Zero means validation found no problem. Any nonzero problem code rejects the
            // certificate.
            return certificateProblem == 0;
        }
    }
    public static class ASRModuleService {
        /// <summary>Classic service access: Check for elevated UAC (local) or administrative (remote) permissions</summary>
        public static void CheckAdminPrivileges() {
            if (!WinHelper.IsElevated()) {
                throw new System.UnauthorizedAccessException("Access is denied: Administrative privileges are required to execute.");
            }
        }
        /// <summary>Classic service access: Check whether licensed as native ScriptRunner project</summary>
        public static bool IsNativeLicense() {
            CheckAdminPrivileges();
            ASRModule.RegisterServerModel();
            var lic = ASRModule.LoadLicense(null);
            if (lic == null || lic.LicenseType == LicenseTypes.Invalid) {
                // A license that carries a comment extends the message, giving "Error loading
                // license: <comment>". A null license or an empty comment leaves the bare message.
                string comment = (lic != null && !string.IsNullOrEmpty(lic.Comment)) ? ": " + lic.Comment : "";
                throw new System.Exception("Error loading license" + comment);
            }
            // lic is non-null and valid here, because both failure cases threw above. An OEM
            // license yields false.
            return !lic.IsOEM();
        }
    }
}
