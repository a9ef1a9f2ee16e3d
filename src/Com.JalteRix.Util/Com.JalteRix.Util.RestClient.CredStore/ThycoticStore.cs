/*
 * Connects to Thycotic Secret Server through its OAuth2 token endpoint and sends each later
 * request with the token it obtains. The constructor derives three URIs from one normalized
 * web-instance prefix: the token endpoint used by both connect overloads, the API root stored in
 * the inherited _DataUri for the base class's secret queries, and the token-expiration endpoint
 * used at disconnect. Access clients are built by the base class and then given the token, and
 * disconnect can expire the token on the server before the base cleanup runs.
 */
using System;
using System.Net;
using System.Net.Http;

using Com.JalteRix.Util.Windows;

using Com.JalteRix.Util.Logging;

using Com.JalteRix.Util.Util;

using System.Threading.Tasks;
using System.Threading;


namespace Com.JalteRix.Util.RestClient.CredStore
{

	/// <summary>
	/// Manage Thycotic Secret Server passwords.
	/// </summary>
	public class ThycoticStore : ThycoticStoreBase
	{
		private string _AuthUri = "";
		private string _DiscUri = "";

		/// <summary>
		/// if true: close the access session when disconnecting
		/// </summary>
		public bool opt_disconnect { get; set; }


		public ThycoticStore(string baseuri, string webinstance = "", int timeout = 0)
		{
			_InitHttp(baseuri, timeout, false);

			string AuthBase = _NormalizeURISegment(webinstance, "SecretServer");

			// The prefix is joined with no added separator, so if it ends in SecretServer/, the
			// token endpoint is SecretServer/oauth2/token and the API root is
			// SecretServer/api/v1/.
			_AuthUri = String.Format("{0}oauth2/token", AuthBase);
			_DataUri = String.Format("{0}api/v1/", AuthBase);
			_DiscUri = _DataUri + "oauth-expiration";

			// Defaults to expiring the server token on disconnect. Set it to false to leave the
			// token valid after the store disconnects.
			opt_disconnect = true;
		}


		public override string DisplayName { get { return "Thycotic Secret Server"; } }

		#region Access

		protected override CItem ConnectPwdServer(WebClient client, CItem connect)
		{
			return _OAuth2Logon(client, _AuthUri, connect);
		}

		protected override Task<CItem> ConnectPwdServerAsync(HttpClient client, CItem connect, CancellationToken cancelToken)
		{
			return _OAuth2LogonAsync(client, _AuthUri, connect, cancelToken);
		}

		protected override WebClient _CreateAccessClient(CItem access)
		{
			if (access == null)
			{
				// A token item is required before any client is built, because the token is set on
				// the client right after the base class creates it.
				throw new ArgumentNullException("access", "Access token required!");
			}

			WebClient rc = base._CreateAccessClient(access);

			_SetAuthToken(rc, access);

			return rc;
		}

		protected override HttpClient _CreateAccessClient(HttpClientHandler handler, CItem access)
		{
			if (access == null)
			{
				throw new ArgumentNullException("access", "Access token required!");
			}

			HttpClient rc = base._CreateAccessClient(handler, access);

			_SetAuthToken(rc, access);

			return rc;
		}

		protected override void DisconnectPwdServer(WebClient client, CItem access)
		{
			string err = "";

			if (opt_disconnect)
			{
				var body = new SimpleRestClient.Empty_Body();
				var rsp = SimpleRestClient.PostRESTType<string, SimpleRestClient.Empty_Body>(client, _DiscUri, body);

				// An error in the expiration response is only remembered here, not thrown yet.
				err = (rsp != null && rsp.IsError) ? rsp.errormsg : "";
			}

			// Base cleanup runs before the remembered error is raised, so a rejected expiry
			// reported in the response does not skip it.
			base.DisconnectPwdServer(client, access);

			if (!string.IsNullOrEmpty(err))
			{
				throw new Exception(err);
			}
		}

		#endregion Access

		protected override void DisconnectPwdServer(HttpClient client, CItem access, CancellationToken cancelToken)
		{
			string err = "";

			if (opt_disconnect)
			{
				var body = new SimpleRestClient.Empty_Body();
				// This override is synchronous, so it blocks on the asynchronous POST until the
				// response arrives or the token cancels it.
				var rsp = SimpleRestClient.PostRESTTypeAsync<string, SimpleRestClient.Empty_Body>(client, _DiscUri, body, cancelToken).GetAwaiter().GetResult();

				err = (rsp != null && rsp.IsError) ? rsp.errormsg : "";
			}

			base.DisconnectPwdServer(client, access, cancelToken);

			if (!string.IsNullOrEmpty(err))
			{
				throw new Exception(err);
			}
		}


	}
}
