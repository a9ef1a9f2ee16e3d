using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;
using static Com.JalteRix.Util.RestClient.RestClientAdds;
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Com.JalteRix.Util.RestClient.CredStore {

  /// <summary>
  ///	Password source store Pleasant Password Server.
  ///</summary>
  public class PleasantStore : CredSrvStore {

    //	init definitions.
    private string _AuthUri = "";
    /// <summary>
    /// Both paths begin with "/" and are the same for every instance.
    /// </summary>
    private string _DataUri = "";

    //	public options.
    /// <summary>
    /// Flag, revision control: ask to force comment on password view.
    /// </summary>
    public bool opt_force_comment { get; set; }
    /// <summary>
    /// Flag, use V5.1 and newer: Always get user.
    /// </summary>
    public bool opt_get_user { get; set; }


    /// <summary>
    ///	Constructor specify base API uri (without controller) &amp; optional web instance name.
    ///</summary>
    /// <param name="baseuri">Base API uri: protocol + server + port.</param>
    /// <param name="webinstance">Web instance name (not used).</param>
    /// <param name="timeout">Optional client timeout.</param>
    public PleasantStore(string baseuri, string webinstance = "", int timeout = 0) {
      // The lenient flag is false here, whereas CyberArkAIMStore passes true.
      _InitHttp(baseuri, timeout, /*lenient*/false);
      // webinstance has no effect, because _MyInit sets fixed paths.
      _MyInit(webinstance);
    }


    //	public methods.
    /// <summary>
    ///	Get store name.
    ///</summary>
    public override string DisplayName { get { return "Pleasant Password Server"; } }


    //	overridable methods (to connect &amp; disconnect).
    private void _MyInit(string webinstance) {
      //	build connect &amp; disconnect APIs.
      //	modern OAuth2 logon:
      _AuthUri = @"/OAuth2/Token";
      //	data API:
      _DataUri = @"/api/v4/rest/";
    }
    /// <summary>
    ///	Connect using OAuth2/Token.
    ///</summary>
    /// <param name="client">Will contain connection on exit.</param>
    /// <param name="connect">Connect token.</param>
    /// <returns>Authorization token or null (for none).</returns>
    protected override CItem ConnectPwdServer(WebClient client, CItem connect) {
      // _CreateAccessClient later puts the returned token on the request header.
      return this._OAuth2Logon(client, _AuthUri, connect);
    }
    /// <summary>
    ///	Connect using OAuth2/Token.
    ///</summary>
    /// <param name="client">Will contain connection on exit.</param>
    /// <param name="connect">Connect token.</param>
    /// <returns>Authorization token or null (for none).</returns>
    protected override Task<CItem> ConnectPwdServerAsync(HttpClient client, CItem connect, CancellationToken cancelToken) {
      return this._OAuth2LogonAsync(client, _AuthUri, connect, cancelToken);
    }
    /// <summary>
    ///	Create truly access-level client (non-admin).
    ///</summary>
    protected override System.Net.WebClient _CreateAccessClient(CItem access) {
      //	assert we have an access token.
      if (access == null) {
        // Every data call needs the OAuth2 token on the header, so a null access item is rejected
        // up front.
        throw new ArgumentNullException("access", "Access token required!");
      }
      //	prepare to use inherited behavior.
      var pwdsrv = base._CreateAccessClient(access);
      //	put token on access header.
      CredSrvStore._SetAuthToken(pwdsrv, access);
      return pwdsrv;
    }
    /// <summary>
    ///	Create truly access-level client (non-admin).
    ///</summary>
    protected override System.Net.Http.HttpClient _CreateAccessClient(HttpClientHandler handler, CItem access) {
      //	assert we have an access token.
      if (access == null) {
        throw new ArgumentNullException("access", "Access token required!");
      }
      //	prepare to use inherited behavior.
      var pwdsrv = base._CreateAccessClient(handler, access);
      //	put token on access header.
      CredSrvStore._SetAuthToken(pwdsrv, access);
      return pwdsrv;
    }


    //	overridable methods (to access password data).
    private class PL_AboutServer {
      /// <summary>
      /// Only ServerVersion, OsVersion and NetVersion appear in the info string.
      /// </summary>
      public string ServerVersion { get; set; }
      public string NetVersion { get; set; }
      public string OsVersion { get; set; }
      public string PortSettings { get; set; }
      public string DnsInformation { get; set; }
      public string Ping { get; set; }
    }
    /// <summary>
    ///	Return a useful info string on the password server.
    ///</summary>
    /// <param name="client">An open client.</param>
    /// <param name="access">Access token to connect.</param>
    /// <returns>A useful info string.</returns>
    protected override string GetPwdServerInfo(WebClient client, CItem access) {
      //	build query path /api/v4/rest/about
      string uri = _DataUri + "about";
      // Resolves to "/api/v4/rest/about".
      var ans = SimpleRestClient.GetRESTType<PL_AboutServer>(client, uri);
      if (ans == null || ans.IsError || ans.result == null) {
        _ThrowError(uri, ans);
      }
      //	format &amp; return.
      return string.Format("{0} v{1} on {2} ({3}) ({4})", DisplayName, ans.result.ServerVersion, ans.result.OsVersion, ans.result.NetVersion, this.BaseUri);
    }
    /// <summary>
    ///	Return a useful info string on the password server.
    ///</summary>
    /// <param name="client">An open client.</param>
    /// <param name="access">Access token to connect.</param>
    /// <returns>A useful info string.</returns>
    protected override async Task<string> GetPwdServerInfoAsync(HttpClient client, CItem access, CancellationToken cancelToken) {
      //	build query path /api/v4/rest/about
      string uri = _DataUri + "about";
      var ans = await SimpleRestClient.GetRESTTypeAsync<PL_AboutServer>(client, uri, cancelToken);
      if (ans == null || ans.IsError || ans.result == null) {
        _ThrowError(uri, ans);
      }
      //	format &amp; return.
      return string.Format("{0} v{1} on {2} ({3}) ({4})", DisplayName, ans.result.ServerVersion, ans.result.OsVersion, ans.result.NetVersion, this.BaseUri);
    }


    /// <summary>
    /// Only Username and CommentPrompts are read from this response.
    /// </summary>
    private class PL_Credential {
      public string Id { get; set; }
      public string Name { get; set; }
      public string Password { get; set; }
      public string Username { get; set; }
      public string GroupId { get; set; }
      public PL_SCommentPrompt CommentPrompts { get; set; }
    }
    private class PL_SCommentPrompt {
      public bool AskForCommentOnViewPassword { get; set; }
    }
    /// <summary>
    ///	Get credential data from Password Vault Manager.
    ///</summary>
    /// <param name="client">Pre-initialized client.</param>
    /// <param name="access">Access token or null.</param>
    /// <param name="id">Query identifier.</param>
    /// <param name="usage">Usage string, e.g. "batch:job".</param>
    /// <returns>Credential item.</returns>
    protected override CItem GetPwdServerData(WebClient client, CItem access, string id, string usage) {
      //	define prelim. resources.
      string uri = _DataUri + "credential/" + id;
      // Stays empty unless opt_get_user is set, in which case the returned item carries no user
      // name otherwise.
      string user = "";
      // Without opt_get_user the server's comment requirement is never read, and only
      // opt_force_comment selects the POST path.
      bool comment = false;
      //	check optional flag 'opt_get_user'.
      if (this.opt_get_user) {
        //	query data API for user name - may fail on server version &lt; V5.1
        var getter = SimpleRestClient.GetRESTType<PL_Credential>(client, uri);
        //	check for error.
        if (getter == null || getter.IsError || getter.result == null) {
          _ThrowError(uri, getter);
        }
        //	get props.
        user = getter.result.Username;
        // Missing CommentPrompts keeps the POST path off unless it is forced.
        comment = (getter.result.CommentPrompts != null) ? getter.result.CommentPrompts.AskForCommentOnViewPassword : comment;
      }
      //	check/get password; 
      string uri2 = uri + "/password";
      CItem pwdres = null;    // return value.
      // The usage string is sent as the view comment and may be empty.
      if (comment || this.opt_force_comment) {
        //	pwd fetch w.comment: POST (comment) into "api/v4/rest/credential/65/password"
        PL_PwdPost post = new PL_PwdPost { Comment = usage };
        var ansp = SimpleRestClient.PostRESTType<string, PL_PwdPost>(client, uri2, post);
        //	error result: fail.
        if (ansp == null || ansp.IsError || ansp.result == null || string.IsNullOrEmpty(ansp.result)) {
          _ThrowError(uri2, ansp);
        }
        //	set result.
        pwdres = new CItemSimple(id, user, DPUtils.StringToSecureString(ansp.result));
      }
      else {
        //	simple password fetch: GET "api/v4/rest/credential/65/password"
        var ansg = SimpleRestClient.GetRESTType<string>(client, uri2);
        //	error result: fail.
        if (ansg == null || ansg.IsError || ansg.result == null || string.IsNullOrEmpty(ansg.result)) {
          _ThrowError(uri2, ansg);
        }
        //	set result.
        pwdres = new CItemSimple(id, user, DPUtils.StringToSecureString(ansg.result));
      }
      // The item carries the caller's id as given and the user fetched above, if any.
      return pwdres;
    }
    /// <summary>
    ///	Get credential data from Password Vault Manager.
    ///</summary>
    /// <param name="client">Pre-initialized client.</param>
    /// <param name="access">Access token or null.</param>
    /// <param name="id">Query identifier.</param>
    /// <param name="usage">Usage string, e.g. "batch:job".</param>
    /// <returns>Credential item.</returns>
    protected override async Task<CItem> GetPwdServerDataAsync(HttpClient client, CItem access, string id, string usage, CancellationToken cancelToken) {
      //	define prelim. resources.
      string uri = _DataUri + "credential/" + id;
      // Same flow as GetPwdServerData; keep both in step.
      string user = "";
      bool comment = false;
      //	check optional flag 'opt_get_user'.
      if (this.opt_get_user) {
        //	query data API for user name - may fail on server version &lt; V5.1
        var getter = await SimpleRestClient.GetRESTTypeAsync<PL_Credential>(client, uri, cancelToken);
        //	check for error.
        if (getter == null || getter.IsError || getter.result == null) {
          _ThrowError(uri, getter);
        }
        //	get props.
        user = getter.result.Username;
        comment = (getter.result.CommentPrompts != null) ? getter.result.CommentPrompts.AskForCommentOnViewPassword : comment;
      }
      //	check/get password; 
      string uri2 = uri + "/password";
      CItem pwdres = null;    // return value.
      if (comment || this.opt_force_comment) {
        //	pwd fetch w.comment: POST (comment) into "api/v4/rest/credential/65/password"
        PL_PwdPost post = new PL_PwdPost { Comment = usage };
        var ansp = await SimpleRestClient.PostRESTTypeAsync<string, PL_PwdPost>(client, uri2, post, cancelToken);
        //	error result: fail.
        if (ansp == null || ansp.IsError || ansp.result == null || string.IsNullOrEmpty(ansp.result)) {
          _ThrowError(uri2, ansp);
        }
        //	set result.
        pwdres = new CItemSimple(id, user, DPUtils.StringToSecureString(ansp.result));
      }
      else {
        //	simple password fetch: GET "api/v4/rest/credential/65/password"
        var ansg = await SimpleRestClient.GetRESTTypeAsync<string>(client, uri2, cancelToken);
        //	error result: fail.
        if (ansg == null || ansg.IsError || ansg.result == null || string.IsNullOrEmpty(ansg.result)) {
          _ThrowError(uri2, ansg);
        }
        //	set result.
        pwdres = new CItemSimple(id, user, DPUtils.StringToSecureString(ansg.result));
      }
      return pwdres;
    }
    /// <summary>
    /// Comment object.
    /// </summary>
    private class PL_PwdPost {
      public string Comment { get; set; }
    }


  }
}
