using System;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.BE.License;

namespace Com.JalteRix.Shared.CredStore {
    internal class LicStore : IPwdStore {
        internal LicStore() {
        }

        public CItem GetItem(string id, CItem access = null, string usage = "") {
            string error = "";
            return GetItem(id, out error, access, usage);
        }

        public CItem GetItem(string id, out string error, CItem access = null, string usage = "") {
            error = "";
            var _val = LicenseOperations.GetData(id);
            return _FromVal(id, _val, usage);
        }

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

        public static readonly char PRAEFIX_CREDSTORE_SEPARATOR = ':';
        public static readonly string CREDSTOREKEY_EOUT = "5E46FC0C-A220-4EB9-B647-C62000FE0922";
        public static readonly string CREDSTOREKEY_EIN = "8FF8900E-1D9C-4A6E-B040-81DFF3A02BF5";
        public static readonly string CREDSTOREKEY_SQL = "F5B5B68D-487C-4839-8AA2-E7DF4F0DA42D";
        public static readonly string CREDSTOREKEY_PWD = "8F35CFA4-8821-48D0-91A8-A4ACD5506FC6";
        public static readonly string CREDSTOREKEY_EUL = "B958A9AA-5635-482D-B13D-056D91AE9CCA";
        public static readonly string CREDSTOREKEY_AUL = "013ECF5E-F4DD-4EB8-908A-DAAAAF428005";
        public static readonly string PRAEFIX_CREDSTOREY = "ASRY";
    }
}
