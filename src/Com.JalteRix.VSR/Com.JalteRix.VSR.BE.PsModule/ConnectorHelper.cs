/*
 * Shared helpers for the connector cmdlets. They fetch each connector entity from a loaded
 * ConfigMgr and throw when its settings are missing, build a one-line status text, map password
 * server kinds to display names and back, and stop a cmdlet when the license lacks the feature for
 * a connector's type. Secrets are kept apart from the entities: passwords go to a credential store
 * under one key per connector, and the SQL connection string goes through LicenseOperations.
 */
using System;
using System.Management.Automation;
using System.Security;

using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.VSR.BE.EMail;
using Com.JalteRix.VSR.BE.License;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.PsModule {
   internal static class ConnectorHelper {
      /// <summary>
      /// goingtobe inserts 'going to be ' for cmdlets reporting a pending change, giving e.g.
      /// '&lt;name&gt; is going to be ON: &lt;value&gt;' or '&lt;name&gt; is OFF.'; conn must also
      /// be a BaseEntity, since that cast supplies the name.
      /// </summary>
      internal static string StatusMessage(IConnect conn, bool goingtobe = false) {
         return string.Format("{0} is {1}{2}"
         ,  ((BaseEntity)conn).DisplayName
         ,  (goingtobe ? "going to be " : "")
         ,  (conn.Active ? "ON: " + conn.RT_DisplayValue : "OFF."));
      }

      /// <summary>
      /// Each Get...Connector turns a missing connector into a plain Exception, which callers
      /// either wrap as a terminating error or let propagate.
      /// </summary>
      internal static PwdConnect GetPwdConnector(ConfigMgr cfgMgr) {
         var conn = WellKnownIDs.GetPwdConnector(cfgMgr.Ctx);
         if (conn == null) throw new Exception("No Password Server Connector settings.");
         return conn;
      }

      internal static SQLConnect GetSQLConnector(ConfigMgr cfgMgr) {
         var conn = WellKnownIDs.GetSQLConnector(cfgMgr.Ctx);
         if (conn == null) throw new Exception("No SQL-DB Connector settings.");
         return conn;
      }

      internal static EmailInConnect GetEmailInConnector(ConfigMgr cfgMgr) {
         var conn = WellKnownIDs.GetEmailInConnector(cfgMgr.Ctx);
         if (conn == null) throw new Exception("No Email Inbound Connector settings.");
         return conn;
      }

      internal static EmailOutConnect GetEmailOutConnector(ConfigMgr cfgMgr) {
         var conn = WellKnownIDs.GetEmailOutConnector(cfgMgr.Ctx);
         if (conn == null) throw new Exception("No Email Outbound Connector settings.");
         return conn;
      }

      /// <summary>
      /// Any kind without a case, PwdServer.none included, yields an empty string.
      /// </summary>
      internal static string PwdServerName(PwdServer kind) {
         switch (kind) {
         case PwdServer.PleasantV4:
            return "Pleasant Password Server (API v4)";
         case PwdServer.ThycoticSSUP:
             return "Thycotic Secret Server";
         case PwdServer.ThycoticSSI:
             return "Thycotic Secret Server (Windows Integrated Access)";
         case PwdServer.CyberArkV10:
            return "CyberArk AIM (Central Certificate Provider API)";
         default:
            return "";
         }
      }

      /// <summary>
      /// Matches by prefix, ignoring case, so it accepts the names PwdServerName returns: the
      /// Thycotic name ending in ')' maps to ThycoticSSI, while 'Thycotic Secret Server' maps to
      /// ThycoticSSUP. Unknown text gives PwdServer.none.
      /// </summary>
      internal static PwdServer PwdServerKind(string api) {
         if (api.StartsWith("Pleasant", StringComparison.OrdinalIgnoreCase))
            return PwdServer.PleasantV4;
         if (api.StartsWith("CyberArk", StringComparison.OrdinalIgnoreCase))
            return PwdServer.CyberArkV10;
         if (api.StartsWith("Thycotic", StringComparison.OrdinalIgnoreCase)) {
            if (api.EndsWith(")", StringComparison.OrdinalIgnoreCase))
               return PwdServer.ThycoticSSI;
            else
               return PwdServer.ThycoticSSUP;
         }
         return PwdServer.none;
      }

      /// <summary>
      /// Only the check matching the connector's type applies, and other types pass. On a missing
      /// feature ThrowTerminatingError throws, so true is returned only when licensed.
      /// </summary>
      internal static bool CheckLic(Cmdlet cmd, IConnect conn) {
         var lic = ASRModule.LoadLicense(cmd);
         if ((conn is PwdConnect ? !_IsPwdLicensed(lic) : false)
         ||  (conn is SQLConnect ? !_IsSQLLicensed(lic) : false)
         ||  (conn is EmailInConnect ? !_IsEINLicensed(lic) : false)
         ||  (conn is EmailOutConnect ? !_IsEOUTLicensed(lic) : false)
         ) {
            cmd.ThrowTerminatingError(ASRModule.CreateErrorRecord(new Exception(string.Format("{0} is not licensed.", ((BaseEntity)conn).DisplayName))));
         }
         return true;
      }

      private static bool _IsPwdLicensed(LicInfo lic) {
         return LicFeatures.Create(lic.Features).HasFeature(LicenseFeature.Password);
      }
      private static bool _IsSQLLicensed(LicInfo lic) {
         return LicFeatures.Create(lic.Features).HasFeature(LicenseFeature.SQL);
      }
      private static bool _IsEINLicensed(LicInfo lic) {
         return LicFeatures.Create(lic.Features).HasFeature(LicenseFeature.EmailIn);
      }
      private static bool _IsEOUTLicensed(LicInfo lic) {
         return LicFeatures.Create(lic.Features).HasFeature(LicenseFeature.EmailOut);
      }

      internal static void SetEINData(SecureString pwd) {
         _SetItem(LicStore.CREDSTOREKEY_EIN, pwd);
      }

      internal static void SetEOUTData(SecureString pwd) {
         _SetItem(LicStore.CREDSTOREKEY_EOUT, pwd);
      }

      internal static void SetSQLData(SecureString pwd) {
         _SetItem(LicStore.CREDSTOREKEY_SQL, pwd);
      }

      internal static void SetPwdData(SecureString pwd) {
         _SetItem(LicStore.CREDSTOREKEY_PWD, pwd);
      }

      /// <summary>
      /// The using block disposes the item once the store has been given it.
      /// </summary>
      private static void _SetItem(string key, SecureString pwd) {
         using (var item = new CItemImpl(key, "", pwd)) {
            var store = new LicStore();
            store.SetItem(item, null, "ScriptRunnerSettings");
         }
      }

      /// <summary>
      /// The connection string lives under AppStrings.SQLConnect, separate from the SQLConnect
      /// entity that ConfigMgr saves.
      /// </summary>
      internal static String GetSQLConnData() {
         return LicenseOperations.GetData(AppStrings.SQLConnect);
      }

      internal static void SetSQLConnData(string conn) {
         LicenseOperations.SetData(AppStrings.SQLConnect, conn, false);
      }
   }
}
