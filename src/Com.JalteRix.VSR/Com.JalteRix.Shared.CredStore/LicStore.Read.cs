/*
 * Reads license-backed entries: LicenseOperations supplies the raw value for an id, which is
 * decoded into a CItem holding the secret as its password.
 */
using System;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.BE.License;

namespace Com.JalteRix.Shared.CredStore {
    internal partial class LicStore : IPwdStore {
        public CItem GetItem(string id, CItem access = null, string usage = "") {
            string error = "";
            return GetItem(id, out error, access, usage);
        }

        /// <summary>
        /// error is always set to empty, and decoding failures surface as exceptions instead, such
        /// as FormatException for invalid Base64.
        /// </summary>
        public CItem GetItem(string id, out string error, CItem access = null, string usage = "") {
            error = "";
            var _val = LicenseOperations.GetData(id);
            return _FromVal(id, _val, usage);
        }

        /// <summary>
        /// A null or empty value yields an empty password. Otherwise the text after the separator
        /// is Base64-decoded, the leading bytes counted by RemovePad16 are cut off, and the rest is
        /// Merge-d into the password. A copy is returned because the using block disposes the
        /// working item.
        /// </summary>
        private static CItem _FromVal(string name, string value, string target) {
            var _pad16 = value?.GetPrefix(LicStore.PRAEFIX_CREDSTORE_SEPARATOR);
            using (var _item = new CItemImpl(target, name)) {
                if (string.IsNullOrEmpty(value)) {
                    _item.Password = new System.Security.SecureString();
                } else {
                    var _scc = value.RemovePrefix(LicStore.PRAEFIX_CREDSTORE_SEPARATOR);
                    _item.Blob = Convert.FromBase64String(_scc);
                    int _pad16Is = DPUtils.RemovePad16(_item.Blob);
                    _item.Blob = _item.Blob.ArrayExcerpt(_pad16Is, _item.Blob.Length - _pad16Is);
                    SlotStrings.Merge(_item.Blob);
                    _item.Password = DPUtils.BytesToSecureString(_item.Blob, true);
                }
                return _item.Copy();
            }
        }
    }
}
