using Com.JalteRix.Util.Logging;

using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;

using System.Threading.Tasks;
using System.Threading;

namespace Com.JalteRix.Util.RestClient.CredStore
{
	/// <summary>
	/// A password store that also manages a login session: connect, use the access credentials, and
	/// disconnect or close.
	/// </summary>
	public interface ICredSrvStore : IPwdStore
	{
		/// <summary>
		/// Implementations may show this in server info text, so keep it readable.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Base URI of service.
		/// Returns empty string if stores does not target a web store e.g.NCP or local files.
		/// </summary>
		string BaseUri { get; }

		/// <summary>
		/// true: store does not support Username/Password for login and has a configured access user or uses windows identity.
		/// </summary>
		bool IsImplicit { get; }

		/// <summary>
		/// Initial connect to the service using a login e.g. Username/Password or AuthKey or RSAKey etc.
		/// </summary>
		/// <param name="connect">credentials</param>
		/// <param name="error">returns error, if failed or null</param>
		/// <param name="cancelToken"></param>
		/// <returns>access credentials like a session ID or oAuth2 access token etc.</returns>
		CItem Connect(CItem connect, out string error, CancellationToken cancelToken = default(CancellationToken));
		/// <summary>
		/// C# async methods cannot declare out parameters, so implementations must be non-async
		/// methods that set error before returning the task.
		/// </summary>
		Task<CItem> ConnectAsync(CItem connect, out string error, CancellationToken cancelToken = default(CancellationToken));

		/// <summary>
		/// Configure store to use the <c>access</c> credentials (e.g. session ID, oAuth2 access) for access.<br/>
		/// Supports implicit connection e.g. windows account.
		/// </summary>
		/// <param name="access">Access credentials</param>
		/// <param name="sync">true: prepare blocking access (default)</param>
		void UseConnected(CItem access, bool sync = true);

		/// <summary>
		/// Disconnects the store usually closing the session and destroying the access token.
		/// </summary>
		/// <param name="access"></param>
		/// <param name="cancelToken"></param>
		void Disconnect(CItem access, CancellationToken cancelToken = default(CancellationToken));


		/// <summary>
		/// Optionally get info from service e.g. connect to local NCP directory to get a list of available profiles.
		/// </summary>
		/// <param name="connect">login object e.g. server URI</param>
		/// <param name="cancelToken"></param>
		/// <returns></returns>
		string GetStartupInfo(CItem connect, CancellationToken cancelToken = default(CancellationToken));
		/// <summary>
		/// Async counterpart of GetStartupInfo; both take the same login object and should return
		/// the same text.
		/// </summary>
		Task<string> GetStartupInfoAsync(CItem connect, CancellationToken cancelToken = default(CancellationToken));

		/// <summary>
		/// Loads the credentials for the id.
		/// </summary>
		/// <param name="id">Id as returned by a search.</param>
		///<param name="error">returns error, if failed or null</param>
		/// <param name="access"></param>
		/// <param name="usage">where login is needed for</param>
		/// <param name="cancelToken"></param>
		/// <returns>connection item including password or null if not found</returns>
		Task<CItem> GetItemAsync(string id, out string error, CItem access = null, 
				string usage = "", CancellationToken cancelToken = default(CancellationToken));


		/// <summary>
		/// True: thread safe connection
		/// </summary>
		/// <returns></returns>
		bool IsConnected();

		/// <summary>
		/// Close connection and related objects.
		/// </summary>
		void Close();
	}
}
