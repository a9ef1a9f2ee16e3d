/*
 * Checks the service settings layer: AppEnv values kept in a registry key, ConfigHelper creating,
 * loading, version-stamping and backing up the entity XML config, port selection for the service
 * base address, the startup event text and the schema lock. Each test works on its own settings
 * key from TestEnv.ServiceEnv, so values written by one test are not seen by another.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Xunit;

namespace VSR.Tests
{
  public class SettingsTests
  {
    [Fact]
    public void AppEnvReadsDefaultsAndChangedSettings()
    {
      // A fresh key holds no values, so each getter returns its default; the entity XML path lies
      // under the data folder ServiceEnv set.
      var env = TestEnv.ServiceEnv("appenv");
      Assert.Equal(AppStrings.DefaultIPPort, env.GetIPPort());
      Assert.Empty(env.GetCorsOrigins());
      Assert.False(env.GetStartASREnabled());
      Assert.StartsWith(Path.Combine(TestEnv.WindowsRoot, "data-appenv"), env.GetEntityXMLPath());

      Assert.True(env.SetIPPort(18091));
      env.SetCorsOrigins(new[] { "https://a.example", " https://b.example " });
      // The module list is split on commas with whitespace trimmed, giving three names.
      env.SetImportModules("ActiveDirectory , My,Module.psm1");

      // A new AppEnv on the same key, opened through the HKLM hive name, must see the values, so
      // they reached the key itself.
      var again = new AppEnv(new INIRegistry(INIRegistry.RegistryHive.HKLM, @"Software\vsr-appenv", false));
      Assert.Equal(18091, again.GetIPPort());
      Assert.Equal(new[] { "https://a.example", "https://b.example" }, again.GetCorsOrigins());
      Assert.Equal(new[] { "ActiveDirectory", "My", "Module.psm1" }, again.GetImportModules());
    }

    [Fact]
    public void ConfigIsCreatedWhenMissingThenLoadedWithBackup()
    {
      var env = TestEnv.ServiceEnv("config");
      string file = env.GetEntityXMLPath(), backup = file + ".bak";
      var version = new Version(5, 2, 6183, 1);
      // Loading before any config file exists must throw an IOException.
      Assert.ThrowsAny<IOException>(() => ConfigHelper.CreateHandlerAndLoadConfig(env, TestEnv.Model, file));

      // Builds a config from scratch: default roles, built-in connectors and app configs go into a
      // new context, which is then stamped with the version and saved.
      var ctx = new EntityContext(TestEnv.Model);
      Assert.True(ConfigHelper.GrantDefaultRoles(ctx));
      ConfigHelper.SetupBuiltInConnectors(env, ctx);
      ConfigHelper.GrantDefaultAppConfigs(ctx, AppStrings.ProductName, "ScriptRunner Service");
      var created = ConfigHelper.CreateHandlerAndNewConfig(ctx, file, version);
      Assert.True(ConfigHelper.VersionStamp(created, AppStrings.ProductName, version));
      created.SaveChanges(false);

      var loaded = ConfigHelper.CreateHandlerAndLoadConfig(env, TestEnv.Model, file);
      ConfigHelper.CheckHandlerProduct(loaded._CTX, file, AppStrings.ProductName);
      // A second stamp with the same version returns false, so the version written at creation was
      // saved in the file.
      Assert.False(ConfigHelper.VersionStamp(loaded, AppStrings.ProductName, version));
      Assert.Equal(new Version(AppStrings.SchemaVersionMaj, AppStrings.SchemaVersionMin), loaded.SchemaVersion);
      // The default roles come to four, the admin role among them with RoleEditor set.
      Assert.Equal(4, loaded.GetCtx().GetEntities<Role>().Count());
      Assert.True(loaded.GetCtx().GetEntity<Role>(WellKnownIDs.ID_ROLE_ADMIN).RoleEditor);
      Assert.NotNull(loaded.GetCtx().GetEntity<VCConnect>(WellKnownIDs.ID_CONNECT_VC));

      ConfigHelper.BackupConfig(loaded, file, backup);
      Assert.Equal(File.ReadAllText(file), File.ReadAllText(backup));
      // A product name that differs from the one in the file raises ArgumentException.
      Assert.Throws<ArgumentException>(() => ConfigHelper.CheckHandlerProduct(loaded._CTX, file, "Other Product"));
    }

    [Fact]
    public void ServiceBaseMovesToAFreePort()
    {
      var env = TestEnv.ServiceEnv("port");
      // Port 0 lets the system pick a free loopback port, which the listener then holds while it
      // is stored as the service port.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      try
      {
        int taken = ((IPEndPoint)listener.LocalEndpoint).Port;
        env.SetIPPort(taken);
        // With true GetServiceBase must pick a port other than the taken one and write it back to
        // the settings; with false it returns that stored port.
        var uri = ConfigHelper.GetServiceBase(env, "localhost", true).Uri;
        Assert.NotEqual(taken, uri.Port);
        Assert.Equal(uri.Port, env.GetIPPort());
        Assert.Equal(uri.Port, ConfigHelper.GetServiceBase(env, "localhost", false).Uri.Port);
      }
      finally
      {
        // Stopped in finally so the port is freed even when an assertion fails.
        listener.Stop();
      }
    }

    [Fact]
    public void ServiceEventLoggerWritesTheStartupEvent()
    {
      Assert.True(Com.JalteRix.Util.Util.EventlogWriter.RegisterEventSource("VSR Service Test"));
      new ServiceEventLogger("VSR Service Test").IStartupCommand("ScriptRunner", new Version(5, 2), "host01");
      string log = File.ReadAllText(Path.Combine(TestEnv.WindowsRoot, "eventlog", "application.log"));
      // The log line is tab separated as level, source, event id and text; the version prints as
      // 5.2 and the host in parentheses.
      Assert.Contains("Information\tVSR Service Test\t1\tScriptRunner 5.2 received a startup command. Starting... (host01)", log);
    }

    [Fact]
    public void SchemaLockBlocksASecondWriterUntilReleased()
    {
      var entered = new ManualResetEventSlim();
      Task second;
      using (LockerFactory.GetLocker(TagItem.Schema, "first"))
      {
        // The second locker runs on another task and must not get the schema lock within 300 ms
        // while the first holds it; leaving the using block releases it, letting the second in
        // within five seconds.
        second = Task.Run(() => { using (LockerFactory.GetLocker(TagItem.Schema, "second")) { entered.Set(); } });
        Assert.False(entered.Wait(300));
      }
      Assert.True(entered.Wait(5000));
    }
  }
}
