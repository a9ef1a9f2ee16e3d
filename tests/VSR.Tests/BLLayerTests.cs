/*
 * Drives BLLayer over a freshly started, licensed AppSystem built by AppSystemTests.Start. The
 * calls cover actions, targets, credentials, tags, scripts, settings, accounts, selections,
 * licence checks and connectors. The constructor prepares two requests: _admin carries the admin
 * role assignment and _plain an operator assignment. Calls made as _admin succeed, while refused
 * calls throw HttpResponseException, whose status code Refused returns for the asserts. Dispose
 * disposes the BLLayer before the systems it runs on and then sets the licence reset flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Http;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.ResourceMgr;
using Com.JalteRix.VSR.SCR.BLServices;
using Xunit;

namespace VSR.Tests
{
  // BLLayer over AppSystem as the service's start creates them, behind a licence that the test hands in
  [Collection("Service")]
  public class BLLayerTests : IDisposable
  {
    readonly MailServers _mail;
    readonly List<AppSystem> _systems = new List<AppSystem>();
    readonly AppSystem _sys;
    readonly BLLayer _bl;
    readonly RequestInfo _admin, _plain;

    static readonly Dictionary<string, string> Scripts = new Dictionary<string, string>
    {
      { "Greet.ps1", "param([string]$Name)\n\"Hello $Name\"\n$SRXEnv.ResultMessage = \"Greeted $Name\"\n" },
      { "Sleep.ps1", "param([int]$Seconds)\nStart-Sleep -Seconds $Seconds\n" },
    };

    public BLLayerTests(MailServers mail)
    {
      _mail = mail;
      // A new GUID in the name gives each test its own settings, folders and script library.
      _sys = AppSystemTests.Start("bl-" + Guid.NewGuid().ToString("N"), true, Scripts, _systems);
      _bl = new BLLayer(_sys);
      var ctx = _sys.SystemEntityContext;
      bool isNew;
      // The admin assignment is granted under its well-known ID and given the admin role. The
      // operator assignment is a new private entity that is published only after its role and name
      // are set.
      var admin = ctx.__GrantEntity<RoleAssignment>(WellKnownIDs.ID_ROLEASSIGN_ADMIN, out isNew);
      admin.Role = WellKnownIDs.GetADMINRole(ctx);
      admin.DisplayName = "Admins";
      var op = ctx.CreatePrivateEntity<RoleAssignment>();
      op.Role = ctx.GetEntity<Role>(WellKnownIDs.ID_ROLE_OPERATOR);
      op.DisplayName = "Operators";
      op.Publish();
      // CreateRoles builds each user's role set from the single assignment it is given, and
      // BLLayer later checks permissions against that set.
      _admin = new RequestInfo(@"DOM\admin", true) { Roles = _bl.CreateRoles(@"DOM\admin", "Basic", new List<RoleAssignment> { admin }, "Test") };
      _plain = new RequestInfo(@"DOM\plain", true) { Roles = _bl.CreateRoles(@"DOM\plain", "Basic", new List<RoleAssignment> { op }, "Test") };
    }

    public void Dispose()
    {
      _bl.Dispose();
      foreach (var sys in _systems)
        sys.Dispose();
      Com.JalteRix.VSR.BE.License.LicenseOperations.Reset = true;
    }

    static HttpStatusCode Refused(Action call)
    {
      // Assert.Throws requires exactly HttpResponseException, not a subclass of it, and fails when
      // the call does not throw at all.
      return Assert.Throws<HttpResponseException>(call).Response.StatusCode;
    }

    PSScript Script(string name) { return _sys.SystemEntityContext.GetEntities<PSScript>().Single(s => s.DisplayName == name); }

    ActionContext Action(string script, string name)
    {
      return (ActionContext)_bl.CreateAction(_admin, name, 0, "test action", Script(script).ID, "");
    }

    static JobControl Done(BLLayer bl, JobControl job)
    {
      // After the wait, GetJobControlDetails fills the report fields into the same job object and
      // must return true.
      Assert.True(SpinWait.SpinUntil(() => !job.Running && job.RT_DBID != 0, 60000));
      Assert.True(bl.GetJobControlDetails(job));
      return job;
    }

    [Fact]
    public void ActionsAreCreatedChangedStartedCancelledAndHandedOver()
    {
      var action = Action("Greet.ps1", "Greet");
      var name = Script("Greet.ps1").MyScriptParameters.Single();
      // The five arrays run in parallel, with one entry per parameter: its ID, its value, a flag
      // and two empty strings.
      Assert.True(_bl.ChangeActionParams(_admin, action, new[] { name.ID }, new[] { "World" }, new[] { true }, new[] { "" }, new[] { "" }));
      var there = _bl.CreateTarget(_admin, "There", 0, "", "second", new[] { "Remote" });
      // Targets are given as a serialized ID list: the well-known local execution target plus the
      // new target "There".
      Assert.True(_bl.ChangeActionTargets(_admin, action, IDList.ToSerializedIDs(new long[] { WellKnownIDs.ID_TARGETITEM_LOCALEXECUTION, there.ID })));
      Assert.Equal(2, action.GetMyTargets().Count());

      // An action with two targets returns a single summary job, whose InTarget mentions "(2
      // targets)".
      var summary = _bl.StartAction(action, new ActionParams(_admin, action, false, null, new string[0], new long[0]), "", RunOptionsHelper.Create("", "test"), null).Single();
      Assert.Contains("(2 targets)", Done(_bl, summary).InTarget);
      // Because && binds tighter than ||, this finds either the job whose InTarget is "Local via
      // RunAs", or the job on the local target that is not the summary.
      var local = _sys.SystemEntityContext.GetEntities<JobControl>().Single(j => j.MyContext_ID == action.ID && j.InTarget == "Local via RunAs" || j.MyContext_ID == action.ID && j.MyUsedTarget_ID == WellKnownIDs.ID_TARGETITEM_LOCALEXECUTION && j != summary);
      Assert.Contains("Hello World", Done(_bl, local).OutReportString);

      var sleep = Action("Sleep.ps1", "Sleep");
      var sec = Script("Sleep.ps1").MyScriptParameters.Single();
      _bl.ChangeActionParams(_admin, sleep, new[] { sec.ID }, new[] { "60" }, new[] { true }, new[] { "" }, new[] { "" });
      var long1 = _bl.StartAction(sleep, new ActionParams(_admin, sleep, false, null, new string[0], new long[0]), "", RunOptionsHelper.Create("", "test"), null).Single();
      Thread.Sleep(2000);
      // CancelAction returns the one running job of the action, which then finishes with
      // "Execution cancelled" in its error.
      Assert.Single(_bl.CancelAction(_admin, sleep));
      Assert.Contains("Execution cancelled", Done(_bl, long1).OutErrorString);

      var team = _bl.CreateAccount(_sys.SystemEntityContext.GetEntity<Role>(WellKnownIDs.ID_ROLE_TEAM), "Team A", ClaimScope.ClaimsBased, "", "group", "sid", "S-1-5-21-1-2-3-500", "");
      _bl.ChangeOwner(_admin, action, team.ID);
      Assert.Equal(team.ID, action.MyOwner_ID);
      // Setting the owner to NullID is refused with Forbidden even for the admin, and a plain user
      // may not create actions at all.
      Assert.Equal(HttpStatusCode.Forbidden, Refused(() => _bl.ChangeOwner(_admin, action, WellKnownIDs.NullID)));
      Assert.Equal(HttpStatusCode.Forbidden, Refused(() => _bl.CreateAction(_plain, "Mine", 0, "", Script("Greet.ps1").ID, "")));
    }

    [Fact]
    public void TargetsAndContainersAreCreatedAndPortsChecked()
    {
      var target = _bl.CreateTarget(_admin, "Server", 0, "server01", "a server", new[] { "Prod" });
      Assert.Equal("server01", target.ComputerName);
      // Tags are given by name: "Prod" becomes a tag entity, and its ID appears in the target's
      // comma-separated IDLIST_Tags.
      Assert.Contains(_sys.SystemTagHelper.GetTagOrNull("Prod").ID.ToString(), target.IDLIST_Tags.Split(','));
      var container = _bl.CreateTargetContainer(_admin, "All", 0, "", new string[0]);
      Assert.True(_bl.ChangeContainerTargets(_admin, container, target.ID.ToString()));
      Assert.Same(target, container.GetMyContainedTargets().Single());
      var action = Action("Greet.ps1", "Greet");
      _bl.ChangeActionTargets(_admin, action, target.ID.ToString());
      // GetUsedBy returns both the action and the container. Sorting in descending order gives
      // "Greet" before "All".
      Assert.Equal(new[] { "Greet", "All" }, _bl.GetUsedBy(_admin, target).Select(e => e.DisplayName).OrderByDescending(n => n));

      target.Port = 5986;
      Assert.True(_bl.ValidatePort(target));
      // A port above 65535 is rejected, while 5986 is accepted.
      target.Port = 70000;
      Assert.False(_bl.ValidatePort(target));
    }

    [Fact]
    public void CredentialsAreKeptInTheCredentialManagerAndTrackedWhereUsed()
    {
      var cred = _bl.Create(_admin, "Runner", 0, "runner", "DOM", "", "pw1", "");
      // A credential is stored in the credential manager under a key that starts with "ASR0:".
      // Domain and user name are combined into DOM\runner.
      Assert.StartsWith("ASR0:", cred.CredManKey);
      Assert.Equal(@"DOM\runner", cred.Username);
      var update = new UserCredentials { Username = "runner2", Domain = "DOM", RT_Password = "pw2" };
      Assert.True(_bl.UpdateInCredsStore(update, cred));
      var action = Action("Greet.ps1", "Greet");
      action.SetMyUserCredential(cred);
      Assert.Equal("Greet", _bl.GetUsedBy(_admin, cred).Single().DisplayName);
      // The credential is tracked as used by the action it was attached to, and deleting it from
      // the store still succeeds.
      Assert.True(_bl.DeleteInCredsStore(cred));
    }

    [Fact]
    public void TagsScriptsAndSettingsChangeThroughTheSystem()
    {
      // One tag is granted, renamed, found under its new name and deleted.
      var tag = _bl.UNSYNC_GrantTagItems(new[] { "Ops" }).Single();
      Assert.True(_bl.UNSYNC_ChangeTagName(tag, "Operations"));
      Assert.NotNull(_sys.SystemTagHelper.GetTagOrNull("Operations"));
      Assert.True(_bl.UNSYNC_DeleteTagItem(tag));

      _sys.AppEnvCfg.SetOrClearRegString(AppStrings.INI.General.ISEMode, AppStrings.INI.General.ISEDEVTagOFF.ToString());
      var script = Script("Greet.ps1");
      // Reading the content with the lock flag returns the file's bytes unchanged and locks the
      // script. A plain user's request for the same content is refused with Forbidden.
      Assert.Equal(Scripts["Greet.ps1"], Encoding.UTF8.GetString(_bl.GetScriptContent(_admin, script, true)));
      Assert.True(script.RT_Locked);
      Assert.Equal(HttpStatusCode.Forbidden, Refused(() => _bl.GetScriptContent(_plain, script, true)));
      // Saving with a comment writes the file, releases the lock and records the comment in the
      // script's history.
      _bl.SetScriptContent(_admin, script, Encoding.UTF8.GetBytes("'changed'"), true, "my change");
      Assert.False(script.RT_Locked);
      Assert.Equal("'changed'", File.ReadAllText(script.FilePath));
      Assert.Contains("my change", _bl.GetScriptHistory(_admin, script));
      var created = _bl.CreateScript(_admin, "New.ps1", 0, Encoding.UTF8.GetBytes("'new'"));
      Assert.True(File.Exists(created.FilePath));

      var settings = new GlobalSettings { SupportMailAddress = "help@example.test", SupportPhoneNumber = "", SupportWebAddress = "" };
      var mine = new GlobalSettings { SupportMailAddress = "", SupportPhoneNumber = "", SupportWebAddress = "" };
      // ChangeGlobalSettings copies the second argument's values into the first, so mine gets the
      // support mail address.
      Assert.True(_bl.ChangeGlobalSettings(mine, settings));
      Assert.Equal("help@example.test", mine.SupportMailAddress);
    }

    [Fact]
    public void AccountsAreCreatedForRolesAndGivenActions()
    {
      var greet = Action("Greet.ps1", "Greet");
      var sleep = Action("Sleep.ps1", "Sleep");
      var team = _sys.SystemEntityContext.GetEntity<Role>(WellKnownIDs.ID_ROLE_TEAM);
      // The last argument holds the action IDs given to the new account, here only greet's.
      var account = _bl.CreateAccount(team, "Team B", ClaimScope.ClaimsBased, "", "group", "sid", "S-1-5-21-9-9-9-700", greet.ID.ToString());
      Assert.Equal(greet.ID.ToString(), account.RT_IDLIST_ActionIDs);
      // Assigning the account to sleep adds to its actions rather than replacing them, so both
      // action IDs show up in the account's M:N links.
      _bl.SYNC_SetAssignedAccountsToAction(sleep, new[] { account });
      Assert.Equal(new[] { greet.ID, sleep.ID }.OrderBy(i => i), account.GetMNRoleActions().Select(a => a.ID).OrderBy(i => i));
      // A SID that cannot be parsed is refused with BadRequest.
      Assert.Equal(HttpStatusCode.BadRequest, Refused(() => _bl.CreateAccount(team, "Bad", ClaimScope.ClaimsBased, "", "group", "sid", "not-a-sid", "")));
      _bl.ChangeOwner(_admin, greet, account.ID);
      // ResetTeamAccountOwnership returns how many actions it released, here one, and sets their
      // owner back to NullID.
      Assert.Equal(1, _bl.ResetTeamAccountOwnership(account));
      Assert.Equal(WellKnownIDs.NullID, greet.MyOwner_ID);
    }

    [Fact]
    public void ASelectionIsCreatedAndRun()
    {
      var list = (SelectionList)_bl.CreateSelection(_admin, "SelectionList", "Colours", 0, "", "");
      list.Keys = "red\ngreen";
      var result = _bl.RunSelection(_admin, list, new string[0], null, "", false);
      // A selection list's keys are newline-separated, and RunSelection returns them unchanged as
      // KeySet.
      Assert.Equal("red\ngreen", result.KeySet);
    }

    [Fact]
    public void LicensedUsersAndStartsFollowTheLicence()
    {
      string error;
      Assert.True(_bl.CheckUserLicense(@"DOM\admin", out error));
      var action = Action("Greet.ps1", "Greet");
      // Installing an unlicensed licence before Start gives the second system no licence. Its
      // action is looked up by name, or created if it is missing.
      TestLicCode.Install(false);
      var unlicensed = new BLLayer(AppSystemTests.Start("bl-nolic-" + Guid.NewGuid().ToString("N"), false, Scripts, _systems));
      var other = unlicensed.NameToAction("Greet") ?? (ActionContext)unlicensed.CreateAction(new RequestInfo("x", true) { Roles = _admin.Roles }, "Greet", 0, "", _systems.Last().SystemEntityContext.GetEntities<PSScript>().First().ID, "");
      Assert.False(unlicensed.IsStartActionLicensed());
      // Without a licence, IsStartActionLicensed is false and a start is refused with BadRequest.
      Assert.Equal(HttpStatusCode.BadRequest, Refused(() => unlicensed.StartActionSimple(_admin, other, false, new string[0], new long[0], null, null)));
      unlicensed.Dispose();
    }

    [Fact]
    public void ConnectorInstancesFollowTheLicenceAndTheNotifierSends()
    {
      var one = _bl.CreateWebSvc(_admin, "First", "", true);
      var two = _bl.CreateWebSvc(_admin, "Second", "", true);
      // After RefreshLicStatus only the first web service instance is licensed, and the second is
      // marked RT_NoLicense.
      _bl.RefreshLicStatus();
      Assert.False(one.RT_NoLicense);
      Assert.True(two.RT_NoLicense);

      var eoc = _sys.SystemEntityContext.GetEntity<EmailOutConnect>(WellKnownIDs.ID_CONNECT_EOUT);
      eoc.Host = "127.0.0.1"; eoc.Port = _mail.SubmissionPort; eoc.UseTLS = false; eoc.Anonymous = false; eoc.CredUser = MailServers.Address("sender"); eoc.Active = true;
      // The notifier is reconfigured from the outgoing connector and a credential item built from
      // the sender's address and password, so that EmailConnectorSend can log in to the local
      // submission port.
      _sys.Notifier.ResetConfiguration(eoc, new Com.JalteRix.Util.Windows.CredStore.CItemImpl("", eoc.CredUser, Com.JalteRix.Util.Windows.Crypto.DPUtils.StringToSecureString(MailServers.Password("sender"))));
      Assert.True(_bl.EmailConnectorSend(_admin, MailServers.Address("carol"), "Connector test", "it works", ""));
      Assert.Contains(_mail.Inbox("carol", 1), m => m.Subject == "Connector test");
    }

    [Fact]
    public void MailIsVerifiedAgainstTheInboundInstances()
    {
      var action = Action("Greet.ps1", "Greet");
      var ein = _bl.CreateEmailInInstance(_admin, "From Alice", "", true);
      ein.SourceEmail = MailServers.Address("alice");
      string error;
      var alice = new RequestInfo(MailServers.Address("alice"), false);
      // Verification matches the sender's address against the inbound instances: the registered
      // sender gets back the very instance created above, while any other sender gets null and an
      // error saying "not registered".
      Assert.Same(ein, _bl.VerifyEmailIn(action, _bl.CheckEInInstance(alice), alice, out error));
      var bob = new RequestInfo(MailServers.Address("bob"), false);
      Assert.Null(_bl.VerifyEmailIn(action, _bl.CheckEInInstance(bob), bob, out error));
      Assert.Contains("not registered", error);
      Assert.True(_bl.IsStartActionLicensed());
      // GetRunner hands out the system's own runner service.
      Assert.Same(_sys.RunnerService, _bl.GetRunner());
    }
  }
}
