/*
 * Runs SRXPSHost as a separate dotnet process for each test. A request context is built,
 * serialized as XML onto the host's standard input, and the host's report.log is read back as an
 * INI. xUnit makes a new class instance per test, so each run gets its own engine folder. Script
 * files go next to that folder, and Run waits for exit code 0 even when the script itself fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Text;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.VSR.Base.ModelData;
using Xunit;

namespace VSR.Tests
{
  // runs SRXPSHost as the engine does: "SRXPSHost STD" in an engine folder, the request on stdin, report.log back
  public class SRXPSHostTests
  {
    /// <summary>
    /// The engine folder is "1" under a unique engines folder; Script writes into that unique
    /// parent.
    /// </summary>
    readonly string _engine = Path.Combine(TestEnv.WindowsRoot, "engines-" + Guid.NewGuid().ToString("N"), "1");

    public SRXPSHostTests()
    {
      Directory.CreateDirectory(_engine);
    }

    string Script(string name, string text)
    {
      // The ".." is resolved by GetFullPath, so the payload is a plain absolute path.
      string file = Path.Combine(_engine, "..", name);
      File.WriteAllText(file, text);
      return Path.GetFullPath(file);
    }

    static EntityContext Request(string payload, long timeoutSec = 0)
    {
      // One published SRXRequest plus a published Target. A timeoutSec of 0 is passed unchanged,
      // and only the timeout test passes 2.
      EntityContext ctx = new EntityContext(TestEnv.Model);
      SRXRequest req = ctx.CreatePublishedEntity<SRXRequest>() as SRXRequest;
      req.jobID = 42;
      req.jobTitle = "Test action";
      req.pldSRXPayload = payload;
      req.pldSRXPayloadKind = PayloadKind.ScriptFile;
      req.srxSRXTimeoutSec = timeoutSec;
      req.optOptions = "SRXOutput";
      req.MyEffectiveTarget = ctx.CreatePublishedEntity<Target>() as Target;
      return ctx;
    }

    static void Param(EntityContext ctx, string name, ParamType type, string value)
    {
      SRXParam p = ctx.CreatePublishedEntity<SRXParam>() as SRXParam;
      p.prmName = name;
      p.prmType = type;
      p.prmValue = value;
    }

    INIXml Run(EntityContext request, out string output, Action whileRunning = null)
    {
      var sb = new StringBuilder();
      SerializerXML seri = new SerializerXML("StdIN");
      using (var writer = new StringWriter(sb))
      {
        // The whole context is serialized, so SRXParam entities added later by Param go along with
        // the request.
        seri.SaveEntities(request, writer, false);
      }
      var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = _engine, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
      psi.ArgumentList.Add(ASRAdminTests.Program("SRXPSHost"));
      psi.ArgumentList.Add("STD");
      using (var p = Process.Start(psi))
      {
        p.StandardInput.Write(sb.ToString());
        // Closing standard input marks the end of the request for the host.
        p.StandardInput.Close();
        // whileRunning runs after the input is written and before output is read, so it acts while
        // the host is still working.
        whileRunning?.Invoke();
        // Output is read to the end before WaitForExit, so a full output pipe cannot stall the
        // child.
        output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
      }
      return INIXml.CreateFromFile(Path.Combine(_engine, "report.log"));
    }

    [Fact]
    public void RunsAScriptWithItsParametersAndACredentialFromTheStore()
    {
      // The same key opens the credential store and is serialized into each request's srxToken,
      // which lets the host read the stored credential.
      SecureString key = "service-access-key".StringToSecureString();
      using (var store = new CredManStore(key))
      {
        // SetItem returns null or empty on success.
        Assert.True(string.IsNullOrEmpty(store.SetItem(new CItemImpl("ASR0:runas", @"DOM\op", "s3cret".StringToSecureString()))));
      }
      string script = Script("greet.ps1",
        "param([string]$Name, [int]$Count, [switch]$Loud, [PSCredential]$Cred, $Price)\n" +
        "\"$Name x$($Count + 1) loud=$Loud as $($Cred.UserName):$($Cred.GetNetworkCredential().Password) for $Price\"\n" +
        "$SRXEnv.ResultMessage = \"Greeted $Name\"\n");
      EntityContext ctx = Request(script);
      // The value is a PowerShell here-string; the script receives World.
      Param(ctx, "Name", ParamType.String, "@'\nWorld\n'@");
      // Count 2 shows up as x3 because the script prints $Count + 1.
      Param(ctx, "Count", ParamType.ptNumber, "2");
      Param(ctx, "Loud", ParamType.Switch, "$true");
      Param(ctx, "Cred", ParamType.PSCredential, "ASR0:runas");
      // The expected "US$5" means the value reaches the script literally, without expanding $5.
      Param(ctx, "Price", ParamType.ptDefault, "US$5");
      foreach (SRXRequest req in ctx.GetEntities<SRXRequest>(false)) { req.srxToken = TokenStore.SerializeItem(null, key); }

      string output;
      INIXml report = Run(ctx, out output);

      Assert.Equal("42", report.GetString("job", "id", ""));
      Assert.Equal(0, report.GetLong("job", "errors", -1));
      Assert.Equal("Greeted World", report.GetString("local", "message", ""));
      Assert.Contains(@"World x3 loud=True as DOM\op:s3cret for US$5", report.GetString("local", "report", ""));
      Assert.Contains("leaving with report: Successful.", output);
    }

    [Fact]
    public void AThrowingScriptOrAFailedRemoteSessionReportsItsError()
    {
      INIXml report = Run(Request(Script("fail.ps1", "throw 'broken on purpose'\n")), out _);

      // The job error is counted in the report while Run still saw exit code 0.
      Assert.Equal(1, report.GetLong("job", "errors", -1));
      Assert.Contains("broken on purpose", report.GetString("local", "errorreport", ""));

      // a target whose session can't be opened: the job ends with the session's error, the script does not run here
      EntityContext remote = Request(Script("here.ps1", "'ran here'\n"));
      // A remoting URI whose session cannot be opened.
      foreach (SRXRequest req in remote.GetEntities<SRXRequest>(false)) { ((Target)req.MyEffectiveTarget).SRXRemotingURI = "http://db01.example:5985/wsman"; }
      report = Run(remote, out _);

      Assert.Equal(1, report.GetLong("job", "errors", -1));
      Assert.Contains("New-PSSession", report.GetString("local", "errorreport", ""));
      Assert.DoesNotContain("ran here", report.GetString("local", "report", ""));
    }

    [Fact]
    public void AMissingScriptFailsWithItsReason()
    {
      INIXml report = Run(Request(Path.Combine(_engine, "nosuch.ps1")), out _);

      // A missing script file is reported in the total section as the main error, not as a job
      // error.
      Assert.Equal(1, report.GetLong("total", "mainerror", 0));
      Assert.Contains("specified script file does not exist", report.GetString("total", "mainreport", ""));
    }

    [Fact]
    public void ALongScriptStopsOnTheCancelFileAndOnItsTimeout()
    {
      string script = Script("long.ps1", "'sleeping'\nStart-Sleep -Seconds 60\n'woke'\n");
      var watch = Stopwatch.StartNew();
      // After 3 seconds an empty cancel.xml appears in the engine folder.
      INIXml report = Run(Request(script), out _, () => { System.Threading.Thread.Sleep(3000); File.WriteAllText(Path.Combine(_engine, "cancel.xml"), ""); });
      Assert.Contains("Execution cancelled", report.GetString("local", "errorreport", ""));
      // Removed so that the timeout run below is not cancelled by the leftover file.
      File.Delete(Path.Combine(_engine, "cancel.xml"));

      report = Run(Request(script, 2), out _);
      Assert.Contains("Execution cancelled", report.GetString("local", "errorreport", ""));
      Assert.DoesNotContain("woke", report.GetString("local", "report", ""));
      // Both runs together must stay well below the 60 seconds that one uncancelled sleep would
      // take.
      Assert.True(watch.Elapsed < TimeSpan.FromSeconds(40));
    }

    [Fact]
    public void WithoutArgumentsItPrintsItsUsage()
    {
      var psi = new ProcessStartInfo("dotnet", ASRAdminTests.Program("SRXPSHost")) { RedirectStandardOutput = true, UseShellExecute = false };
      using (var p = Process.Start(psi))
      {
        Assert.Contains("USAGE: SRXPSHost.exe <job>", p.StandardOutput.ReadToEnd());
        p.WaitForExit();
        // The sbyte cast turns an exit code reported as 255 back into -1.
        Assert.Equal(-1, (sbyte)p.ExitCode);
      }
    }
  }
}
