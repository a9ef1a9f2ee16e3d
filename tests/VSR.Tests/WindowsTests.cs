using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Xunit;

namespace VSR.Tests
{
  public class WindowsTests
  {
    /// <summary>
    /// Exposes the protected WriteEventLogWarning so the test can write event id 7 through a format
    /// string.
    /// </summary>
    class EventWriter : EventlogWriter
    {
      public EventWriter(string source) : base(source, false) { }
      public void Warning(string text) { WriteEventLogWarning(7, "warning: {0}", text); }
    }

    [Fact]
    public void IniRegistryKeepsValuesInTheRegistryKey()
    {
      // The key folder is created in lowercase while INIRegistry is given SOFTWARE\VsrTest, and
      // reading "general"/"name" finds "General"/"Name", so key, section and value names match
      // regardless of case.
      Directory.CreateDirectory(Path.Combine(TestEnv.WindowsRoot, "registry", "HKEY_LOCAL_MACHINE", "software", "vsrtest", "general"));
      var reg = new INIRegistry(INIRegistry.RegistryHive.LocalMachine, @"SOFTWARE\VsrTest", false);
      Assert.True(reg.SetString("General", "Name", "ScriptRunner"));
      Assert.True(reg.SetLong("General", "Port", 8091));
      Assert.True(reg.SetBool("General", "Debug", true));
      // Writing into a section that does not exist fails instead of creating it.
      Assert.False(reg.SetString("Missing", "Name", "x"));

      var again = new INIRegistry(INIRegistry.RegistryHive.HKLM, @"SOFTWARE\VsrTest", false);
      Assert.Equal("ScriptRunner", again.GetString("general", "name", ""));
      Assert.Equal(8091, again.GetLong("General", "Port", 0));
      Assert.True(again.GetBool("General", "Debug", false));
      Assert.True(again.RemoveValue("General", "Debug"));
      // A fresh instance confirms the removal reached the key.
      Assert.False(new INIRegistry(INIRegistry.RegistryHive.HKLM, @"SOFTWARE\VsrTest", false).ExistKey("General", "Debug"));
      // GetKeys returns the remaining names in no fixed order, hence the sort before comparing.
      Assert.Equal(new[] { "Name", "Port" }, again.GetKeys("General").OrderBy(k => k));
    }

    [Fact]
    public void ConvertDPProtectsForItsScopeAndContext()
    {
      var context = new byte[] { 1, 2, 3 };
      // Each call gets its own copy of the context bytes, so a call that altered the array could
      // not change what the later calls pass.
      byte[] data = ConvertDP.PutPDData("s3cret".StringToSecureString(), (byte[])context.Clone());
      Assert.NotEmpty(data);
      Assert.Equal("s3cret", DPUtils.SecureStringToString(ConvertDP.GetPDString(data, (byte[])context.Clone())));
      // Decrypting with another scope or other context bytes yields an empty result rather than
      // the secret.
      Assert.Equal(0, ConvertDP.GetPDString(data, (byte[])context.Clone(), ConvertDP.DPScope.MachineScope).Length);
      Assert.Equal(0, ConvertDP.GetPDString(data, new byte[] { 9 }).Length);
      Assert.Equal("pm text", ConvertDP.GetPMClearString(ConvertDP.PutPMString("pm text", ConvertDP.DPScope.ProcessScope), ConvertDP.DPScope.ProcessScope));
    }

    [Fact]
    public void CredManWritesReadsEnumeratesAndDeletes()
    {
      var store = new CredMan();
      var item = new CItemImpl("VSRTEST:cred1", @"DOM\svc") { Blob = new byte[] { 5, 6, 7 } };
      // An empty string from SetItem means the write succeeded.
      Assert.Equal("", store.SetItem(item));

      // The lookup ignores case: a differently cased target name finds the item.
      var read = (CItemImpl)store.GetItem("vsrtest:CRED1");
      Assert.Equal(@"DOM\svc", read.UserName);
      Assert.Equal(new byte[] { 5, 6, 7 }, read.Blob);
      // GetItems takes a wildcard filter on the target name.
      Assert.Contains(store.GetItems(null, "VSRTEST:*"), c => c.TargetName == "VSRTEST:cred1");

      Assert.Equal("", store.DeleteItem("VSRTEST:cred1"));
      string error;
      // After deletion GetItem returns null and reports "not found" through the out parameter.
      Assert.Null(store.GetItem("VSRTEST:cred1", out error));
      Assert.Contains("not found", error);
    }

    [Fact]
    public void EventlogWriterWritesToTheRegisteredSource()
    {
      Assert.True(EventlogWriter.RegisterEventSource("VSR Test"));
      // Registering a source that already exists returns false.
      Assert.False(EventlogWriter.RegisterEventSource("VSR Test"));
      new EventWriter("VSR Test").Warning("disk low");
      string log = File.ReadAllText(Path.Combine(TestEnv.WindowsRoot, "eventlog", "application.log"));
      Assert.Contains("Warning\tVSR Test\t7\twarning: disk low", log);
      Assert.True(EventlogWriter.UnregisterEventSource("VSR Test"));
    }

    [Fact]
    public void PerfmonCategoriesInstallAndCountersCount()
    {
      // A counter in a category that does not exist opens nothing, and Inc and GetValue on it do
      // nothing and return 0.
      var missing = new PerfmonCounterItems("No Such Category", "# Items", "none");
      Assert.Equal(0, missing.Open());
      missing.Inc();
      Assert.Equal(0, missing.GetValue());

      // Install must report five categories, and Uninstall at least as many.
      Assert.Equal(5, PMInstaller.Install());
      Assert.True(PerformanceCounterCategory.Exists("ScriptRunner Status"));
      var counter = new PerfmonCounterItems("ScriptRunner Status", "# Actions", "Total number of Action instances");
      Assert.Equal(1, counter.Open());
      // Inc(5) then Dec leaves the counter at 4.
      counter.Inc(5);
      counter.Dec();
      Assert.Equal(4, counter.GetValue());
      counter.Dispose();

      Assert.True(PMInstaller.Uninstall() >= 5);
      Assert.False(PerformanceCounterCategory.Exists("ScriptRunner Status"));
    }

    [Fact]
    public void ElevationAndLogonFollowTheUnixUserAndTheUsersFile()
    {
      // IsElevated is true exactly when the process runs as root.
      Assert.Equal(Environment.UserName == "root", WinHelper.IsElevated());

      // Adds the account WORK\runner with that password to the users file that logons are checked
      // against.
      File.AppendAllText(Path.Combine(TestEnv.WindowsRoot, "users"), "WORK\\runner:pa55\n");
      // The right password logs on; the empty using block ends the impersonation at once.
      using (new Impersonator("runner", "WORK", "pa55".StringToSecureString(), Impersonator.LogonType.NetworkCleartext)) { }
      // A wrong password throws Win32Exception, whose native code the test expects to be 1326.
      var ex = Assert.Throws<System.ComponentModel.Win32Exception>(() => new Impersonator("runner", "WORK", "wrong".StringToSecureString()));
      Assert.Equal(1326, ex.NativeErrorCode);
    }
  }
}
