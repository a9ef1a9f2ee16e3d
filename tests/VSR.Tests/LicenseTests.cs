/*
 * Tests of licence handling. They cover reading a missing or fixed licence file, rejecting a
 * foreign signature, the fixed licence's version and machine checks, keeping connector passwords
 * in the licence data store, and counting user seats. LicenseOperations keeps its state in static
 * fields. Tests therefore place a TestLicCode into its private _instance field by reflection,
 * after setting Reset to false, and Dispose restores LICFIXED, LicenseFile and Reset after every
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.INI;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.BE.License;
using Xunit;

namespace VSR.Tests
{
  // a licence code of a test's own: its licence (if it is given one) and its data store, a dictionary; it admits every user
  class TestLicCode : LicCode
  {
    /// <summary>
    /// Data holds whatever SetData writes. GetData returns null for a name never written.
    /// </summary>
    internal readonly Dictionary<string, string> Data = new Dictionary<string, string>();
    internal LicInfo License;
    internal override LicInfo ReadLicense() { return License; }
    internal override bool CheckUserLicense(LicenseModule mod, LicInfo currLic, string username, bool enable = false) { return true; }
    internal override bool ExistUserLicense(LicenseModule mod, LicInfo currLic, string username) { return true; }
    internal override bool SetData(string name, string value, bool visible = false) { Data[name] = value; return true; }
    internal override string GetData(string name) { string v; return Data.TryGetValue(name, out v) ? v : null; }

    /// <summary>
    /// The field is static, so SetValue is called with a null target.
    /// </summary>
    static readonly FieldInfo Instance = typeof(LicenseOperations).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);

    // hands LicenseOperations this code; with licensed, a valid full licence that has not expired
    internal static TestLicCode Install(bool licensed)
    {
      var code = new TestLicCode();
      if (licensed)
        code.License = new LicFull { LicenseType = LicenseTypes.Standard, UserLimit = 10, UsersRemaining = 10, EndUserLimit = 5, WebsLimit = 1, EmailInLimit = 1, ExpiresOn = DateTime.Today.AddYears(1), RemainingDays = 365 };
      // Reset is set to false before the instance is placed; LicenseTests sets it back to true in
      // Dispose.
      LicenseOperations.Reset = false;
      Instance.SetValue(null, code);
      return code;
    }
  }

  // LicenseOperations is static: every test that sets it up stands in the collection "Service"
  [Collection("Service")]
  public class LicenseTests : IDisposable
  {
    static readonly FieldInfo Instance = typeof(LicenseOperations).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);

    public void Dispose()
    {
      LicenseOperations.LICFIXED = false;
      LicenseOperations.LicenseFile = null;
      LicenseOperations.Reset = true;
    }

    [Fact]
    public void NoLicenseFileGivesAnInvalidLicenseWithItsReason()
    {
      var ctx = new EntityContext(TestEnv.Model);
      string error;
      // The file is missing, so the licence read is of type None, is expired and gives "does not
      // exist" as the error.
      LicenseOperations.LicenseFile = Path.Combine(TestEnv.WindowsRoot, "missing.lic");
      LicenseOperations.Reset = true;
      var protector = LicenseOperations.ReadLicense(ctx, out error);
      Assert.Equal(LicenseTypes.None, protector.LicenseType);
      Assert.True(protector.Expired);
      Assert.Contains("does not exist", error);
      // GetLicInfo returns the very object ReadLicense produced.
      Assert.Same(protector, LicenseOperations.GetLicInfo(ctx));

      // In fixed mode, the same missing file gives an Invalid licence with the failure in its
      // Comment. The context still holds a single LicInfo after both reads.
      LicenseOperations.LICFIXED = true;
      LicenseOperations.Reset = true;
      var fixedLic = LicenseOperations.ReadLicense(ctx, out error);
      Assert.Equal(LicenseTypes.Invalid, fixedLic.LicenseType);
      Assert.Contains("Failed to load fixed license", fixedLic.Comment);
      Assert.Single(ctx.GetEntities<LicInfo>());
    }

    [Fact]
    public void LicFixedRefusesForeignSignaturesAndFailedChecks()
    {
      // The licence text is signed with a freshly generated key, so a signature is present but the
      // licence check doesn't accept it.
      var key = new DSACryptoServiceProvider(1024);
      var ini = INIFile.CreateFromString(
        "[License]\nLicenseType=Standard\nUserLimit=10\nFeatures=WebService\nVersions=5\nMachines=host01\nExpiresOn=2099-01-01\n[Customer]\nCompany=Test\n");
      string signature = CryptoDSA.CreateSignature(ini.SerializeContents(true, true, "Signature"), Convert.ToBase64String(key.ExportCspBlob(true)));
      Assert.NotEmpty(signature);
      ini.SetString("Signature", "Sig1", signature);

      // The version and machine match the licence's Versions and Machines entries. The result is
      // still Invalid for the signature alone, and not expired because of the far expiry.
      var lic = new LicFixed(ini, new Version(5, 2), "host01").ReadLicense();
      Assert.Equal(LicenseTypes.Invalid, lic.LicenseType);
      Assert.Equal("Signature invalid", lic.Comment);
      Assert.False(lic.Expired);

      ini.SetString("License", "ExpiresOn", "2001-01-01");
      // A past expiry shows as Expired even though the signature check fails as well.
      Assert.True(new LicFixed(ini, new Version(5, 2), "host01").ReadLicense().Expired);

      var checkVersion = typeof(LicFixed).GetMethod("_CheckVersion", BindingFlags.NonPublic | BindingFlags.Static);
      var checkMachine = typeof(LicFixed).GetMethod("_CheckMachine", BindingFlags.NonPublic | BindingFlags.Static);
      // A version list containing "5.0" accepts version 5.2, while "4.1" alone does not. Machine
      // names are compared ignoring case.
      Assert.True((bool)checkVersion.Invoke(null, new object[] { new[] { "4.1", "5.0" }, new Version(5, 2) }));
      Assert.False((bool)checkVersion.Invoke(null, new object[] { new[] { "4.1" }, new Version(5, 2) }));
      Assert.True((bool)checkMachine.Invoke(null, new object[] { new[] { "HOST01" }, "host01" }));
      Assert.False((bool)checkMachine.Invoke(null, new object[] { new[] { "host02" }, "host01" }));
    }

    [Fact]
    public void LicStoreKeepsConnectorPasswordsInTheLicenceDataStore()
    {
      var code = new TestLicCode();
      LicenseOperations.Reset = false;
      Instance.SetValue(null, code);
      var store = new LicStore();
      // The password contains a space and a non-ASCII letter, to show that both survive storing
      // and reading back.
      using (var item = new CItemImpl(LicStore.CREDSTOREKEY_PWD, "svc", "pa55 w\u00f6rd".StringToSecureString()))
      {
        Assert.Equal("", store.SetItem(item));
      }
      // The value in the licence data starts with the store's prefix and ":".
      Assert.StartsWith(LicStore.PRAEFIX_CREDSTOREY + ":", code.Data[LicStore.CREDSTOREKEY_PWD]);

      var read = store.GetItem(LicStore.CREDSTOREKEY_PWD, null, "PWD");
      Assert.Equal("pa55 w\u00f6rd", DPUtils.SecureStringToString(read.Password));
      Assert.Equal("", store.DeleteItem(LicStore.CREDSTOREKEY_PWD));
      // After deletion, reading the key returns an item with an empty password rather than
      // failing.
      Assert.Equal(0, store.GetItem(LicStore.CREDSTOREKEY_PWD, null, "PWD").Password.Length);
    }

    [Fact]
    public void UserSeatsAreTakenOncePerUserUpToTheLimit()
    {
      LicenseOperations.Reset = false;
      Instance.SetValue(null, new TestLicCode());
      var lic = new LicFull();
      lic.UserLimit = 2;
      // The registry takes the seat limit and the per-user check as delegates, and reads both
      // through lic.
      var users = new UserRegistry(() => lic.UserLimit, user => LicenseOperations.CheckUserLicense(lic, user));

      Assert.True(users.CheckRegistry("DOM\\alice"));
      // Names are compared ignoring case, so both spellings take a single seat.
      Assert.True(users.CheckRegistry("dom\\ALICE"));
      Assert.Equal(1, users.GetRegisteredCount());
      Assert.True(users.CheckRegistry("DOM\\bob"));
      // Two seats are taken, so a third user is refused. Items keep the first spelling of each
      // name, in the order they were added.
      Assert.False(users.CheckRegistry("DOM\\carol"));
      Assert.Equal(new[] { "DOM\\alice", "DOM\\bob" }, users.Items);
    }
  }
}
