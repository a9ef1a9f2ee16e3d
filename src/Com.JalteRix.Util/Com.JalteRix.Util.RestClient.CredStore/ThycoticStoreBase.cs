/*
 * Holds the request logic shared by the Thycotic Secret Server stores. Derived classes set
 * _DataUri and supply authenticated clients; this class builds REST URIs under that root, sends
 * them through SimpleRestClient and maps the JSON into private helper types. Each operation has a
 * WebClient and an HttpClient variant with the same URI, checks and result. A missing response, an
 * error response or an empty result is passed to _ThrowError together with the requested URI.
 */
using System;
using System.Net;
using System.Net.Http;

using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;

using Com.JalteRix.Util.Logging;

using Com.JalteRix.Util.Util;

using System.Threading.Tasks;
using System.Threading;


namespace Com.JalteRix.Util.RestClient.CredStore
{

	/// <summary>
	/// Manage Thycotic Secret Server passwords.
	/// </summary>
	public abstract class ThycoticStoreBase : CredSrvStore
	{
		/// <summary>
		/// This is the API root, and it ends in a separator. Each derived constructor sets it, and
		/// every request path is appended to it directly, e.g. api/v1/ + secrets/42.
		/// </summary>
		protected string _DataUri = "";

		protected override string GetPwdServerInfo(WebClient client, CItem access)
		{
			// take=2 keeps the returned page small, because only total, success and severity are
			// read from it.
			string URI = _DataUri + "secrets?take=2";
			var rsp = SimpleRestClient.GetRESTType<TY_AboutServer>(client, URI);
			if (rsp == null || rsp.IsError || rsp.result == null)
			{
				_ThrowError(URI, rsp);
			}

			if (rsp.result.success)
			{
				// Example: a total of 57 gives "Thycotic Secret Server - 57 secrets (BaseUri)",
				// using the derived DisplayName. When success is false, the server's severity text
				// replaces the count.
				return string.Format("{0} - {1} secrets ({2})", DisplayName, rsp.result.total, BaseUri);
			}
			return string.Format("{0} - {1} ({2})", DisplayName, rsp.result.severity, BaseUri);
		}

		protected override async Task<string> GetPwdServerInfoAsync(HttpClient client, CItem access, CancellationToken cancelToken)
		{
			string URI = _DataUri + "secrets?take=2";
			var rsp = await SimpleRestClient.GetRESTTypeAsync<TY_AboutServer>(client, URI, cancelToken);
			if (rsp == null || rsp.IsError || rsp.result == null)
			{
				_ThrowError(URI, rsp);
			}

			if (rsp.result.success)
			{
				return string.Format("{0} - {1} secrets ({2})", DisplayName, rsp.result.total, BaseUri);
			}
			return string.Format("{0} - {1} ({2})", DisplayName, rsp.result.severity, BaseUri);
		}


		private static CItemSimple _Extract(TY_Secret rsp)
		{
			string secid = rsp.id.ToString();

			string usr = "";
			string dom = "";
			string pwd = "";

			// Field names compare case-insensitively, and unmatched fields are ignored. The
			// isPassword flag is checked first, so a flagged field wins over its name. Later
			// matches overwrite earlier ones, and fields that are not found stay as empty strings.
			foreach (var item in rsp.items)
			{
				if (item.isPassword)
				{
					pwd = item.itemValue;
				}
				else if (item.fieldName.Equals("username", StringComparison.OrdinalIgnoreCase))
				{
					usr = item.itemValue;
				}
				else if (item.fieldName.Equals("password", StringComparison.OrdinalIgnoreCase))
				{
					pwd = item.itemValue;
				}
				else if (item.fieldName.Equals("domain", StringComparison.OrdinalIgnoreCase))
				{
					dom = item.itemValue;
				}
				else
				{
					string logon = item.itemValue;
				}
			}

			// GetWinUPN merges user and domain into one principal name. The secret's numeric id
			// becomes the item id, and the password is wrapped as a SecureString.
			string upn = StrHelper.GetWinUPN(usr, dom);

			return new CItemSimple(secid, upn, Windows.Crypto.DPUtils.StringToSecureString(pwd));
		}


		protected override CItem GetPwdServerData(WebClient client, CItem access, string id, string usage)
		{
			// The id is appended as given, e.g. id 42 requests secrets/42.
			string URI = _DataUri + "secrets/" + id;

			var rsp = SimpleRestClient.GetRESTType<TY_Secret>(client, URI);
			if (rsp == null || rsp.IsError || rsp.result == null)
			{
				_ThrowError(URI, rsp);
			}

			var name = rsp.result.name;

			return _Extract(rsp.result);
		}

		protected override async Task<CItem> GetPwdServerDataAsync(HttpClient client, CItem access, string id, string usage, CancellationToken cancelToken)
		{
			string URI = _DataUri + "secrets/" + id;

			var rsp = await SimpleRestClient.GetRESTTypeAsync<TY_Secret>(client, URI, cancelToken);
			if (rsp == null || rsp.IsError || rsp.result == null)
			{
				_ThrowError(URI, rsp);
			}

			var name = rsp.result.name;

			return _Extract(rsp.result);
		}


		////////////////////////////////////////////
		#region Internal JSON helper classes
		////////////////////////////////////////////

		// example: /api/v1/secrets?take=2
		private class TY_AboutServer
		{
			/// <summary>
			/// Property names follow the JSON member names of the paged listing shown in the
			/// example above.
			/// </summary>
			public int skip { get; set; }
			public int take { get; set; }
			public int total { get; set; }
			public int pageCount { get; set; }
			public int currentPage { get; set; }
			public int batchCount { get; set; }
			public int prevSkip { get; set; }
			public int nextSkip { get; set; }
			public bool hasPrev { get; set; }
			public bool hasNext { get; set; }
			public TY_SecretSummary[] records { get; set; }
			public bool success { get; set; }
			public string severity { get; set; }
		}

		private class TY_SecretSummary
		{
			public int id { get; set; }
			public string name { get; set; }
			public int secretTemplateId { get; set; }
			public string secretTemplateName { get; set; }
			public int folderId { get; set; }
			public int siteId { get; set; }
			public bool active { get; set; }
			public bool checkedOut { get; set; }
			public bool isRestricted { get; set; }
			public bool isOutOfSync { get; set; }
			public string outOfSyncReason { get; set; }
			public string lastHeartBeatStatus { get; set; }
			public string lastPasswordChangeAttempt { get; set; }
			public string[] responseCodes { get; set; }
		}

		/// <summary>
		/// Describes one field of a secret. fieldName, isPassword and itemValue decide how _Extract
		/// fills the credential.
		/// </summary>
		private class TY_RestSecretItem
		{
			public int itemId { get; set; }
			public string itemValue { get; set; }
			public int fieldId { get; set; }
			public string fieldName { get; set; }
			public string slug { get; set; }
			public string fieldDescription { get; set; }
			public bool isFile { get; set; }
			public bool isNotes { get; set; }
			public bool isPassword { get; set; }
		}

		/// <summary>
		/// Holds the full secret returned by secrets/{id}. Only id and items are used to build the
		/// credential.
		/// </summary>
		private class TY_Secret
		{
			public int id { get; set; }
			public string name { get; set; }
			public bool active { get; set; }
			public TY_RestSecretItem[] items { get; set; }
			public string[] responseCodes { get; set; }
		}

		#endregion Internal JSON helper classes


	}
}
