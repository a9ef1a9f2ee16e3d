using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Threading.Tasks;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.Util.RestClient.CredStore
{
    public abstract partial class CredSrvStore
    {
        /// <summary>
        /// Normalize a selection from id path - single path part or null/empty property for default instance expected. Perfect to use in a ternary operator for default setting.
        /// </summary>
        /// <param name="webinstance">Instance name given from id.</param>
        /// <param name="webinstdefault">Default instance specified ID (usually a name).</param>
        /// <returns>Normalized string for inclusion in REST call url path. Empty string for no instance parameter. Always with ending slash.</returns>
        protected static string _NormalizeURISegment(string webinstance, string webinstdefault)
        {
            // Examples: " inst/ " gives "inst/" whatever the default; null or blanks with default
            // "main" give "main/"; both empty give "". The default is used as given, untrimmed.
            string con = string.IsNullOrEmpty(webinstance) ? "" : webinstance.Trim();

            if (string.IsNullOrEmpty(con))
            {
                con = webinstdefault;
            }
            else
            {
                con = con.Trim(new[] { '/', '\\' }); // trim slashes or backslashes on any emptiness
            }

            if (string.IsNullOrEmpty(con))
            {
                return "";
            }

            return con + "/";
        }

        #region WebClient Specific Helpers

        protected static void _SetAuthToken(WebClient client, CItem access)
        {
            // A null or empty password removes the header, so a reused client does not keep
            // sending an earlier token.
            if (access == null || access.Password == null || access.Password.Length == 0)
            {
                RestClientAdds.RemoveAuthHeader(client);
            }
            else
            {
                RestClientAdds.SetAuthHeader(client, access.Password);
            }
        }

        protected CItem _OAuth2Logon(WebClient client, string authuri, CItem access)
        {
            if (access == null)
            {
                throw new ArgumentNullException("access", "Access credentials required.");
            }

            SimpleRestClient.RestResult<CItem> response = RestClientAdds.OAuth2Logon(client, authuri, access);

            // A missing result counts as failure too, and _ThrowError always throws, so the return
            // below is reached only with data.
            if (response == null || response.IsError || response.result == null)
            {
                _ThrowError(authuri, response);
            }

            return new CItemSimple(response.result) { TargetName = BaseUri }; // overwrite target to make it persistable for credential stores
        }

        #endregion

        #region HttpClient Specific Helpers

        protected static void _SetAuthToken(HttpClient client, CItem access)
        {
            if (access == null || access.Password == null || access.Password.Length == 0)
            {
                RestClientAdds.RemoveAuthHeader(client);
            }
            else
            {
                RestClientAdds.SetAuthHeader(client, access.Password);
            }
        }

        protected async Task<CItem> _OAuth2LogonAsync(HttpClient client, string authuri, CItem access, System.Threading.CancellationToken cancelToken = new System.Threading.CancellationToken())
        {
            if (access == null)
            {
                throw new ArgumentNullException("access", "Access credentials required.");
            }

            SimpleRestClient.RestResult<CItem> response = await RestClientAdds.OAuth2LogonAsync(client, authuri, access, cancelToken);

            if (response == null || response.IsError || response.result == null)
            {
                _ThrowError(authuri, response);
            }

            return new CItemSimple(response.result) { TargetName = BaseUri }; // overwrite target to make it persistable for credential stores
        }

        #endregion
    }
}
