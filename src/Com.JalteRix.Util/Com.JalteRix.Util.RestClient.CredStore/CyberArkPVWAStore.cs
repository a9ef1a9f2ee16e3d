using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;
using static Com.JalteRix.Util.RestClient.RestClientAdds;
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Com.JalteRix.Util.RestClient.CredStore {

  /// <summary>
  ///	Base-level store CyberArk PVWA.
  ///</summary>
  internal abstract class __Something__ : CredSrvStore {

    //	public options.
    /// <summary>
    /// Flag, disconnect (logoff).
    /// </summary>
    public bool opt_disconnect { get; set; }

    //	internal methods.
    private string _AuthUri = "";
    private string _DiscUri = "";
    /// <summary>
    /// Property names become the fields of the JSON logon body.
    /// </summary>
    private class CY_AuthRequest {
      public string username { get; set; }
      public string password { get; set; }
      public bool useRadiusAuthentication { get; set; }
      public int connectionNumber { get; set; }
    }
    private class CY_AuthResponse {
      public string CyberArkLogonResult { get; set; }
    }
    /// <summary>
    ///	Connnect session using POST to /Auth.
    ///	REM: This method only required for CyberArk PVWA-type web servers.
    ///</summary>
    /// <param name="client">Pre-initialized client.</param>
    /// <param name="connect">Connection token.</param>
    /// <returns>Authorization token.</returns>
    protected override CItem ConnectPwdServer(WebClient client, CItem connect) {
      //	assert connect valid.
      if (connect == null) {
        Log.Util.Error("access credentials missing");
        throw new ArgumentNullException("connect", "Access credentials required.");
      }
      //	prepare POST request.
      CY_AuthRequest req = new CY_AuthRequest();
      // Backslashes are removed, not split, so "CORP\svc" is sent as "CORPsvc".
      req.username = connect.UserName.Replace(@"\", "");
      // The password exists as a plain string in the request object for serialisation.
      req.password = DPUtils.SecureStringToString(connect.Password);
      req.useRadiusAuthentication = false;
      // Fixed values: standard non-RADIUS logon and connection number 1.
      req.connectionNumber = 1;
      //	POST authorization request.
      string uri = _AuthUri+"/Logon";
      var ans = SimpleRestClient.PostRESTType<CY_AuthResponse, CY_AuthRequest>(client, uri, req);
      //	check for error.
      if (ans == null || ans.IsError || ans.result == null || string.IsNullOrEmpty(ans.result.CyberArkLogonResult)) {
        // An empty logon token counts as failure, the same as an error response.
        _ThrowError(uri, ans);
      }
      //	return wrapped CyberArk auth token.
      return new CItemSimple(this.BaseUri, "Authorization", DPUtils.StringToSecureString(ans.result.CyberArkLogonResult));
    }
    /// <summary>
    ///	Connnect session using POST to /Auth.
    ///	REM: This method only required for CyberArk PVWA-type web servers.
    ///</summary>
    /// <param name="client">Pre-initialized client.</param>
    /// <param name="connect">Connection token.</param>
    /// <returns>Authorization token.</returns>
    protected override async Task<CItem> ConnectPwdServerAsync(HttpClient client, CItem connect, CancellationToken cancelToken) {
      //	assert connect valid.
      if (connect == null) {
        Log.Util.Error("access credentials missing");
        throw new ArgumentNullException("connect", "Access credentials required.");
      }
      //	prepare POST request.
      CY_AuthRequest req = new CY_AuthRequest();
      // Same request as the WebClient overload; keep both in step.
      req.username = connect.UserName.Replace(@"\", "");
      req.password = DPUtils.SecureStringToString(connect.Password);
      req.useRadiusAuthentication = false;
      req.connectionNumber = 1;
      //	POST authorization request.
      string uri = _AuthUri+"/Logon";
      var ans = await SimpleRestClient.PostRESTTypeAsync<CY_AuthResponse, CY_AuthRequest>(client, uri, req, cancelToken);
      //	check for error.
      if (ans == null || ans.IsError || ans.result == null || string.IsNullOrEmpty(ans.result.CyberArkLogonResult)) {
        _ThrowError(uri, ans);
      }
      //	return wrapped CyberArk auth token.
      return new CItemSimple(this.BaseUri, "Authorization", DPUtils.StringToSecureString(ans.result.CyberArkLogonResult));
    }
    /// <summary>
    ///	Create truly access-level client (non-admin).
    ///</summary>
    protected override System.Net.WebClient _CreateAccessClient(CItem access) {
      //	assert we have an access token.
      if (access == null) {
        // The token is written to the request header, so a missing access item fails here rather
        // than at the first request.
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
    /// <summary>
    ///	Logout - do POST to /Logoff.
    ///	REM: This method (optionally) required for CyberArk PVWA-type web servers.
    ///</summary>
    /// <param name="client">Pre-initialized client.</param>
    /// <param name="access">Access token.</param>
    protected override void DisconnectPwdServer(WebClient client, CItem access) {
      // Logoff is sent only with opt_disconnect. Its error is held back so that the base
      // disconnect always runs first.
      string pwderr = "";
      if (this.opt_disconnect) {
        //	"disconnect": POST empty body to PVWA Auth/Logoff
        SimpleRestClient.Empty_Body empty = new SimpleRestClient.Empty_Body();
        var res = SimpleRestClient.PostRESTType<string, SimpleRestClient.Empty_Body>(client, _DiscUri, empty);
        // Only an error result is recorded; a null response passes without error.
        pwderr = (res != null && res.IsError) ? res.errormsg : "";
      }
      //	inherited behavior.
      base.DisconnectPwdServer(client, access);
      //	inherited behavior executed - so fire error.
      if (!string.IsNullOrEmpty(pwderr)) {
        // Raised only after the base disconnect has completed.
        throw new Exception(pwderr);
      }
    }
    /// <summary>
    ///	Logout - do POST to /Logoff.
    ///	REM: This method (optionally) required for CyberArk PVWA-type web servers.
    ///</summary>
    /// <param name="client">Pre-initialized client.</param>
    /// <param name="access">Access token.</param>
    protected override void DisconnectPwdServer(HttpClient client, CItem access, CancellationToken cancelToken) {
      string pwderr = "";
      if (this.opt_disconnect) {
        //	"disconnect": POST empty body to PVWA Auth/Logoff
        SimpleRestClient.Empty_Body empty = new SimpleRestClient.Empty_Body();
        // This override is synchronous, so it blocks on the async POST.
        var res = SimpleRestClient.PostRESTTypeAsync<string, SimpleRestClient.Empty_Body>(client, _DiscUri, empty, cancelToken).GetAwaiter().GetResult();
        pwderr = (res != null && res.IsError) ? res.errormsg : "";
      }
      //	inherited behavior.
      base.DisconnectPwdServer(client, access, cancelToken);
      //	inherited behavior executed - so fire error.
      if (!string.IsNullOrEmpty(pwderr)) {
        throw new Exception(pwderr);
      }
    }


  }
}
