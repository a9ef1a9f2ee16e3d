using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Threading.Tasks;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.Util.RestClient.CredStore
{
    /// <summary>
    /// Abstraction of C#/.NET core to implement a Password Server, thread-safe.
    /// This implementation has to deal with clients individually, since the high-level credential store functions are akward and lack control!
    /// </summary>
    public abstract class IPwdServerImpl
    {
        public abstract string DisplayName { get; }

        #region Internal Implementation w/o state handling - also may throw exceptions

        #region Connect

        /// <summary>
        /// Returns the access token that the base class installs as the current access. Exceptions
        /// propagate, and the public callers turn them into error text.
        /// </summary>
        protected abstract CItem ConnectPwdServer(WebClient client, CItem connect);

        protected abstract Task<CItem> ConnectPwdServerAsync(HttpClient client, CItem connect, System.Threading.CancellationToken cancelToken);

        #endregion

        #region Disconnect

        /// <summary>
        /// Disconnects from Password Server.
        /// </summary>
        protected abstract void DisconnectPwdServer(WebClient client, CItem access);

        /// <summary>
        /// Called on a pool thread by the background disconnect, after the client has been removed
        /// from the store.
        /// </summary>
        protected abstract void DisconnectPwdServer(HttpClient client, CItem access, System.Threading.CancellationToken cancelToken);

        #endregion

        #region GetInfo

        /// <summary>
        /// Gets any product-specific information - may be <c>null</c>.
        /// </summary>
        protected abstract string GetPwdServerInfo(WebClient client, CItem access);

        protected abstract Task<string> GetPwdServerInfoAsync(HttpClient client, CItem access, System.Threading.CancellationToken cancelToken);

        #endregion

        #region Get Password

        /// <summary>
        /// In implicit mode an exception here triggers one new logon and a single retry.
        /// </summary>
        protected abstract CItem GetPwdServerData(WebClient client, CItem access, string id, string usage);

        protected abstract Task<CItem> GetPwdServerDataAsync(HttpClient client, CItem access, string id, string usage, System.Threading.CancellationToken cancelToken);

        #endregion

        #endregion
    }
}
