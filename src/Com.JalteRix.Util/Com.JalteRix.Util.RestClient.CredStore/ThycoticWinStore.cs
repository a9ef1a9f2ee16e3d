using System;
using System.Net;

using Com.JalteRix.Util.Windows;

using Com.JalteRix.Util.Logging;

using Com.JalteRix.Util.Util;

using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

namespace Com.JalteRix.Util.RestClient.CredStore
{


	/// <summary>
	/// Windows integrated access. There is no token logon; the connect item's user name and
	/// password are kept and used either to impersonate that account or as explicit network
	/// credentials.
	/// </summary>
	public class ThycoticWinStore : ThycoticStoreBase
	{

		private bool _DoAsyncImpersonate = true;
		


		public ThycoticWinStore(string baseuri, string webinstance = "", int timeout = 0)
		{
			_InitHttp(baseuri, timeout, true);

			string DataBase = _NormalizeURISegment(webinstance, "SecretServer");

			_DataUri = String.Format("{0}winauthwebservices/api/v1/", DataBase);
		}


		/// <summary>
		/// true: impersonate the user account (with the username/password supplied when connecting).
		/// 
		/// Useful for windows authentication, derived from supplied credential.
		/// If impersonation fails or <c>Connect(username="",password="")</c> has been called: DefaultCredentials will be used.
		/// </summary>
		public bool opt_impersonate { get; set; }

		public override string DisplayName { get { return "Thycotic Secret Server (Windows Integrated Access)"; } }

		#region Access

		/// <summary>
		/// No server round trip. The access item is a copy of the connect item, so its UserName and
		/// Password drive impersonation later.
		/// </summary>
		protected override CItem ConnectPwdServer(WebClient client, CItem connect)
		{
			return connect.Copy();
		}
		protected override Task<CItem> ConnectPwdServerAsync(HttpClient client, CItem connect, CancellationToken cancelToken)
		{
			// If the token is already cancelled, the task ends cancelled without copying.
			return Task.Run(() =>
			{
				return connect.Copy();
			}, cancelToken);
		}



		protected override string GetPwdServerInfo(WebClient client, CItem access)
		{
			// _CheckedImpersonator may return null, which `using` accepts; the call then runs
			// under the current identity. Impersonation is undone when the base call returns.
			using (_CheckedImpersonator(client, access))
			{
				return base.GetPwdServerInfo(client, access);
			}
		}

		protected override async Task<string> GetPwdServerInfoAsync(HttpClient client, CItem access, CancellationToken cancelToken)
		{
			using (_CheckedImpersonator(client, access))
			{
				return await base.GetPwdServerInfoAsync(client, access, cancelToken);
			}
		}

		protected override CItem GetPwdServerData(WebClient client, CItem access, string id, string usage)
		{
			using (_CheckedImpersonator(client, access))
			{
				return base.GetPwdServerData(client, access, id, usage);
			}
		}

		protected override async Task<CItem> GetPwdServerDataAsync(HttpClient client, CItem access, string id, string usage, CancellationToken cancelToken)
		{
			using (_CheckedImpersonator(client, access))
			{
				return await base.GetPwdServerDataAsync(client, access, id, usage, cancelToken);
			}
		}

		protected override WebClient _CreateAccessClient(CItem access)
		{
			// UseDefaultCredentials is set unconditionally. The WebClient overload of
			// _CheckedImpersonator keys on this flag, so synchronous calls try impersonation
			// whenever a user name is present.
			WebClient rc = base._CreateAccessClient(access);

			// need it anyways
			rc.UseDefaultCredentials = true;     //<= current win user executes

			// async impersonate only on request via options
			_DoAsyncImpersonate = opt_impersonate;

			return rc;
		}

		/// <summary>
		/// The handler is configured before the base builds the client on it. _DoAsyncImpersonate
		/// becomes true only when the option is on and a trial impersonation succeeded.
		/// </summary>
		protected override HttpClient _CreateAccessClient(HttpClientHandler handler, CItem access)
		{
			// async impersonate only on request via options
			// scheme must be windows
			_DoAsyncImpersonate = opt_impersonate ? _CheckImpersonatedAccess(handler, access) : false;

			return base._CreateAccessClient(handler, access);
		}

