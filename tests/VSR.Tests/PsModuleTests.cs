/*
 * Runs the product's PowerShell module in a separate pwsh process on a machine laid out under a
 * per-instance root. The constructor builds the service's registry keys as folders with a
 * values.json. Run passes that root in VSR_WINDOWS_ROOT, imports the module and returns everything
 * the script printed. One test checks settings, modules and CORS origins; the other starts,
 * restarts and stops the registered service and calls the licence cmdlets. Both look for expected
 * lines in the printed text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VSR.Tests
{
  // the cmdlets as an administrator runs them: pwsh, Import-Module of the product's dll, on the installed settings of a fresh machine
  public class PsModuleTests
  {
    readonly string _root = Path.Combine(TestEnv.WindowsRoot, "pwsh-" + Guid.NewGuid().ToString("N"));

    static string Pwsh()
    {
      var tool = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "tools", "pwsh");
      // Prefers pwsh installed as a dotnet global tool in the user profile, and otherwise relies
      // on the PATH.
      return File.Exists(tool) ? tool : "pwsh";
    }

    // runs the script after Import-Module; stdout and stderr, without colours
    string Run(string script)
    {
      var psi = new ProcessStartInfo(Pwsh()) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
      psi.ArgumentList.Add("-NoProfile");
      psi.ArgumentList.Add("-Command");
      // Continue lets the script go on after a cmdlet error, so later lines still print and the
      // error text lands in the output. PlainText keeps ANSI colours out of the text the
      // assertions match.
      psi.ArgumentList.Add("$ErrorActionPreference = 'Continue'; $PSStyle.OutputRendering = 'PlainText'\n" +
                           $"Import-Module '{ASRAdminTests.Program("Com.JalteRix.VSR")}'\n" + script);
      psi.Environment["VSR_WINDOWS_ROOT"] = _root;
      using (var p = Process.Start(psi))
      {
        // Stderr is read in the background while stdout is read to the end, so neither pipe fills
        // and stalls pwsh; stderr follows stdout in the result.
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd() + err.Result;
        // Gives pwsh up to two minutes, after the output has been read.
        Assert.True(p.WaitForExit(120000));
        return output;
      }
    }

    public PsModuleTests()
    {
      var key = Path.Combine(_root, "registry", "HKEY_LOCAL_MACHINE", "software", "scriptrunner", "service");
      foreach (var section in new[] { "general", "logging" })
        Directory.CreateDirectory(Path.Combine(key, section));
      // Each value is a type/value pair. IPPort is a free loopback port, so the service started in
      // the second test can bind it.
      File.WriteAllText(Path.Combine(key, "general", "values.json"), new JObject
      {
        ["ProgramData"] = new JArray("String", Path.Combine(_root, "data")),
        ["IPPort"] = new JArray("String", MailServers.FreePort().ToString())
      }.ToString());
    }

    [Fact]
    public void TheModuleLoadsItsCmdletsAndShowsAndChangesTheSettings()
    {
      var output = Run(@"
'cmdlets: ' + (Get-Command -Module Com.JalteRix.VSR).Count
Get-AsrVersion | Out-String
Get-AsrUri | Select-Object -ExpandProperty AbsoluteUri
Set-AsrSettings -PSEngines 12 -KeepLogs 7
Get-AsrSettings
'service engines: ' + [Com.JalteRix.VSR.Base.Settings.AppEnv]::new([Com.JalteRix.Util.Windows.INIRegistry]::new('HKLM', 'Software\ScriptRunner\Service', $false)).GetPSEngines()
Add-AsrPsModule -Modules ActiveDirectory, DnsClient
'modules: ' + ((Get-AsrPsModule) -join ',')
'SqlServer', 'DnsClient' | Set-AsrPsModule | Out-Null
'modules set: ' + ((Get-AsrPsModule) -join ',')
Remove-AsrPsModule -All
'modules after: ' + ((Get-AsrPsModule) -join ',')
Add-AsrCorsOrigin -Origin https://app.example.test
Add-AsrCorsOrigin -Origin 'https://*.example.test'
'origins: ' + ((Get-AsrCorsOrigin) -join ',')
'https://One.example.test/', 'https://two.example.test' | Set-AsrCorsOrigin | Out-Null
'origins set: ' + ((Get-AsrCorsOrigin) -join ',')
Remove-AsrCorsOrigin -All
'origins after: ' + ((Get-AsrCorsOrigin) -join ',')
");
      // The module must export exactly 34 cmdlets.
      Assert.Contains("cmdlets: 34", output);
      Assert.Contains("Major", output);
      Assert.Contains($"http://localhost:{JObject.Parse(File.ReadAllText(Path.Combine(_root, "registry", "HKEY_LOCAL_MACHINE", "software", "scriptrunner", "service", "general", "values.json")))["IPPort"][1]}/ScriptRunner", output);
      Assert.Contains("PS execution engines:     12", output);
      Assert.Contains("Hourly logfiles kept:     7", output);
      // Reading the engine count back through AppEnv on the same registry keys shows that
      // Set-AsrSettings wrote where the service reads.
      Assert.Contains("service engines: 12", output);
      Assert.Contains("modules: ActiveDirectory,DnsClient", output);
      Assert.Contains("modules set: SqlServer,DnsClient", output);
      // Carriage returns are removed so line ends match on any platform; an empty list leaves
      // nothing between the label and the line end.
      Assert.Contains("modules after: \n", output.Replace("\r", ""));
      // The wildcard origin is refused, which is why only the first origin is listed.
      Assert.Contains("wildcards are not allowed", output);
      Assert.Contains("origins: https://app.example.test\n", output.Replace("\r", ""));
      // Set-AsrCorsOrigin replaces the list, drops the trailing slash and keeps the upper-case
      // One.
      Assert.Contains("origins set: https://One.example.test,https://two.example.test\n", output.Replace("\r", ""));
      Assert.Contains("origins after: \n", output.Replace("\r", ""));
    }

    [Fact]
    public void TheRegisteredServiceIsStartedRestartedAndStopped()
    {
      int port = (int)JObject.Parse(File.ReadAllText(Path.Combine(_root, "registry", "HKEY_LOCAL_MACHINE", "software", "scriptrunner", "service", "general", "values.json")))["IPPort"][1];
      Directory.CreateDirectory(Path.Combine(_root, "services"));
      // The service registration names the command line that starts the service: dotnet and the
      // service program.
      File.WriteAllLines(Path.Combine(_root, "services", "scriptrunnerservice"), new[] { "dotnet", ASRAdminTests.Program("ScriptRunnerService") });
      // Writes one account with its password and SIDs; the second SID is the well-known
      // Administrators group, and the web requests log on as this admin.
      File.WriteAllText(Path.Combine(_root, "users"), "admin:admin-pw:S-1-5-21-9-1001:S-1-5-32-544\n");
      var output = Run($@"
function Answers {{
  $cred = [pscredential]::new('admin', (ConvertTo-SecureString 'admin-pw' -AsPlainText -Force))
  foreach ($i in 1..60) {{
    try {{ return (Invoke-WebRequest -Uri 'http://localhost:{port}/ScriptRunner/LicInfo' -Credential $cred -AllowUnencryptedAuthentication).StatusCode }} catch {{ Start-Sleep -Milliseconds 500 }}
  }}
}}
Start-AsrService | Out-Null
'answers: ' + (Answers)
'status: ' + (Get-AsrService).Status
Restart-AsrService | Out-Null
'answers again: ' + (Answers)
Stop-AsrService | Out-Null
'status after: ' + (Get-AsrService).Status
Get-AsrLicense
Set-AsrEMailNotificationConnector -Host 127.0.0.1 -Port 25
Register-AsrLicensedUser -User 'DOM\alice' -Force
");
      // Answers polls LicInfo up to 60 times, 500 ms apart, and returns the first status code it
      // gets.
      Assert.Contains("answers: 200", output);
      Assert.Contains("status: Running", output);
      Assert.Contains("answers again: 200", output);
      Assert.Contains("status after: Stopped", output);
      // No licence file exists under this fresh root, so the licence cmdlets report that.
      Assert.Contains("*** no license", output);
      Assert.Contains("Email Notification Connector is not licensed.", output);
      Assert.Contains(@"Error registering a licensed user for 'DOM\alice': License File does not exist", output);
    }
  }
}
