/*
 * StartedService builds the service the way its start does: test users in a users file, registry
 * keys as folders under the test root, INI settings for ports, CORS, authentication, start and ISE
 * mode, a library script, an add-on configuration holding the e-mail connector, and a test
 * licence. It then starts the service in process. ServiceTests shares that one instance through a
 * class fixture and calls the OData routes over HTTP with Basic authentication, so all tests see
 * each other's actions, targets and jobs. ServiceProgramTests instead starts the real programs on
 * a fresh root and checks start without a licence and stop on SIGTERM.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Service;
using Com.JalteRix.Util.RestClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ClientModel = Com.JalteRix.VSR.UI.ClientModel;
using Xunit;

namespace VSR.Tests
{
  // The service as its start composes it, started in process behind a licence that the test hands in, called over HTTP
  public sealed class StartedService : IDisposable
  {
    /// <summary>
    /// Passwords of the users written below. The connector's line carries no SID or groups.
    /// </summary>
    public const string Admin = "svcadmin", AdminPw = "admin-pw", Nobody = "svcnobody", NobodyPw = "nobody-pw", Connector = "svcconnector", ConnectorPw = "conn-pw";
    public const string OtherAdmin = "svcadmin2", OtherAdminPw = "admin2-pw";
    public const string TeamMember = "svcteam", TeamMemberPw = "team-pw", TeamMemberSid = "S-1-5-21-7-1004";
    public const string AllowedOrigin = "http://allowed.example";
    public readonly ScriptRunnerService Service = new ScriptRunnerService();
    public readonly AppEnv Env = TestEnv.ServiceEnv("http");
    /// <summary>
    /// Separate free ports for the REST host and for the STS.
    /// </summary>
    public readonly int Port = MailServers.FreePort(), StsPort = MailServers.FreePort();

    public StartedService()
    {
      // Each line is name:password:SID:group SIDs. Admin and OtherAdmin carry a group SID that
      // Nobody and TeamMember lack.
      File.AppendAllLines(Path.Combine(TestEnv.WindowsRoot, "users"), new[] {
        $"{Admin}:{AdminPw}:S-1-5-21-7-1001:S-1-5-32-544,S-1-5-32-545", $"{Nobody}:{NobodyPw}:S-1-5-21-7-1002:S-1-5-32-545", $"{Connector}:{ConnectorPw}",
        $"{OtherAdmin}:{OtherAdminPw}:S-1-5-21-7-1003:S-1-5-32-544,S-1-5-32-545", $"{TeamMember}:{TeamMemberPw}:{TeamMemberSid}:S-1-5-32-545" });
      var ini = Env.INI;
      foreach (var section in new[] { "sts", "startasr" })
        Directory.CreateDirectory(Path.Combine(TestEnv.WindowsRoot, "registry", "HKEY_LOCAL_MACHINE", "software", "vsr-http", section));
      ini.SetLong(AppStrings.INI.General.Section, AppStrings.INI.General.IPPort, Port);
      ini.SetString(AppStrings.INI.General.Section, AppStrings.INI.General.CorsOrigins, AllowedOrigin);
      ini.SetLong(AppStrings.INI.STS.Section, AppStrings.INI.STS.LocalPort, StsPort);
      ini.SetString(AppStrings.INI.STS.Section, AppStrings.INI.STS.AuthMode, AppStrings.RBAC.AuthModeWINX);
      // ForceHttp lets Call reach the STS port over plain http.
      ini.SetBool(AppStrings.INI.STS.Section, AppStrings.INI.STS.ForceHttp, true);
      ini.SetBool(AppStrings.INI.StartASR.Section, AppStrings.INI.StartASR.Enabled, true);
      // ISE mode with the _DEV_ tag on, which the check-out test relies on.
      ini.SetLong(AppStrings.INI.General.Section, AppStrings.INI.General.ISEMode, AppStrings.INI.General.ISEDEVTagON);
      Directory.CreateDirectory(Env.GetScriptMgrFolder());
      // The library script most tests create their actions from.
      File.WriteAllText(Path.Combine(Env.GetScriptMgrFolder(), "Greet.ps1"), "param([string]$Name)\n\"Hello $Name\"\n");
      // the e-mail connector as the PowerShell module configures it: in the add-on configuration that the service applies at its start
      var addon = new EntityContext(TestEnv.Model);
      bool isNew;
      // The connector is granted under its well-known ID, the ID the e-mail test looks up after
      // the service applies the add-on file.
      var eoc = addon.__GrantEntity<EmailOutConnect>(WellKnownIDs.ID_CONNECT_EOUT, out isNew);
      eoc.Host = "127.0.0.1"; eoc.Port = MailServers.Started.SmtpPort; eoc.UseTLS = false; eoc.Anonymous = true;
      eoc.UseCredAsSender = false; eoc.Sender = MailServers.Address("sender"); eoc.CredUser = ""; eoc.Active = true;
      EntityXMLHandler.SaveEntityXML(addon, new EntityXMLFileStreamProvider(), Env.GetEntityXMLAddonPath());
      // The licence is installed before Start; the statistics test later reads its user limit of
      // 10.
      TestLicCode.Install(true);
      Service.Start(Env);
    }

    public void Dispose()
    {
      Service.Stop();
      Com.JalteRix.VSR.BE.License.LicenseOperations.Reset = true;
    }
  }

  /// <summary>
  /// MailServers is supplied by the collection and StartedService by the class fixture. Because the
  /// service is shared, the tests assert on names and relative counts rather than on fixed totals.
  /// </summary>
  [Collection("Service")]
  public class ServiceTests : IClassFixture<StartedService>
  {
    readonly StartedService _svc;

    readonly MailServers _mail;

    public ServiceTests(StartedService svc, MailServers mail)
    {
      _svc = svc;
      _mail = mail;
    }

    /// <summary>
    /// Targets the STS port when sts is set, otherwise the REST port. A null user sends no
    /// Authorization header. The body goes out as JSON built with JObject.FromObject.
    /// </summary>
    HttpResponseMessage Call(HttpMethod method, string path, object body = null, string user = StartedService.Admin, string password = StartedService.AdminPw, bool sts = false)
    {
      using (var client = new HttpClient())
      {
        var request = new HttpRequestMessage(method, $"http://localhost:{(sts ? _svc.StsPort : _svc.Port)}/{AppStrings.ODataRoute}/{path}");
        if (user != null)
          request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
        if (body != null)
          request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
        var response = client.SendAsync(request).Result;
        // The content is buffered before the client is disposed, so callers can still read it
        // afterwards.
        response.Content.LoadIntoBufferAsync().Wait();
        return response;
      }
    }

    /// <summary>
    /// On failure the assertion message carries the method, path, status code and body. An empty
    /// body returns null.
    /// </summary>
    JToken Ok(HttpMethod method, string path, object body = null, string user = StartedService.Admin, string password = StartedService.AdminPw, bool sts = false)
    {
      var response = Call(method, path, body, user, password, sts);
      string text = response.Content.ReadAsStringAsync().Result;
      Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
      return text.Length == 0 ? null : JToken.Parse(text);
    }

    JToken Get(string path) { return Ok(HttpMethod.Get, path); }
    JToken Post(string path, object body) { return Ok(HttpMethod.Post, path, body); }

    HttpStatusCode Status(HttpMethod method, string path, object body = null, string user = StartedService.Admin, string password = StartedService.AdminPw, bool sts = false)
    {
      return Call(method, path, body, user, password, sts).StatusCode;
    }

    long CreateAction(string title, string script)
    {
      // Single fails if no script, or more than one, has that display name.
      long scriptId = (long)Get("PSScript")["value"].Single(s => (string)s["DisplayName"] == script)["ID"];
      return (long)Post("ActionContextItem/Default.CreateAction", new { Title = title, OwnerID = 0L, Comment = "", ScriptID = scriptId, IDLIST_Tags = "" })["value"][0]["ID"];
    }

    JToken Finished(long job)
    {
      JToken jc = null;
      // Polls for up to 60 seconds until the job is no longer running and has a nonzero RT_DBID.
      // The lambda stores each response in jc, so the last one is returned.
      Assert.True(SpinWait.SpinUntil(() => !(bool)(jc = Get($"JobControl({job})"))["Running"] && (long)jc["RT_DBID"] != 0, 60000), "job did not finish");
      return jc;
    }

    [Fact]
    public void TheModelAndTheStatisticsAnswerTheSignedInAdmin()
    {
      var metadata = Call(HttpMethod.Get, "$metadata").Content.ReadAsStringAsync().Result;
      Assert.Contains("<EntitySet Name=\"TargetItem\"", metadata);
      Assert.Contains("<Action Name=\"ReloadScriptLibrary\"", metadata);
      var stats = Get("AppStats")["value"].Single();
      Assert.Contains("\\" + StartedService.Admin, (string)stats["RT_DynCurrentUser"]);
      // The signed-in administrator gets role ID -1.
      Assert.Equal(-1, (long)stats["RT_DynCurrentUserRoleID"]);
      Assert.Equal(10, (long)Get("LicInfo")["value"].Single()["UserLimit"]);
    }

    [Fact]
    public void CallersWithoutRoleOrPasswordAndForeignOriginsAreRefused()
    {
      // A valid user without a role gets 403, while a wrong password or a missing header gets 401.
      Assert.Equal(HttpStatusCode.Forbidden, Status(HttpMethod.Get, "AppStats", user: StartedService.Nobody, password: StartedService.NobodyPw));
      Assert.Equal(HttpStatusCode.Unauthorized, Status(HttpMethod.Get, "AppStats", password: "wrong"));
      Assert.Equal(HttpStatusCode.Unauthorized, Status(HttpMethod.Get, "AppStats", user: null));

      using (var client = new HttpClient())
      {
        // CORS preflight: only the configured origin gets a success and an Allow-Origin header.
        foreach (var origin in new[] { StartedService.AllowedOrigin, "http://other.example" })
        {
          var preflight = new HttpRequestMessage(HttpMethod.Options, $"http://localhost:{_svc.Port}/{AppStrings.ODataRoute}/AppStats");
          preflight.Headers.Add("Origin", origin);
          preflight.Headers.Add("Access-Control-Request-Method", "GET");
          var response = client.SendAsync(preflight).Result;
          bool allowed = origin == StartedService.AllowedOrigin;
          Assert.Equal(allowed, response.IsSuccessStatusCode);
          Assert.Equal(allowed, response.Headers.Contains("Access-Control-Allow-Origin"));
        }
      }
    }

    long StartAction(long action, string targets = "")
    {
      // No targets, credential or parameters are passed, so exactly one job is expected back.
      var jobs = Post($"ActionContextItem({action})/Default.StartAction", new
      {
        IDLIST_Targets = targets, CredID = 0L, PreferMyUserCredential = false, PSAuth = "Default", Verbose = false, ReportWidthLarge = false,
        ReportSizeLarge = false, TimeoutSecs = 0, ScriptParameters = new long[0], Values = new string[0], Options = new string[0], RunFlags = new int[0]
      });
      return (long)jobs["value"].Single()["ID"];
    }

    [Fact]
    public void AnActionOfALibraryScriptIsCreatedStartedAndItsReportRead()
    {
      long action = CreateAction("Greet via HTTP", "Greet.ps1");
      Ok(new HttpMethod("PATCH"), $"ActionContext({action})", new { Comment = "patched", Schedule = "3;0;1,2,3,4,5,6,7;;", IsScheduled = true });
      var patched = Get($"ActionContextItem({action})");
      Assert.Equal("patched", (string)patched["Comment"]);
      // RT_ScheduledNext comes back as UTC and is converted to local time before the hour is
      // compared.
      Assert.Equal(3, ((DateTime)patched["RT_ScheduledNext"]).ToLocalTime().Hour);
      var job = Finished(StartAction(action));
      Assert.Contains("Hello", (string)job["OutReportString"]);
    }

    // StartAction runs a copy of the action: its job belongs to the action, which counts the start and lends its stored values
    [Fact]
    public void AStartedActionRunsWithItsStoredValuesCountsAndIsCancelledThroughTheAction()
    {
      File.WriteAllText(Path.Combine(_svc.Env.GetScriptMgrFolder(), "Lines.ps1"),
        "param([Parameter(Mandatory)][string]$Name,[int]$Count=2)\nforeach ($i in 1..$Count) { \"Hello $Name line $i of $Count\"; Start-Sleep -Seconds 20 }\n");
      // Reloaded so that the new file becomes a PSScript the action can use.
      Post("ScriptRef/Default.ReloadScriptLibrary", new { });
      long action = CreateAction("Lines", "Lines.ps1");
      // Returns the script's parameter entities; their IDs map the names below to ChangeAction's
      // ID array. That array and the value, hide, hint and reference arrays are matched by index.
      var parameters = Post($"ActionContextItem({action})/Default.GetOpenActionParams", new { ScriptParameters = new long[0], Values = new string[0] })["value"];
      Post($"ActionContextItem({action})/Default.ChangeAction", new
      {
        ScriptParameters = new[] { "Name", "Count" }.Select(n => (long)parameters.Single(p => (string)p["Name"] == n)["ID"]),
        Values = new[] { "DefaultName", "3" }, Hides = new[] { false, false }, TypeHints = new[] { "", "" }, InputRefs = new[] { "", "" }
      });
      // Read before the start, because earlier tests may already have started actions.
      int started = (int)Get($"ActionContextItem({action})")["StartedCount"];
      long job = StartAction(action);
      Assert.Equal(started + 1, (int)Get($"ActionContextItem({action})")["StartedCount"]);
      Assert.Contains(Post("JobControl/Default.GetMyReports", new { ActionID = action })["value"], j => (long)j["ID"] == job);
      // Gives the script time to print its first line before the cancel.
      Thread.Sleep(3000);
      Assert.Contains(Post($"ActionContextItem({action})/Default.CancelAction", new { })["value"], j => (long)j["ID"] == job);
      var report = Finished(job);
      Assert.Contains("Execution cancelled", (string)report["OutErrorString"]);
      Assert.Contains("Hello DefaultName line 1 of 3", (string)report["OutReportString"]);
    }

    // the README's example of the client model (026), on the service's answers
    [Fact]
    public void TheClientModelReadsTheScriptsAndAJobsReport()
    {
      long id = (long)Finished(StartAction(CreateAction("Greet for the client", "Greet.ps1")))["ID"];
      ClientModel.Generated.Register(true);
      // A list arrives wrapped in an OData value envelope, while a single entity is read directly.
      var scripts = JsonConvert.DeserializeObject<SimpleRestClient.ODataWrapperV4<List<ClientModel.PSScript>>>(Call(HttpMethod.Get, "PSScript").Content.ReadAsStringAsync().Result).Value;
      Assert.Contains(scripts, s => s.DisplayName == "Greet.ps1" && s.ID > 0 && s.FilePath.EndsWith("Greet.ps1"));
      var job = JsonConvert.DeserializeObject<ClientModel.JobControl>(Call(HttpMethod.Get, $"JobControl({id})").Content.ReadAsStringAsync().Result);
      Assert.Equal(id, job.ID);
      Assert.Contains("Hello", job.OutReportString);
    }
    // the REST host as Startup configures it: $filter, $orderby and $top; an entity body answered at once; the statistics' counts
    [Fact]
    public void QueriesFilterOrderAndTopAndStatisticsCountTheConfiguration()
    {
      CreateAction("Query one", "Greet.ps1");
      CreateAction("Query two", "Greet.ps1");
      Assert.Equal("Query one", (string)Get("ActionContextItem?$filter=DisplayName eq 'Query one'")["value"].Single()["DisplayName"]);
      var top = Get("ActionContextItem?$filter=startswith(DisplayName,'Query')&$orderby=DisplayName desc&$top=1")["value"].Single();
      Assert.Equal("Query two", (string)top["DisplayName"]);
      Assert.Equal("Greet.ps1", (string)Get("PSScript?$filter=DisplayName eq 'Greet.ps1'")["value"].Single()["DisplayName"]);

      // Targets cannot be posted as plain entities; CreateTarget below is the way in.
      Assert.Equal(HttpStatusCode.BadRequest, Status(HttpMethod.Post, "TargetItem", new { DisplayName = "Posted" }));

      var stats = Get("AppStats")["value"].Single();
      // Compared with the current list lengths because other tests add actions and targets to the
      // shared service.
      Assert.Equal(Get("ActionContextItem")["value"].Count(), (int)stats["RT_NumActions"]);
      Assert.Equal(Get("TargetItem")["value"].Count(), (int)stats["RT_NumTargets"]);
      // The end-user limit differs from the licence's UserLimit of 10 read in the first test.
      Assert.Equal(5, (int)stats["RT_EndUserLimit"]);
    }

    [Fact]
    public void AnActionOnATargetContainerRunsOnItsTargets()
    {
      var container = Post("TargetItem/Default.CreateTargetContainer", new { DisplayName = "Both", OwnerID = 0L, Comment = "", TagNames = new string[0] })["value"].Single();
      long id = (long)container["ID"];
      var other = Post("TargetItem/Default.CreateTarget", new { DisplayName = "Second", OwnerID = 0L, ComputerName = "second", Comment = "", TagNames = new string[0] })["value"].Single();
      // The container holds the local execution target and the newly created one.
      Post($"TargetItem({id})/Default.ChangeContainerTargets", new { IDLIST_Targets = $"{WellKnownIDs.ID_TARGETITEM_LOCALEXECUTION},{(long)other["ID"]}" });
      Assert.Equal(2, ((string)Get($"TargetItem({id})")["RT_IDLIST_Targets"]).Split(',').Length);

      long action = CreateAction("Greet both", "Greet.ps1");
      Assert.Contains("(2 targets)", (string)Finished(StartAction(action, id.ToString()))["InTarget"]);
      // The one start on the two-target container lists three jobs for the action.
      Assert.Equal(3, Post("JobControl/Default.GetMyReports", new { ActionID = action })["value"].Count());
    }

    [Fact]
    public void TagsTargetsAndCredentialsAreCreatedOverTheirControllers()
    {
      var tag = Post("TagItem/Default.CreateTagItems", new { DisplayNames = new[] { "Web" } })["value"].Single();
      Assert.Equal("Web", (string)tag["DisplayName"]);
      var target = Post("TargetItem/Default.CreateTarget", new { DisplayName = "Web01", OwnerID = 0L, ComputerName = "web01", Comment = "", TagNames = new[] { "Web" } })["value"].Single();
      long id = (long)target["ID"];
      Assert.Equal("web01", (string)target["ComputerName"]);
      // The tag ID is compared as the string that IDLIST_Tags holds.
      Assert.Equal((string)tag["ID"], (string)target["IDLIST_Tags"]);
      // 70000 lies outside the TCP port range of 0 to 65535. The @odata.type names the derived
      // Target type so that Port is bound.
      Assert.Equal(HttpStatusCode.BadRequest, Status(new HttpMethod("PATCH"), $"TargetItem({id})", new JObject { ["@odata.type"] = "#Com.JalteRix.VSR.Base.ModelData.Target", ["Port"] = 70000 }));
      Assert.Empty(Post($"TargetItem({id})/Default.GetTargetUsedBy", new { })["value"]);

      var cred = Post("UserCredentials/Default.CreateUserCredentials", new { DisplayName = "Runner", OwnerID = 0L, Username = "runner", Domain = "DOM", CredManKey = "", RT_Password = "secret", RT_Tags = "" })["value"].Single();
      // An empty CredManKey is replaced by a generated key with this prefix.
      Assert.StartsWith("ASR0:", (string)cred["CredManKey"]);
      // The user name is read back with its domain prefixed.
      Assert.Equal(@"DOM\runner", (string)Get($"UserCredentials({(long)cred["ID"]})")["Username"]);
    }

    // ISEMode 1, as the add-on needs it: only scripts tagged _DEV_ are viewed and edited
    [Fact]
    public void AnUploadTaggedDevIsCheckedOutAndInWhileALibraryScriptIsNotEditable()
    {
      var builtIn = Get("TagItem")["value"].Where(t => (long)t["ID"] < 0).ToDictionary(t => (long)t["ID"], t => (string)t["DisplayName"]);
      // The built-in tags are the only ones with negative IDs.
      Assert.Equal(new Dictionary<long, string> { [-1] = "_DEV_", [-2] = "_LIB_", [-3] = "_UPLOAD_", [-4] = "_QUERY_" }, builtIn);
      string folder = _svc.Env.GetScriptMgrFolder();
      File.WriteAllText(Path.Combine(folder, "Added.ps1"), "'added'\n");
      var scripts = Post("ScriptRef/Default.ReloadScriptLibrary", new { })["value"];
      Assert.Contains(scripts, s => (string)s["DisplayName"] == "Added.ps1");
      long added = (long)Get("PSScript")["value"].Single(s => (string)s["DisplayName"] == "Added.ps1")["ID"];
      // Added.ps1 lacks the _DEV_ tag, so its content is refused in this ISE mode.
      var refused = Call(HttpMethod.Post, $"PSScript({added})/Default.GetScriptContent", new { Lock = false });
      Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
      Assert.Contains("not tagged _DEV_", refused.Content.ReadAsStringAsync().Result);

      var created = Post("PSScript/Default.CreateScript", new { Name = "Created.ps1", OwnerID = 0L, RT_Tags = "_UPLOAD_,_DEV_", ContentBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("'created'")) })["value"].Single();
      // The tag names map to -1 and -3, sorted as strings.
      Assert.Equal(new[] { "-1", "-3" }, ((string)created["IDLIST_Tags"]).Split(',').OrderBy(t => t));
      long id = (long)created["ID"];
      // Lock true checks the script out to the admin.
      var content = Post($"PSScript({id})/Default.GetScriptContent", new { Lock = true })["value"].Single();
      Assert.Equal("'created'", Encoding.UTF8.GetString(Convert.FromBase64String((string)content["Data"])));
      // an empty check-in releases only the caller's own check-out
      Assert.Equal(HttpStatusCode.Forbidden, Status(HttpMethod.Post, $"PSScript({id})/Default.SetScriptContent",
        new { ContentBase64 = "", Unlock = true, CIComment = "" }, StartedService.OtherAdmin, StartedService.OtherAdminPw));
      Post($"PSScript({id})/Default.SetScriptContent", new { ContentBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("'changed'\n")), Unlock = true, CIComment = "over HTTP" });
      Assert.Equal("'changed'\n", File.ReadAllText((string)created["FilePath"]));
      Assert.False((bool)Get($"PSScript({id})")["RT_Locked"]);
      Assert.Empty(Post($"ScriptRef({id})/Default.GetScriptJobControls", new { })["value"]);
    }

    [Fact]
    public void ASelectionListIsCreatedFilledAndRun()
    {
      // TagNames is a plain string here, unlike the arrays of the target controllers.
      long id = (long)Post("ISelection/Default.CreateSelection", new { Type = "SelectionList", DisplayName = "Colours", OwnerID = 0L, Comment = "", TagNames = "" })["value"].Single()["ID"];
      // Newline-separated keys, which RunSelection returns unchanged as its KeySet.
      Ok(new HttpMethod("PATCH"), $"SelectionList({id})", new { Keys = "red\ngreen" });
      var result = Post($"ISelection({id})/Default.RunSelection", new { Inputs = new string[0], Names = new string[0], Filter = "", Verbose = false })["value"].Single();
      Assert.Equal("red\ngreen", (string)result["KeySet"]);
    }

    [Fact]
    public void AWebServiceConnectorStartsANamedActionWithBasicAuthentication()
    {
      long action = CreateAction("Greet named", "Greet.ps1");
      // RoleID -2 with the web-service connector claim type. ActionIDs limits the account to this
      // one action.
      var account = Post("RoleAssignment/Default.CreateAccount", new
      {
        RoleID = -2L, DisplayName = "Connector", Scope = "ClaimsBased", Domain = "", ClaimName = StartedService.Connector,
        ClaimValue = StartedService.Connector, ClaimType = AppStrings.WebSvcConnectorClaim, ActionIDs = action.ToString()
      })["value"].Single();
      Assert.Equal(-2, (long)Get($"RoleAssignment({(long)account["ID"]})")["Role_ID"]);
      // Connector -2 is activated before the named start is called through the STS port.
      Ok(new HttpMethod("PATCH"), "WebSvcConnect(-2)", new { Active = true });
      Assert.Contains(Get("IConnectInstance")["value"], c => (long)c["ID"] == -2 && (bool)c["Active"]);

      var body = new { ActionName = "Greet named", TargetNames = new string[0], ParamNames = new[] { "Name" }, ParamValues = new[] { "Connector" }, Options = new string[0], RunFlags = new[] { 60 } };
      // The named start answers with the job itself, including its report, in one call.
      var job = Ok(HttpMethod.Post, "ActionContextItem/Default.StartASRNamedAction", body, StartedService.Connector, StartedService.ConnectorPw, sts: true)["value"].Single();
      Assert.Contains("Hello Connector", (string)job["OutReportString"]);
      // Basic authentication only where [AllowBasicAuth] allows it
      Assert.Equal(HttpStatusCode.Forbidden, Status(HttpMethod.Get, "AppStats", null, StartedService.Connector, StartedService.ConnectorPw, sts: true));
      Assert.Equal(HttpStatusCode.Unauthorized, Status(HttpMethod.Post, "ActionContextItem/Default.StartASRNamedAction", body, StartedService.Connector, "wrong", sts: true));
    }

    [Fact]
    public void ATeamMemberSeesTheAccountOfItsOwnTeamAndNotThatOfAnother()
    {
      // Each call creates a role -3 account whose claim is a primary SID. The team member sees
      // only the account whose SID matches its own.
      Func<string, string, long> team = (name, sid) => (long)Post("RoleAssignment/Default.CreateAccount", new
      {
        RoleID = -3L, DisplayName = name, Scope = "Local", Domain = "", ClaimName = name,
        ClaimValue = sid, ClaimType = AppStrings.RBAC.CLAIMTYPE_PRIMARYSID, ActionIDs = ""
      })["value"].Single()["ID"];
      long mine = team("Team Mine", StartedService.TeamMemberSid), other = team("Team Other", "S-1-5-21-7-1005");
      var seen = Ok(HttpMethod.Get, "RoleAssignment", null, StartedService.TeamMember, StartedService.TeamMemberPw)["value"].Select(a => (long)a["ID"]).ToList();
      Assert.Contains(mine, seen);
      Assert.DoesNotContain(other, seen);
    }

    [Fact]
    public void GlobalSettingsAnswerTheCallerAndTakeChangesOfTheAdmin()
    {
      // The single settings entry is named after the calling user.
      var settings = Get("GlobalSettings")["value"].Single();
      Assert.Contains(StartedService.Admin, (string)settings["DisplayName"]);
      Ok(new HttpMethod("PATCH"), $"GlobalSettings({(long)settings["ID"]})", new { SupportMailAddress = "help@example.test" });
      Assert.Equal("help@example.test", (string)Get("GlobalSettings")["value"].Single()["SupportMailAddress"]);
      // GETLICUSERS returns the licensed users as Base64 text that includes the admin.
      var users = Post("GlobalSettings/Default.SettingsControl", new { Command = "GETLICUSERS", Number = 0, Data = "" })["value"].Single();
      Assert.Contains(StartedService.Admin, Encoding.UTF8.GetString(Convert.FromBase64String((string)users["Data"])));
    }

    [Fact]
    public void TheEmailConnectorSendsItsTestMail()
    {
      // Active because the fixture wrote it into the add-on configuration.
      Assert.Contains(Get("IConnectSettings")["value"], c => (long)c["ID"] == WellKnownIDs.ID_CONNECT_EOUT && (bool)c["Active"]);
      Post("IConnectSettings/Default.EmailConnectorSend", new { To = MailServers.Address("bob"), Subject = "Connector test", BodyTEXT = "It works.", BodyHTML = "" });
      // The mail must reach bob's inbox on the local SMTP server that the fixture configured.
      Assert.Contains(_mail.Inbox("bob", 1), m => m.Subject == "Connector test" && m.TextBody.Contains("It works."));
    }
  }

  // the service as its users start it: dotnet ScriptRunnerService.dll, on the installed settings of a fresh machine
  public class ServiceProgramTests
  {
    /// <summary>
    /// A fresh root per instance, handed to the programs through VSR_WINDOWS_ROOT.
    /// </summary>
    readonly string _root = Path.Combine(TestEnv.WindowsRoot, "program-" + Guid.NewGuid().ToString("N"));

    Process Start(string program, params string[] args)
    {
      var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
      psi.ArgumentList.Add(ASRAdminTests.Program(program));
      foreach (var a in args) psi.ArgumentList.Add(a);
      psi.Environment["VSR_WINDOWS_ROOT"] = _root;
      return Process.Start(psi);
    }

    [Fact]
    public void TheProgramStartsWithoutLicenceAnswersAndStopsOnSigterm()
    {
      int port = MailServers.FreePort();
      var key = Path.Combine(_root, "registry", "HKEY_LOCAL_MACHINE", "software", "scriptrunner", "service", "general");
      Directory.CreateDirectory(key);
      // The general key's values as the service reads them, each stored as a type and value pair.
      File.WriteAllText(Path.Combine(key, "values.json"), new JObject { ["ProgramData"] = new JArray("String", Path.Combine(_root, "data")), ["IPPort"] = new JArray("String", port.ToString()) }.ToString());
      File.WriteAllText(Path.Combine(_root, "users"), "admin:admin-pw:S-1-5-21-8-1001:S-1-5-32-544\n");
      // The event log is installed first; its application log is checked at the end.
      using (var install = Start("ASRAdmin", "EVENTLOG", "-install"))
        install.WaitForExit();

      using (var service = Start("ScriptRunnerService"))
      {
        string line;
        // Reads until the service reports that it listens. A null line means output ended first,
        // which fails the next assertion.
        while ((line = service.StandardOutput.ReadLine()) != null && !line.Contains("listening on")) { }
        Assert.NotNull(line);
        using (var client = new HttpClient())
        {
          client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:admin-pw")));
          string url = $"http://localhost:{port}/{AppStrings.ODataRoute}/";
          var lic = client.GetAsync(url + "LicInfo").Result;
          Assert.Equal(HttpStatusCode.OK, lic.StatusCode);
          // Without a licence file, LicInfo still answers and reports the licence as expired.
          Assert.True((bool)JObject.Parse(lic.Content.ReadAsStringAsync().Result)["value"][0]["Expired"]);
          var stats = client.GetAsync(url + "AppStats").Result;
          // Other routes are refused with the missing licence file as the reason.
          Assert.Equal(HttpStatusCode.Forbidden, stats.StatusCode);
          Assert.Contains("License File does not exist", stats.Content.ReadAsStringAsync().Result);
        }
        // SIGTERM must make the service stop with exit code 0 within 30 seconds.
        using (var kill = Process.Start("kill", "-TERM " + service.Id))
          kill.WaitForExit();
        Assert.True(service.WaitForExit(30000));
        Assert.Equal(0, service.ExitCode);
      }
      // The entity repository is written on the way down, and the event log records both start and
      // shutdown.
      Assert.True(File.Exists(Path.Combine(_root, "data", "Service", "Settings", "Repos", "scrEntities.xml")));
      var events = File.ReadAllText(Path.Combine(_root, "eventlog", "application.log"));
      Assert.Contains($"startup successful, listening on http://+:{port}/", events);
      Assert.Contains("shutdown complete", events);
    }
  }
}
