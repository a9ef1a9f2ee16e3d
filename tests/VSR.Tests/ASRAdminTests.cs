/*
 * Runs the built ASRAdmin program as a child process through dotnet and checks its exit codes, its
 * console text and the files it writes. Run finds the program's dll from the test assembly's own
 * output folder through Program and RepoRoot. It also points VSR_WINDOWS_ROOT at the shared test
 * root, so the child reads and writes the same registry, event log and counter files that the test
 * prepares and inspects, and it turns the exit code into a signed value. Each test instance gets a
 * fresh folder of its own under that root for its licence, key and entity files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using Xunit;

namespace VSR.Tests
{
  // runs ASRAdmin as its users do: dotnet ASRAdmin.dll COMMAND ...
  public class ASRAdminTests
  {
    /// <summary>
    /// The trailing separator is trimmed so that Name and Parent give the framework and
    /// configuration folders, not an empty last segment.
    /// </summary>
    static readonly DirectoryInfo Bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));

    /// <summary>
    /// Walks five folders up from Bin. In a layout such as
    /// &lt;root&gt;/tests/VSR.Tests/bin/Debug/&lt;tfm&gt;, the steps pass Debug, bin, VSR.Tests and
    /// tests and end at &lt;root&gt;.
    /// </summary>
    internal static string RepoRoot { get { return Bin.Parent.Parent.Parent.Parent.Parent.FullName; } }

    internal static string Program(string name)
    {
      // Reuses the test's own configuration and framework folder names. For ASRAdmin under
      // Debug/<tfm> this gives <root>/build/ASRAdmin/bin/Debug/<tfm>/ASRAdmin.dll, so the program
      // must be built with the same configuration as the tests.
      return Path.Combine(RepoRoot, "build", name, "bin", Bin.Parent.Name, Bin.Name, name + ".dll");
    }

    static int Run(out string output, params string[] args)
    {
      // Redirecting the output streams requires UseShellExecute to be false.
      var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
      psi.ArgumentList.Add(Program("ASRAdmin"));
      foreach (var a in args) psi.ArgumentList.Add(a);
      // The child gets the test's file root. Registry keys and entity files that a test creates
      // beforehand are therefore the ones the program sees, and the files it leaves can be checked
      // afterwards.
      psi.Environment["VSR_WINDOWS_ROOT"] = TestEnv.WindowsRoot;
      using (var p = Process.Start(psi))
      {
        // Both streams are joined into one string, so asserts find a message whether the program
        // wrote it to standard output or to standard error.
        output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
        p.WaitForExit();
        // The sbyte cast turns an exit code reported as 0 to 255 back into the signed value the
        // program returned: 255 becomes -1, 254 becomes -2 and 252 becomes -4, while 0 and 2 stay
        // as they are.
        return (sbyte)p.ExitCode;
      }
    }

    /// <summary>
    /// xUnit creates a new class instance for every test, so each test gets a folder under its own
    /// new GUID.
    /// </summary>
    readonly string _dir = Path.Combine(TestEnv.WindowsRoot, "asradmin-" + Guid.NewGuid().ToString("N"));

    public ASRAdminTests()
    {
      Directory.CreateDirectory(_dir);
    }

    [Fact]
    public void UsageAndUnknownCommands()
    {
      string output;
      // With no arguments, and with an unknown command, the program exits with -1 and prints the
      // command list. SHRINK without its -XML option prints that command's own usage instead.
      Assert.Equal(-1, Run(out output));
      Assert.Contains("Commands: ACTIVATE, ADMINS", output);
      Assert.Equal(-1, Run(out output, "NOSUCH"));
      Assert.Contains("Commands: ACTIVATE, ADMINS", output);
      Assert.Equal(-1, Run(out output, "SHRINK"));
      Assert.Contains("ASRAdmin.exe SHRINK", output);
    }

    [Fact]
    public void ActivateReportsAnInvalidLicense()
    {
      string lic = Path.Combine(_dir, "asr.lic"), output;
      File.WriteAllText(lic, "no licence");
      // A file that cannot be read as a licence makes ACTIVATE exit with 2.
      Assert.Equal(2, Run(out output, "ACTIVATE", "-lic", lic));
      Assert.Contains("Error activating license", output);
    }

    [Fact]
    public void LicSignsAndChkVerifies()
    {
      string ini = Path.Combine(_dir, "licfixed.ini"), key = Path.Combine(_dir, "priv.key"), output;
      // A fresh 1024-bit DSA key pair, private part included, is exported as a CSP blob and
      // written as base64 text to serve as the signing key file.
      File.WriteAllText(key, Convert.ToBase64String(new DSACryptoServiceProvider(1024).ExportCspBlob(true)));
      File.WriteAllText(ini, "[License]\nLicenseType=Standard\nUserLimit=10\nVersions=5\nMachines=host01\n");
      // LIC signs the ini in place and adds a Sig1 entry, which CHK then accepts with exit 0.
      Assert.Equal(0, Run(out output, "LIC", "-INI", ini, "-KEY", key));
      Assert.Contains("Sig1=", File.ReadAllText(ini));
      Assert.Equal(0, Run(out output, "CHK", "-INI", ini, "-KEY", key));
      // Changing one signed value after signing makes CHK fail with -4.
      File.WriteAllText(ini, File.ReadAllText(ini).Replace("UserLimit=10", "UserLimit=100"));
      Assert.Equal(-4, Run(out output, "CHK", "-INI", ini, "-KEY", key));
    }

    [Fact]
    public void AdminsAndShrinkRewriteTheEntityXml()
    {
      string xml = Path.Combine(_dir, "scrEntities.xml"), output;
      var ctx = new EntityContext(TestEnv.Model);
      bool isNew;
      // The entity XML holds the admin role assignment under its well-known ID and a published
      // ParamProxy that nothing refers to, which SHRINK is expected to drop.
      ctx.__GrantEntity<RoleAssignment>(WellKnownIDs.ID_ROLEASSIGN_ADMIN, out isNew).DisplayName = "Admins";
      ctx.CreatePublishedEntity<ParamProxy>().ExtRef = "unused-param";
      EntityXMLHandler.SaveEntityXML(ctx, new EntityXMLFileStreamProvider(), xml);

      // ADMINS writes the given SID and scope into the admin role assignment, and the reloaded XML
      // also contains the admin role itself.
      Assert.Equal(0, Run(out output, "ADMINS", "-XML", xml, "-SID", "S-1-5-32-544", "-Scope", "ActiveDirectory"));
      var admins = EntityXMLHandler.LoadEntityXML(new EntityXMLFileStreamProvider(), xml, TestEnv.Model);
      var admin = admins.GetEntity<RoleAssignment>(WellKnownIDs.ID_ROLEASSIGN_ADMIN);
      Assert.Equal("S-1-5-32-544", admin.ClaimValue);
      Assert.Equal(ClaimScope.ActiveDirectory, admin.Scope);
      Assert.NotNull(admins.GetEntity<Role>(WellKnownIDs.ID_ROLE_ADMIN));

      // SHRINK removes the unreferenced parameter proxy but keeps the admin assignment written
      // just before.
      Assert.Equal(0, Run(out output, "SHRINK", "-XML", xml));
      Assert.DoesNotContain("unused-param", File.ReadAllText(xml));
      Assert.Contains("S-1-5-32-544", File.ReadAllText(xml));
    }

    [Fact]
    public void ExportedActionPackImportsIntoAnotherConfiguration()
    {
      // the installed service: its settings key, configuration and script library
      Directory.CreateDirectory(Path.Combine(TestEnv.WindowsRoot, "registry", "HKEY_LOCAL_MACHINE", "software", "scriptrunner", "service", "general"));
      // The settings key folder must exist before INIRegistry opens the service variant's key
      // under HKLM, because that key lives as folders below the file root.
      AppStrings.SetServiceVariant();
      var env = new AppEnv(new INIRegistry(INIRegistry.RegistryHive.HKLM, AppStrings.Variant.Registry, false));
      env.SetOrClearRegString(AppStrings.INI.General.ProgramData, Path.Combine(_dir, "data"));
      // A second AppEnv is built over the same INI after ProgramData is written, and the script
      // and entity XML folders below are taken from it.
      env = new AppEnv(env.INI);
      Directory.CreateDirectory(env.GetScriptMgrFolder());
      Directory.CreateDirectory(Path.GetDirectoryName(env.GetEntityXMLPath()));

      var ctx = new EntityContext(TestEnv.Model);
      var tag = ctx.CreatePublishedEntity<TagItem>();
      tag.DisplayName = "Pack1";
      // Each script gets a script proxy, one action and one scripted query. The tag IDs are set
      // before Publish and the script proxy after it, and all four entities carry the Pack1 tag,
      // which is what EXPORT -FromTag collects.
      foreach (var name in new[] { "Get-One.ps1", "Get-Two.ps1" })
      {
        File.WriteAllText(Path.Combine(env.GetScriptMgrFolder(), name), "'" + name + "'");
        var script = ProxyHelper.GrantProxy<ScriptProxy>(ctx, name, name);
        var action = ctx.CreatePrivateEntity<ActionContext>();
        action.DisplayName = "Run " + name;
        action.IDLIST_Tags = IDList.ToSerializedIDs(tag.ID);
        action.Publish();
        action.MyScriptProxy = script;
        var query = ctx.CreatePrivateEntity<QueryScripted>();
        query.DisplayName = "Query " + name;
        query.IDLIST_Tags = IDList.ToSerializedIDs(tag.ID);
        query.Publish();
        query.MyScriptProxy = script;
      }
      EntityXMLHandler.SaveEntityXML(ctx, new EntityXMLFileStreamProvider(), env.GetEntityXMLPath());

      string output, packs = Path.Combine(_dir, "packs"), other = Path.Combine(_dir, "other.xml");
      // EXPORT reads the installation's entity XML set up above and writes the scripts and
      // Pack1.asr.xml into packs/Pack1.
      Assert.Equal(0, Run(out output, "EXPORT", "-ActionPack", "Pack1", "-Folder", packs, "-FromTag"));
      Assert.True(File.Exists(Path.Combine(packs, "Pack1", "Get-One.ps1")));
      Assert.True(File.Exists(Path.Combine(packs, "Pack1", "ActionPack", "Pack1.asr.xml")));

      EntityXMLHandler.SaveEntityXML(new EntityContext(TestEnv.Model), new EntityXMLFileStreamProvider(), other);
      string before = File.ReadAllText(other);
      // With -WhatIf the target entity XML stays byte for byte as it was before.
      Assert.Equal(0, Run(out output, "IMPORT", "-ActionPack", Path.Combine(packs, "Pack1"), "-EntityXML", other, "-WhatIf"));
      Assert.Equal(before, File.ReadAllText(other));

      Assert.Equal(0, Run(out output, "IMPORT", "-ActionPack", Path.Combine(packs, "Pack1"), "-EntityXML", other));
      var imported = EntityXMLHandler.LoadEntityXML(new EntityXMLFileStreamProvider(), other, TestEnv.Model);
      // The real import brings both actions with their script proxies and both queries, and
      // creates the tag once. The tag name is compared without regard to case.
      Assert.Equal(new[] { "Run Get-One.ps1", "Run Get-Two.ps1" }, imported.GetEntities<ActionContext>().Select(a => a.DisplayName).OrderBy(n => n));
      Assert.Equal(2, imported.GetEntities<QueryScripted>().Count());
      Assert.All(imported.GetEntities<ActionContext>(), a => Assert.NotNull(a.MyScriptProxy));
      Assert.Equal("pack1", imported.GetEntities<TagItem>().Single().DisplayName, StringComparer.OrdinalIgnoreCase);

      File.Delete(env.GetEntityXMLPath());   // the installation has lost its configuration
      // Without -EntityXML, IMPORT works on the installation's own configuration; once that file
      // is gone it exits with -2 and reports nothing as imported.
      Assert.Equal(-2, Run(out output, "IMPORT", "-ActionPack", Path.Combine(packs, "Pack1")));
      Assert.DoesNotContain("imported", output);
    }

    [Fact]
    public void PmEventlogAndWmiPingWorkOnTheStandIns()
    {
      string output;
      Assert.Equal(0, Run(out output, "PM", "-install"));
      // PM -install reports five counter categories.
      Assert.Contains("5 counter categories installed", output);
      Assert.Equal(0, Run(out output, "PM", "-uninstall"));
      Assert.Contains("counter categories uninstalled", output);

      Assert.Equal(0, Run(out output, "EVENTLOG", "-install", "-source", "VSR Admin Test"));
      // The source's file name comes from WindowsRoot.SafeName: "VSR Admin Test" is lowercased,
      // and each space becomes "_" plus its code as four hex digits, giving
      // vsr_0020admin_0020test.
      Assert.True(File.Exists(Path.Combine(TestEnv.WindowsRoot, "eventlog", "sources", "vsr_0020admin_0020test")));
      Assert.Equal(0, Run(out output, "EVENTLOG", "-uninstall", "-source", "VSR Admin Test"));
      Assert.Contains("successfully unregistered", output);

      Assert.Equal(0, Run(out output, "WMIPING", "-address", "localhost", "-timeout", "1000"));
      // The .invalid top-level name is reserved and never resolves, so the ping has to fail with a
      // non-zero code.
      Assert.NotEqual(0, Run(out output, "WMIPING", "-address", "no-such-host.invalid", "-timeout", "1000"));
    }
  }
}
