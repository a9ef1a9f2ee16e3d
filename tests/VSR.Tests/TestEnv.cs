using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;

namespace VSR.Tests
{
  // Points the Windows stand-ins of every test at a folder of this test run.
  internal static class TestEnv
  {
    internal static string WindowsRoot { get; private set; }

    // the server model, registered once (schema initialization is not for concurrent callers)
    internal static readonly SchemaRegistry Model = Generated.Register();

    // the service's settings key, as the installer creates it; the data folders point into the test folder
    internal static AppEnv ServiceEnv(string name)
    {
      // Each test gets its own key folder. The "general" section folder has to exist, because
      // writes to a section without a folder fail.
      string key = Path.Combine(WindowsRoot, "registry", "HKEY_LOCAL_MACHINE", "software", "vsr-" + name);
      Directory.CreateDirectory(Path.Combine(key, "general"));
      var env = new AppEnv(new INIRegistry(INIRegistry.RegistryHive.LocalMachine, @"Software\vsr-" + name, false));
      env.SetOrClearRegString(AppStrings.INI.General.ProgramData, Path.Combine(WindowsRoot, "data-" + name));
      // This reads the saved settings anew instead of reusing the instance that wrote them.
      return new AppEnv(env.INI);   // as a program that starts on these settings
    }

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// Runs once when the test assembly loads, so every test works under the same root.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
      // A new folder for each run, so runs never share registry, event log or user files.
      WindowsRoot = Path.Combine(Path.GetTempPath(), "vsr-windows-" + Guid.NewGuid().ToString("N"));
      Environment.SetEnvironmentVariable("VSR_WINDOWS_ROOT", WindowsRoot);
      // On .NET under Unix, the managed setter does not change the environment that native code
      // reads. The overwrite flag of 1 replaces any earlier value.
      setenv("VSR_WINDOWS_ROOT", WindowsRoot, 1);   // for the native advapi32 stand-in too
    }
  }
}
