/*
 * Computes a display string and an AIM path prefix for a password-server connection from its
 * status, host and AIM option fields.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Base;
namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// PwdConnect
    /// </summary>
    public partial class PwdConnect
    {
        /// <summary>
        /// Gets RT_DisplayValue
        /// </summary>
        public override string RT_DisplayValue
        {
            get
            {
                // Status info, when present, takes priority; otherwise a blank or whitespace host
                // yields an empty string, and any other host gives the fixed label followed by
                // HostInstanceURI.
                if (!string.IsNullOrEmpty(RT_StatusInfo))
                    return RT_StatusInfo;

                if (string.IsNullOrWhiteSpace(this.Host))
                    return "";
                else
                    return "Password Server on " + this.HostInstanceURI;
            }
        }
        /// <summary>
        /// Gets password path prefix for CyberArk (takes default safe and folder).
        /// </summary>
        public string AIMPath
        {
            get
            {
                string aimPath = "";
                // Only the AIM variant builds a prefix: a safe S and a folder F give "S:F/", only
                // F gives "F/", and any other API gives an empty string.
                if (this.PwdAPI == PwdServer.CyberArkAIM)
                {
                    if (!string.IsNullOrEmpty(this.Opt_AIMDefaultSafe))
                        aimPath += Opt_AIMDefaultSafe + ":";
                    if (!string.IsNullOrEmpty(this.Opt_AIMDefaultFolder))
                        aimPath += Opt_AIMDefaultFolder + "/";
                }
                return aimPath;
            }
        }
    }
}
