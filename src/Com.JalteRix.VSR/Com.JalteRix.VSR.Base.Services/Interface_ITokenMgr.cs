using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// Token Manager interface
    /// </summary>
    public interface ITokenMgr
    {
        /// <summary>
        /// Return UAT Password store
        /// </summary>
        IPwdStore Server { get; }

        /// <summary>
        /// Resource Display Name. Used as cred store display name prefix
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// /Resource Base URI, aligned with token
        /// </summary>
        string BaseUri { get; }
        /// <summary>
        /// Get UAT token for this resource
        /// </summary>
        /// <param name="item">AD Token item</param>
        /// <param name="error">Error string.</param>
        /// <returns>updated, req'ed token, if successful</returns>
        CItem GetToken(CItem item, out string error);

        /// <summary>
        /// Get or create a new UAT token for this resource, based on passed in configuration
        /// as well as a dynamic user-param provided to this call 
        /// </summary>
        /// <param name="cred">Credentials, containes basic-auth credentials in user:pass format</param>
        /// <param name="error">Error string</param>
        /// <param name="access">user param for logon</param>
        /// <param name="usage">Can specifiy other specialized configuration here </param>
        CItem GetItem(UserCredentials cred, out string error, CItem access, string usage = "");
    }
}
