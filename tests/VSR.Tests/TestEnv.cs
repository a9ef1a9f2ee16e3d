using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;

namespace VSR.Tests
{
  // Points the Windows stand-ins of every test at a folder of this test run.
  internal static class TestEnv
  {
    internal static string WindowsRoot { get; private set; }

    // the server model, registered once (schema initialization is not for concurrent callers)
    internal static readonly SchemaRegistry Model = Generated.Register();

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    [ModuleInitializer]
    internal static void Init()
    {
      WindowsRoot = Path.Combine(Path.GetTempPath(), "vsr-windows-" + Guid.NewGuid().ToString("N"));
      Environment.SetEnvironmentVariable("VSR_WINDOWS_ROOT", WindowsRoot);
      setenv("VSR_WINDOWS_ROOT", WindowsRoot, 1);   // for the native advapi32 stand-in too
    }
  }
}