		/// <summary>
		/// Returns an impersonator for the caller to dispose, or null. With no user name it falls
		/// back to the process identity. If impersonation throws, it switches the client to
		/// explicit credentials from the access item.
		/// </summary>
		private Impersonator _CheckedImpersonator(WebClient client, CItem access)
		{
			//no impersonation without username: DefaultCredentials will be used
			if (access == null || string.IsNullOrEmpty(access.UserName))
			{
				Log.Util.Warn("Access token empty: Using DefaultCredentials.");
				client.UseDefaultCredentials = true;

				return null;
			}

			// check impersonation if requested via options or UseDefaultCredentials
			if (client.UseDefaultCredentials)
			{
				try
				{
					// Index 0 is the user name and index 1 the domain, as _GetICredential also
					// reads them.
					var usrdom = StrHelper.GetWinUserDomain(access.UserName);

					return new Impersonator(usrdom[0], usrdom[1], access.Password, Impersonator.LogonType.Interactive);
				}
				catch (Exception ex)
				{
					Log.Util.Warn(ex, "Impersonation failed");
				}

				Log.Util.Warn("Retry with Credentials");

				//emergency: we have a username and should use it.
				client.UseDefaultCredentials = false;
				client.Credentials = _GetICredential(access);
			}

			return null;
		}

		/// <summary>
		/// Trial logon only: the impersonation is disposed at once, and true tells later async
		/// calls to impersonate per request. On failure the handler is left with explicit
		/// credentials instead.
		/// </summary>
		private bool _CheckImpersonatedAccess(HttpClientHandler handler, CItem access)
		{
			//no impersonation without username: DefaultCredentials will be used
			if (access == null || string.IsNullOrEmpty(access.UserName))
			{
				Log.Util.Warn("Access token empty: Using DefaultCredentials.");
				handler.UseDefaultCredentials = true;
				return false;
			}

			var usrdom = StrHelper.GetWinUserDomain(access.UserName);

			try
			{
				using (new Impersonator(usrdom[0], usrdom[1], access.Password, Impersonator.LogonType.Interactive))
				{
					//glimpse of impersonation only
					handler.UseDefaultCredentials = true;
				}

				return true;
			}
			catch (Exception ex)
			{
				Log.Util.Warn(ex, "Impersonation failed");
			}

			Log.Util.Warn("Retry with Credentials");

			//emergency: we have a username and should use it.
			handler.UseDefaultCredentials = false;
			handler.Credentials = _GetICredential(access);

			return false;
		}

		/// <summary>
		/// No credential fallback here, because the handler's credentials were already fixed by
		/// _CheckImpersonatedAccess when the client was created.
		/// </summary>
		private Impersonator _CheckedImpersonator(HttpClient client, CItem access)
		{
			//no impersonation without username: DefaultCredentials will be used
			if (access == null || string.IsNullOrEmpty(access.UserName))
			{
				return null;
			}

			// check impersonation if requested via options or UseDefaultCredentials
			if (!_DoAsyncImpersonate)
			{
				return null;
			}

			try
			{
				var usrdom = StrHelper.GetWinUserDomain(access.UserName);

				return new Impersonator(usrdom[0], usrdom[1], access.Password, Impersonator.LogonType.Interactive);
			}
			catch (Exception ex)
			{
				Log.Util.Warn(ex, "Impersonation failed");
			}

			return null;
		}

		private System.Net.NetworkCredential _GetICredential(CItem access)
		{
			string user = access.UserName;
			string domain = "";

			if (user.Contains(@"\"))
			{
				var usrdom = StrHelper.GetWinUserDomain(user);
				user = usrdom[0];
				domain = usrdom[1];
			}

			if (!string.IsNullOrEmpty(domain))
			{
				return new System.Net.NetworkCredential(user, access.Password, domain);
			}
			return new System.Net.NetworkCredential(user, access.Password);
		}

		#endregion Access
	}
}
