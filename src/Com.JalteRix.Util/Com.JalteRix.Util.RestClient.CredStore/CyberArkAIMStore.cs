using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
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
  ///	Password source store CyberArk AIM.
  ///</summary>
  public class CyberArkAIMStore : CredSrvStore {

    //	data private members.
    private string _DataUri = "";
    /// <summary>
    /// Set by both _CreateAccessClient overloads and read only by the HttpClient
    /// _CheckedImpersonator, so the most recently created client decides impersonation for async
    /// calls on this store.
    /// </summary>
    private bool _DoAsyncImpersonate = true;


    /// <summary>
    ///	Constructor specify base API uri (without controller) &amp; optional web instance name.
    ///</summary>
    /// <param name="baseuri">Base API uri: protocol + server + port.</param>
    /// <param name="webinstance">Web instance name, e.g. "AIMWebservice", default "AIMWebService".</param>
    /// <param name="timeout">Optional client timeout.</param>
    public CyberArkAIMStore(string baseuri, string webinstance = "", int timeout = 0) {
      _InitHttp(baseuri, timeout, /*lenient*/true);
      //	init default options.
      opt_impersonate = false;
      // Empty rather than null: _defaultpath and _decodeID call Trim() on these without a null
      // check, so they must never be set to null.
      opt_AppID = "";
      opt_defaultsafe = "";
      opt_defaultfolder = "";
      //	init CyberArk members.
      string webname = _NormalizeURISegment(webinstance, "AIMWebService");
      // Relative data path; every credential query goes to this value plus "Accounts".
      _DataUri = webname + "api/";
    }

    //	public properties.
    /// <summary>
    /// Impersonate credentials (if not default).
    /// </summary>
    public bool opt_impersonate { get; set; }
    /// <summary>
    /// Client application ID.
    /// </summary>
    public string opt_AppID { get; set; }
    /// <summary>
    /// Default safe name.
    /// </summary>
    public string opt_defaultsafe { get; set; }
    /// <summary>
    /// Default folder (within safe).
    /// </summary>
    public string opt_defaultfolder { get; set; }


    //	overridable methods.
    /// <summary>
    ///	Return a presentable store name.
    ///</summary>
    public override string DisplayName { get { return "CyberArk AIM (Central Credential Provider REST API)"; } }
    /// <summary>
    ///	Get extended store info.
    ///</summary>
    private string _PwdServerInfo { get { return string.Format("{0}: {1} {2} {3}", DisplayName, BaseUri, opt_AppID, _defaultpath); } }
    private string _GetPwdServerInfo(WebClient client, CItem access) {
      return this._PwdServerInfo;
    }
    /// <summary>
    /// No server request is made. Task.Run only wraps the cached string, and a token cancelled
    /// before start cancels the task.
    /// </summary>
    private Task<string> _GetPwdServerInfoAsync(HttpClient client, CItem access, CancellationToken cancelToken) {
      return Task.Run<string>(() => { return this._PwdServerInfo; }, cancelToken);
    }
    /// <summary>
    ///	Get default path element.
    ///</summary>
    private string _defaultpath {
      get {
        //	get trimmed members.
        string sfc = this.opt_defaultsafe.Trim().Trim('/', '\\').Trim(':');
        string fld = this.opt_defaultfolder.Trim().Trim('/', '\\').Replace('/', '\\');
        //	quick reject.
        if (string.IsNullOrEmpty(sfc) && string.IsNullOrEmpty(fld)) return "";
        if (!string.IsNullOrEmpty(sfc)) sfc += ":";
        if (!string.IsNullOrEmpty(fld)) fld += "\\";
        // Example: safe " S1: " and folder "/f1/f2/" give "S1:\f1\f2\". Safe alone gives "S1:\",
        // folder alone gives "\f1\f2\", and both empty give "".
        return sfc + @"\" + fld;
      }
    }
    /// <summary>
    ///	Parse input 'iddata' for 'safe:file-id'.
    ///</summary>
    private static string _extractSafe(string iddata, out string safe, string defaultsafe) {
      //	normalize defaultsafe.
      string dsf = defaultsafe.Trim().Trim('/', '\\').Trim(':').Trim();
      //	parse for embedded safe.
      int colpos = iddata.IndexOf(':');
      // Only the first colon splits. "S1:a:b" gives safe "S1" and "a:b". ":acct" gives an empty
      // safe, and the default is then not used.
      safe = (colpos < 0) ? dsf : iddata.Substring(0, colpos).Trim();
      return ((colpos < 0) ? iddata : iddata.Substring(colpos + 1).Trim());
    }
    private static string _getFolders(string folders, string defaultfolder) {
      string fld = folders.Trim().Trim('\\').Trim();
      // An empty or backslash-only folder part falls back to the already normalised default.
      if (string.IsNullOrEmpty(fld)) return defaultfolder;
      return fld;
    }
    /// <summary>
    ///	Parse input 'iddata' for file-id.
    ///</summary>
    private static string _extractFolders(string iddata, out string folder, string defaultfolder) {
      //	normalize defaultfolder.
      string dft = defaultfolder.Trim().Replace('/', '\\').Trim('\\').Trim();
      string idd = iddata.Replace('/', '\\');
      //	parse for embedded folders.
      int slapos = idd.LastIndexOf('\\');
      // After slashes become backslashes, the last backslash splits. "f1/f2/acct" gives folder
      // "f1\f2" and object "acct", and "\acct" gives the default folder.
      folder = ((slapos < 0) ? dft : _getFolders(idd.Substring(0, slapos), dft));
      return ((slapos < 0) ? iddata : idd.Substring(slapos + 1));
    }
    private static string _decodeID(string iddata, out string safe, out string folder, string defaultsafe, string defaultfolder) {
      // The safe is cut off first, so a colon anywhere marks the safe. "S1:f1\acct" gives safe
      // "S1", folder "f1" and object "acct".
      return _extractFolders(_extractSafe(iddata.Trim(), out safe, defaultsafe), out folder, defaultfolder).Trim();
    }


    /// <summary>
    ///	Convert parameters to AIM query.
    ///</summary>
    private UrlQuery _ToAIMQuery(string AppID, string id, string reason = "") {
      //	build AIM query.
      UrlQuery aimq = new UrlQuery();
      aimq.Add("AppID", AppID.Trim());
      //	get embedded safe.
      string sfc;
      string fld;
      string fid = _decodeID(id, out sfc, out fld, this.opt_defaultsafe, this.opt_defaultfolder);
      //	assure some valid folder.
      if (string.IsNullOrEmpty(sfc) && string.IsNullOrEmpty(fld)) {
        // With neither safe nor folder resolved, Folder=Root is sent so the query always names a
        // location.
        fld = "Root";
      }
      //	add safe &/ folder if defined.
      if (!string.IsNullOrEmpty(sfc)) aimq.Add("Safe", sfc);
      if (!string.IsNullOrEmpty(fld)) aimq.Add("Folder", fld);
      //	add file object.
      aimq.Add("Object", fid);
      //	if usage string defined.
      if (!string.IsNullOrEmpty(reason)) aimq.Add("Reason", reason);
      //	return built query.
      return aimq;
    }
    /// <summary>
    /// Property names mirror the fields of the Accounts response; renaming one leaves it unset.
    /// </summary>
    private class CY_GetPassword {
      public string Content { get; set; }
      public string UserName { get; set; }
      public string LogonDomain { get; set; }
      public string Address { get; set; }
      public string Safe { get; set; }
      public bool PasswordChangeInProcess { get; set; }
    }
    /// <summary>
    /// A bare user name is qualified. LogonDomain "CORP" and "svc" give "CORP\svc"; without a
    /// domain, Address "host1" gives "svc@host1". Names already holding "\" or "@" stay as they
    /// are. A null Content yields an empty password, not an error.
    /// </summary>
    private static CItem _FromAIMResult(string id, CY_GetPassword result) {
      //	get trimmed user.
      string usr = StrHelper.GetTrimmed(result.UserName, "");
      //	complete username.
      if (!string.IsNullOrEmpty(usr) && !usr.Contains("\\") && !usr.Contains("@")) {
        //	check logon domain.
        if (!string.IsNullOrEmpty(result.LogonDomain)) {
          //	prefix DOMAIN or domain-controller\
          usr = result.LogonDomain + @"\" + usr;
        }
        else if (!string.IsNullOrEmpty(result.Address)) {
          //	add suffix @address.
          usr = usr + "@" + result.Address;
        }
      }
      //	build password credentials.
      SecureString pwd = (result.Content == null) ? new SecureString() : DPUtils.StringToSecureString(result.Content);
      // The item keeps the caller's raw id, not the decoded object name.
      return new CItemSimple(id, usr, pwd);
    }
    private CItem _GetPwdServerData(WebClient client, CItem access, string id, string usage) {
      //	get query object.
      UrlQuery query = _ToAIMQuery(this.opt_AppID, id, usage);
      //	build query uri.
      string uri = query.AppendToUri(_DataUri + "Accounts");
      //	query CyberArk.
      var result = SimpleRestClient.GetRESTType<CY_GetPassword>(client, uri);
      // A missing response, an error flag and an empty body are all reported through _ThrowError
      // with the request uri.
      if (result == null || result.IsError || result.result == null) {
        _ThrowError(uri, result);
      }
      //	convert result.
      return _FromAIMResult(id, result.result);
    }
    private async Task<CItem> _GetPwdServerDataAsync(HttpClient client, CItem access, string id, string usage, CancellationToken cancelToken) {
      //	get query object.
      UrlQuery query = _ToAIMQuery(this.opt_AppID, id, usage);
      //	build query uri.
      string uri = query.AppendToUri(_DataUri + "Accounts");
      //	query CyberArk.
      var result = await SimpleRestClient.GetRESTTypeAsync<CY_GetPassword>(client, uri, cancelToken);
      if (result == null || result.IsError || result.result == null) {
        _ThrowError(uri, result);
      }
      //	convert result.
      return _FromAIMResult(id, result.result);
    }


    //	overridable methods (connect &amp; access).
    /// <summary>
    ///	Connect: no logon required, return copy of connect token.
    ///</summary>
    protected override CItem ConnectPwdServer(WebClient client, CItem connect) {
      // There is no logon step. Returning a copy keeps the access item separate from the caller's
      // connect item.
      return connect.Copy();
    }
    /// <summary>
    ///	Connect: no logon required, return copy of connect token.
    ///</summary>
    protected override Task<CItem> ConnectPwdServerAsync(HttpClient client, CItem connect, CancellationToken cancelToken) {
      return Task.Run<CItem>(() => { return connect.Copy(); }, cancelToken);
    }
    /// <summary>
    ///	Return info string on the password server (impersonated).
    ///</summary>
    protected override string GetPwdServerInfo(WebClient client, CItem access) {
      // _CheckedImpersonator may return null, which using accepts. When impersonation is active,
      // it ends when the call returns.
      using (_CheckedImpersonator(client, access)) {
        return _GetPwdServerInfo(client, access);
      }
    }
    /// <summary>
    ///	Return info string on the password server (impersonated).
    ///</summary>
    protected override async Task<string> GetPwdServerInfoAsync(HttpClient client, CItem access, CancellationToken cancelToken) {
      using (_CheckedImpersonator(client, access)) {
        // The impersonator stays undisposed until the awaited call has finished.
        return await _GetPwdServerInfoAsync(client, access, cancelToken);
      }
    }
    /// <summary>
    ///	Get credential data (impersonated).
    ///</summary>
    protected override CItem GetPwdServerData(WebClient client, CItem access, string id, string usage) {
      using (_CheckedImpersonator(client, access)) {
        return _GetPwdServerData(client, access, id, usage);
      }
    }
    /// <summary>
    ///	Get credential data (impersonated).
    ///</summary>
    protected override async Task<CItem> GetPwdServerDataAsync(HttpClient client, CItem access, string id, string usage, CancellationToken cancelToken) {
      using (_CheckedImpersonator(client, access)) {
        return await _GetPwdServerDataAsync(client, access, id, usage, cancelToken);
      }
    }


    //	internal methods.
    /// <summary>
    ///	Create truly access-level client (non-admin) - web client.
    ///</summary>
    protected override WebClient _CreateAccessClient(CItem access) {
      //	prepare to use inherited behavior.
      var pwdsrv = base._CreateAccessClient(access);
      //	from now use default credentials.
      pwdsrv.UseDefaultCredentials = true;
      // Only records whether to impersonate. Unlike the HttpClient overload, credentials are not
      // verified here.
      this._DoAsyncImpersonate = opt_impersonate && access != null && !string.IsNullOrEmpty(access.UserName);
      return pwdsrv;
    }
    /// <summary>
    ///	Create truly access-level client (non-admin) - http client.
    ///</summary>
    protected override HttpClient _CreateAccessClient(HttpClientHandler handler, CItem access) {
      //	check credentials access (impersonation possible).
      if (opt_impersonate && access != null && !string.IsNullOrEmpty(access.UserName)) {
        // A trial logon decides, once per client, whether later async calls impersonate.
        this._DoAsyncImpersonate = this._CheckImpersonatedAccess(handler, access);
      }
      else {
        this._DoAsyncImpersonate = false;
      }
      //	prepare to use inherited behavior.
      var pwdsrv = base._CreateAccessClient(handler, access);
      return pwdsrv;
    }
    /// <summary>
    /// Setup for default credential impersonation &amp; check success.
    /// </summary>
    private Impersonator _CheckedImpersonator(WebClient client, CItem access) {
      //	quick reject.
      if (access == null || string.IsNullOrEmpty(access.UserName)) {
        Log.Util.Warn("Access token empty: Using DefaultCredentials.");
        client.UseDefaultCredentials = true;
        return null;
      }
      //	impersonate user.
      if (client.UseDefaultCredentials) {
        try {
          string[] usr = StrHelper.GetWinUserDomain(access.UserName);
          // Ownership passes to the caller's using, which ends the impersonation.
          return new Impersonator(usr[0], usr[1], access.Password, Impersonator.LogonType.NetworkCleartext);
        }
        catch (Exception ex) {
          Log.Util.Warn(ex, "Impersonation failed");
        }
        //	alternative: impersonation probably failed. 
        //	DefaultCredentials will not save us, so retry with credentials.
        Log.Util.Warn("Retry with Credentials");
        // Explicit credentials are only sent once UseDefaultCredentials is false.
        client.UseDefaultCredentials = false;
        client.Credentials = this._GetICredential(access);
      }
      return null;
    }
    private bool _CheckImpersonatedAccess(HttpClientHandler handler, CItem access) {
      //	quick reject.
      if (access == null || string.IsNullOrEmpty(access.UserName)) {
        Log.Util.Warn("Access token empty: Using DefaultCredentials.");
        handler.UseDefaultCredentials = true;
        return false;
      }
      //	impersonate user (try to verify credentials).
      string[] usr = StrHelper.GetWinUserDomain(access.UserName);
      try {
        // The trial logon is disposed at once, and UseDefaultCredentials is set only if it
        // succeeded.
        using (var imp = new Impersonator(usr[0], usr[1], access.Password, Impersonator.LogonType.NetworkCleartext)) {
          handler.UseDefaultCredentials = true;
        }
        return true;
      }
      catch (Exception ex) {
        Log.Util.Warn(ex, "Impersonation failed");
      }
      //	impersonation probably failed. DefaultCredentials will not save us, so retry with credentials.
      Log.Util.Warn("Retry with Credentials");
      // Returns false, so per-call impersonation stays off for this handler.
      handler.UseDefaultCredentials = false;
      handler.Credentials = this._GetICredential(access);
      return false;
    }
    private Impersonator _CheckedImpersonator(HttpClient client, CItem access) {
      //	quick reject.
      if (access == null || string.IsNullOrEmpty(access.UserName)) {
        return null;
      }
      //	true for impersonated access.
      if (!this._DoAsyncImpersonate) {
        return null;
      }
      try {
        //	impersonate user (already verified credentials).
        string[] usr = StrHelper.GetWinUserDomain(access.UserName);
        var imp = new Impersonator(usr[0], usr[1], access.Password, Impersonator.LogonType.NetworkCleartext);
        return imp;
      }
      catch (Exception ex) {
        Log.Util.Warn(ex, "Impersonation failed");
      }
      // Failure is only logged. The call then runs without impersonation under default
      // credentials.
      return null;
    }
    /// <summary>
    ///	Get network credentials from access token.
    ///</summary>
    private NetworkCredential _GetICredential(CItem access) {
      // Callers pass only access items with a user name. A name without "\", such as "svc@host1",
      // is sent whole with no domain; otherwise element 0 is the user and element 1 the domain.
      string usr = access.UserName;
      string dom = "";
      //	replace domain
      if (usr.Contains(@"\")) {
        string[] udArray = StrHelper.GetWinUserDomain(usr);
        usr = udArray[0];
        dom = udArray[1];
      }
      if (!string.IsNullOrEmpty(dom)) return new NetworkCredential(usr, access.Password, dom);
      return new NetworkCredential(usr, access.Password);
    }


  }
}
