using System;
using System.Collections.Generic;

using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.BE.License;

using static Com.JalteRix.Util.Util.StrHelper;

namespace Com.JalteRix.Shared.CredStore
{
    /// <summary>
    /// Implementierung des serverseitigen CredentialStore
    /// </summary>
    internal class LicStore : ICredStore, IPwdStore
    {
        internal LicStore() { }

        #region Implementation of ICredStore

        public CItem GetItem(string id, CItem access = null, string usage = "")
        {
            return GetItem(id, out var error, access, usage);
        }

        public CItem GetItem(string id, out string error, CItem access = null, string usage = "")
        {
            error = "";
            LicenseOperations.GetData(id);
            throw new NotImplementedException();
        }

        #endregion

        #region Initialization

        internal static bool InitEndUserData()
        {
            return InitUserData(CREDSTOREKEY_EUL);
        }

        internal static bool InitAdminUserData()
        {
            return InitUserData(CREDSTOREKEY_AUL);
        }

        private static bool InitUserData(string credStoreKey)
        {
            using (var itm = new CItemImpl(credStoreKey, null, DPUtils.GetRandomSecureString(MAX_DB_PWD_LENGTH)))
            {
                if (LicenseOperations.SetData(itm.TargetName, _ToVal(PRAEFIX_CREDSTOREY, itm), false))
                {
                    if (System.String.Equals(CREDSTOREKEY_EUL, credStoreKey))
                    {
                        return LicenseOperations.ResetEndUserItems(true);
                    }
                    else if (System.String.Equals(CREDSTOREKEY_AUL, credStoreKey))
                    {
                        return LicenseOperations.ResetAdminUserItems(true);
                    }
                }
            }
            return false;
        }

        #endregion

        #region CRUD

        public string SetItem(CItem item, CItem access = null, string usage = "")
        {
            if (item is CItemImpl itfr)
            {
                LicenseOperations.SetData(item.TargetName, _ToVal(PRAEFIX_CREDSTOREY, itfr), false);
            }
            else
                return CItemImpl.DbgComplainType(item);
            return System.String.Empty;
        }

        public string DeleteItem(string id, CItem access = null, string usage = "")
        {
            LicenseOperations.SetData(id, "", false);
            return System.String.Empty;
        }

        public IEnumerable<CItem> GetItems(CItem access = null, string filter = "")
        {
            throw new NotImplementedException();
        }


        #endregion

        #region SQL-CredStore 

        public static readonly char PRAEFIX_CREDSTORE_SEPARATOR = ':';

        public static readonly string CREDSTOREKEY_EOUT = "5E46FC0C-A220-4EB9-B647-C62000FE0922";
        public static readonly string CREDSTOREKEY_EIN = "8FF8900E-1D9C-4A6E-B040-81DFF3A02BF5";
        public static readonly string CREDSTOREKEY_SQL = "F5B5B68D-487C-4839-8AA2-E7DF4F0DA42D";
        public static readonly string CREDSTOREKEY_PWD = "8F35CFA4-8821-48D0-91A8-A4ACD5506FC6";

        public static readonly string CREDSTOREKEY_EUL = "B958A9AA-5635-482D-B13D-056D91AE9CCA";
        public static readonly string CREDSTOREKEY_AUL = "013ECF5E-F4DD-4EB8-908A-DAAAAF428005";

        public static readonly string PRAEFIX_CREDSTOREY = "ASRY";
        private static readonly int MAX_DB_PWD_LENGTH = 40;

        private static string _ToVal(string slot, CItemImpl item)
        {
            if (item.Password == null || item.Password.Length == 0)
            {
                return System.String.Empty;
            }
            else
            {
                item.Blob = DPUtils.SecureStringToBytes(item.Password, true);
                SlotStrings.Merge(item.Blob);
                item.Blob = DPUtils.AddPad16(item.Blob);
            }
            return Convert.ToBase64String(item.Blob).SetPrefix(slot, SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR);
        }

        #endregion
    }

    /// <summary>
    /// Slot Merging <=> XOR
    /// </summary>
    static internal class SlotStrings
    {
        #region global constants

        public static readonly char PRAEFIX_CREDSTORE_SEPARATOR = ':';
        public static readonly string PRAEFIX_CREDSTORE_FILTER = "*";
        public static readonly string PRAEFIX_CREDSTORE = "ASR";
        public static readonly string PRAEFIX_CREDSTORE0 = PRAEFIX_CREDSTORE + '0';
        public static readonly string PRAEFIX_CREDSTOREX = PRAEFIX_CREDSTORE + 'X';
        public static readonly string PRAEFIX_CREDSTORE_CURR = PRAEFIX_CREDSTORE0;

        public static readonly string PRAEFIX_CREDSTOREY = PRAEFIX_CREDSTORE + 'Y';
        public static readonly string PRAEFIX_CREDSTOREV = PRAEFIX_CREDSTORE + 'V';

        #endregion

        #region Extentions

        public static bool IsCREDSTOREY(string key)
        {
            string kp = key.GetPrefix(PRAEFIX_CREDSTORE_SEPARATOR);
            return kp.Equals(PRAEFIX_CREDSTOREY, StringComparison.OrdinalIgnoreCase);
        }
        public static bool IsCREDSTOREV(string key)
        {
            string kp = key.GetPrefix(PRAEFIX_CREDSTORE_SEPARATOR);
            return kp.Equals(PRAEFIX_CREDSTOREV, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region XOR Helpers

        static byte Merge(byte b, int idx)
        {
            byte c = (new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 })[idx % 16];
            return (byte)(b ^ c);
        }

        static internal void Merge(byte[] stream, int offset = 0, int len = 0)
        {
            if (offset < 0) offset = 0;
            if (offset > stream.Length) offset = stream.Length;
            if (len <= 0 || len > stream.Length - offset) len = stream.Length - offset;
            for (int i = 0; i < len; ++i)
            {
                stream[i + offset] = Merge(stream[i + offset], i);
            }
        }

        static internal void Merge(byte[] stream1, byte[] stream2, int offset = 0, int len = 0)
        {
            if (stream2 == null || stream2.Length == 0) return;
            if (offset < 0) offset = 0;
            if (offset > stream1.Length) offset = stream1.Length;
            if (len <= 0 || len > stream1.Length - offset) len = stream1.Length - offset;
            int sLen = stream2.Length;
            for (int i = offset; i < len + offset; ++i)
            {
                stream1[i] ^= stream2[i % sLen];
            }
        }

        #endregion
    }

}
