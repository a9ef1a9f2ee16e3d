/*
 * Stores credential items as entries in the license data. Each item's password becomes a padded,
 * base64-encoded blob with a slot tag in front, written through LicenseOperations.SetData under
 * the item's target name. The two static init methods create a random password for the end-user or
 * the admin key, store it the same way, and then reset the matching user items.
 */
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
    internal partial class LicStore : ICredStore, IPwdStore
    {
        internal LicStore() { }

        #region Initialization

        internal static bool InitEndUserData()
        {
            return InitUserData(CREDSTOREKEY_EUL);
        }

        internal static bool InitAdminUserData()
        {
            return InitUserData(CREDSTOREKEY_AUL);
        }

        /// <summary>
        /// Stores a new random password of MAX_DB_PWD_LENGTH characters under credStoreKey, then
        /// resets the end-user or admin items that match the key. Returns false when SetData fails
        /// or the key is neither of the two. The using block disposes the item on every path.
        /// </summary>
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

        /// <summary>
        /// Only CItemImpl items are stored. The SetData result is not checked, so a matching type
        /// always returns an empty string. Any other type gets the text produced by
        /// CItemImpl.DbgComplainType.
        /// </summary>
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

        /// <summary>
        /// Clears the entry by storing an empty string under id. access and usage are ignored.
        /// </summary>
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
        /// <summary>
        /// Length passed to GetRandomSecureString when InitUserData creates a new password.
        /// </summary>
        private static readonly int MAX_DB_PWD_LENGTH = 40;

        /// <summary>
        /// A null or empty password yields an empty string, so the stored value ends up empty, as
        /// in DeleteItem. Otherwise the password bytes replace item.Blob, go through
        /// SlotStrings.Merge and AddPad16, and are base64-encoded with slot and the separator set
        /// in front.
        /// </summary>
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
}
