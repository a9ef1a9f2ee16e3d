/*
 * Starts a local password-server stub holding two secrets and runs jobs against it under each of
 * three password-server APIs. PasswordServer writes secrets.json, launches the stub on a free port
 * and adds the run-as account to the users file. Each test's Start points the Password Server
 * Connector of a new service environment at that port, stores the connector password in the
 * licence credential store and builds an AppSystem. Check passes a key-referenced credential to
 * Check.ps1, which compares the password it receives, and RunAs makes an action run under such a
 * credential. Dispose disposes every AppSystem a test built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.ResourceMgr;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VSR.Tests
{
  // the password servers' stand-in (stubs/PasswordServers), started for the tests on a free loopback port
  public sealed class PasswordServer : IDisposable
  {
    public readonly int Port = MailServers.FreePort();
    readonly Process _server;

    public PasswordServer()
    {
      var secrets = Path.Combine(TestEnv.WindowsRoot, "secrets.json");
      // The connector logs on as connector with conn-pw. Secret 12 is alice and secret 13 is
      // pwrunner, both in domain DOM and safe Ops, so the tests reach them with keys such as
      // ASRV:12 or ASRV:Ops:alice.
      File.WriteAllText(secrets, new JObject
      {
        ["users"] = new JObject { ["connector"] = "conn-pw" },
        ["appIds"] = new JArray("VSR"),
        ["secrets"] = new JArray(
          new JObject { ["id"] = "12", ["username"] = "alice", ["domain"] = "DOM", ["password"] = "alice-s3cret", ["safe"] = "Ops", ["object"] = "alice" },
          new JObject { ["id"] = "13", ["username"] = "pwrunner", ["domain"] = "DOM", ["password"] = "runner-s3cret", ["safe"] = "Ops", ["object"] = "pwrunner" })
      }.ToString());
      var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
      // Takes the stub from the tests' own build configuration: with a base directory of
      // .../bin/Release/net10.0/, the trailing '/' is trimmed, the parent's name is Release, and
      // the path becomes stubs/PasswordServers/bin/Release/net10.0/PasswordServers.dll.
      psi.ArgumentList.Add(Path.Combine(ASRAdminTests.RepoRoot, "stubs", "PasswordServers", "bin", new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent.Name, "net10.0", "PasswordServers.dll"));
      psi.ArgumentList.Add(Port.ToString());
      psi.ArgumentList.Add(secrets);
      _server = Process.Start(psi);
      // Reading the first output line holds the tests back until the stub reports that it is
      // listening.
      Assert.Contains("listening", _server.StandardOutput.ReadLine());
      // The rest of the stub's output is drained in the background, so its output pipe never fills
      // and blocks it.
      _server.StandardOutput.ReadToEndAsync();
      // Uses the same password as secret 13, so running as pwrunner works with the password the
      // stub hands out.
      File.AppendAllText(Path.Combine(TestEnv.WindowsRoot, "users"), "DOM\\pwrunner:runner-s3cret\n");
    }

    public void Dispose()
    {
      _server.Kill();
      _server.WaitForExit();
    }
  }

  // jobs whose credentials are kept on a password server, run by AppSystem as the service's start creates it, behind a licence the test hands in
  [Collection("Service")]
  public class PasswordServerTests : IClassFixture<PasswordServer>, IDisposable
  {
    readonly PasswordServer _server;
    readonly List<AppSystem> _systems = new List<AppSystem>();

    /// <summary>
    /// Prints the credential's user name and throws unless the password equals Expected, so a wrong
    /// password makes the job an error.
    /// </summary>
    const string CheckScript = "param([PSCredential]$Cred, [string]$Expected)\n\"User: $($Cred.UserName)\"\n" +
                               "if ($Cred.GetNetworkCredential().Password -eq $Expected) { 'password matches' } else { throw 'password differs' }\n";

    public PasswordServerTests(PasswordServer server)
    {
      _server = server;
    }

    public void Dispose()
    {
      foreach (var sys in _systems)
        sys.Dispose();
      // Runs after this class's systems are disposed; LicenseOperations' static state is shared
      // with the rest of the Service collection.
      Com.JalteRix.VSR.BE.License.LicenseOperations.Reset = true;
    }

    // a service whose Password Server Connector, as the PowerShell module sets it, points at the stand-in
    AppSystem Start(PwdServer api, string connectorPassword = "conn-pw")
    {
      // A new environment name per call keeps each service's folders apart, so one test may start
      // several services.
      var env = TestEnv.ServiceEnv("pwd-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(env.GetScriptMgrFolder());
      File.WriteAllText(Path.Combine(env.GetScriptMgrFolder(), "Check.ps1"), CheckScript);
      File.WriteAllText(Path.Combine(env.GetScriptMgrFolder(), "Whoami.ps1"), "'running'\n");
      var addon = new EntityContext(TestEnv.Model);
      bool isNew;
      // Gets or creates the connector under its well-known ID in an add-on context. That context
      // is saved to the environment's add-on entity XML before the AppSystem is built.
      var pwd = addon.__GrantEntity<PwdConnect>(WellKnownIDs.ID_CONNECT_PWD, out isNew);
      pwd.Host = "127.0.0.1"; pwd.Port = _server.Port; pwd.UseSSL = false; pwd.WebInstance = ""; pwd.Timeout = 10;
      pwd.PwdAPI = api; pwd.CredUser = "connector"; pwd.Opt_AIMAppID = "VSR"; pwd.Opt_AIMDefaultSafe = "Ops"; pwd.Active = true;
      Directory.CreateDirectory(Path.GetDirectoryName(env.GetEntityXMLAddonPath()));
      EntityXMLHandler.SaveEntityXML(addon, new EntityXMLFileStreamProvider(), env.GetEntityXMLAddonPath());
      TestLicCode.Install(true);
      // This is the password the connector sends for user connector. The stub knows only conn-pw,
      // so any other value makes it refuse.
      new LicStore().SetItem(new CItemImpl(LicStore.CREDSTOREKEY_PWD, "connector", connectorPassword.StringToSecureString()));
      var sys = new AppSystem(env, AppSystemTests.Events, ExecutionTests.Runner);
      _systems.Add(sys);
      return sys;
    }

    static JobControl Check(AppSystem sys, string key, string expected)
    {
      // Runs Check.ps1 with Cred set to the key and Expected set to the password, e.g. Cred =
      // "ASRV:12" and Expected = "alice-s3cret".
      return AppSystemTests.Done(sys, AppSystemTests.Run(sys, AppSystemTests.Action(sys, "Check.ps1", "Check " + key), "Cred", key, "Expected", expected));
    }

    // an action that runs as the account kept on the server under the key
    static JobControl RunAs(AppSystem sys, string key)
    {
      // Username stays empty and StoreMode is REFERENCE, so the account comes only from CredManKey
      // on the password server.
      var cred = sys.SystemEntityContext.CreatePrivateEntity<UserCredentials>();
      cred.DisplayName = "On the server";
      cred.Username = "";
      cred.CredManKey = key;
      cred.StoreMode = PwdSource.REFERENCE;
      cred.Publish();
      var action = AppSystemTests.Action(sys, "Whoami.ps1", "RunAs " + key);
      action.PreferMyUserCredential = true;
      action.SetMyUserCredential(cred);
      return AppSystemTests.Done(sys, AppSystemTests.Run(sys, action));
    }

    [Fact]
    public void ThycoticSecretsReachTheScriptAndTheRunAs()
    {
      var sys = Start(PwdServer.Thycotic);
      var job = Check(sys, "ASRV:12", "alice-s3cret");
      Assert.False(job.IsError, job.OutErrorString);
      Assert.Contains("User: alice@DOM", job.OutReportString);
      Assert.Contains("password matches", job.OutReportString);
      // ASRV:13 is pwrunner, the account added to the users file.
      var runas = RunAs(sys, "ASRV:13");
      Assert.False(runas.IsError, runas.OutErrorString);
      Assert.Contains("running", runas.OutReportString);
      // Secret 99 does not exist on the stub, so the job must fail and carry the stub's message.
      var missing = Check(sys, "ASRV:99", "");
      Assert.True(missing.IsError);
      Assert.Contains("secret 99 not found", missing.OutErrorString + missing.OutReportString);
    }

    [Fact]
    public void PleasantSecretsReachTheScriptAndAWrongConnectorPasswordIsRefused()
    {
      var sys = Start(PwdServer.Pleasant);
      var job = Check(sys, "ASRV:12", "alice-s3cret");
      Assert.False(job.IsError, job.OutErrorString);
      // Unlike the first API, this one gives the user as DOM\alice rather than alice@DOM.
      Assert.Contains(@"User: DOM\alice", job.OutReportString);
      var missing = Check(sys, "ASRV:98", "");
      Assert.True(missing.IsError);
      Assert.Contains("Credential 98 not found", missing.OutErrorString + missing.OutReportString);

      // A second service with the wrong connector password fails when the run-as credential is
      // fetched. The exception names the key and carries the logon error.
      var refused = Assert.Throws<Exception>(() => RunAs(Start(PwdServer.Pleasant, "wrong"), "ASRV:13"));
      Assert.Contains("Failed to retrieve RunAs credential (ASRV:13)", refused.Message);
      Assert.Contains("The user name or password is incorrect", refused.Message);
    }

    [Fact]
    public void CyberArkAimSecretsAreFoundBySafeAndObject()
    {
      var sys = Start(PwdServer.CyberarkAIM);
      // With this API the key names a safe and an object: Ops and alice, the fields of secret 12.
      var job = Check(sys, "ASRV:Ops:alice", "alice-s3cret");
      Assert.False(job.IsError, job.OutErrorString);
      Assert.Contains(@"User: DOM\alice", job.OutReportString);
      var missing = Check(sys, "ASRV:Ops:nobody", "");
      Assert.True(missing.IsError);
      Assert.Contains("Object=nobody] was not found", missing.OutErrorString + missing.OutReportString);
    }
  }
}
