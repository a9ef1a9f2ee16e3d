/*
 * Turns a credential's password and a key into two base64 lines, each byte-mixed by
 * SlotStrings.Merge first. DeserializeItem reverses both steps. It writes the password into the
 * caller's token and returns the key.
 */
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using System;
using System.Linq;
using System.Security;

namespace Com.JalteRix.Shared.CredStore
{
    internal static class TokenStore
    {
        /// <summary>
        /// Produces "blob\r\nkey". A null item or key leaves its line empty, so a null item with a
        /// key gives "\r\n" followed by the key's encoding.
        /// </summary>
        internal static string SerializeItem(CItem item, SecureString key)
        {
            string b_blob = "";
            if(item!=null)
            {
                using(CItemImpl token = new CItemImpl(null) )
                {
                    token.Blob = DPUtils.SecureStringToBytes(item.Password);
                    // Mixing happens in place before encoding; DeserializeItem applies the same
                    // Merge after decoding to restore the bytes.
                    SlotStrings.Merge(token.Blob);
                    b_blob = StrHelper.EncodeToBase64(token.Blob);
                }
            }
            string b_key = "";
            if (key != null)
            {
                using (CItemImpl token = new CItemImpl(null))
                {
                    token.Blob = DPUtils.SecureStringToBytes(key);
                    SlotStrings.Merge(token.Blob);
                    b_key = StrHelper.EncodeToBase64(token.Blob);
                }
            }
            return string.Join("\r\n", new string[] { b_blob, b_key });
        }

        /// <summary>
        /// The token is cleared first, so a short or empty input never leaves a stale password in
        /// it.
        /// </summary>
        internal static SecureString DeserializeItem(string data, CItemImpl token)
        {
            token.Clear();
            // Empty input gives a cleared token and an empty key, never null.
            if (string.IsNullOrEmpty(data))
                return new SecureString();
            string b_blob = "";
            string b_key = "";
            // Splitting on '\n' and trimming also strips the '\r' that SerializeItem writes.
            // "A\r\nB" becomes "A" and "B".
            var stuff = data.Split('\n');
            if (stuff.Length > 0)
                b_blob = stuff[0].Trim();
            if (stuff.Length > 1)
                b_key = stuff[1].Trim();
            if(!string.IsNullOrEmpty(b_blob))
                using (CItemImpl it = new CItemImpl(null))
                {
                    it.Blob = StrHelper.DecodeFromBase64(b_blob);
                    SlotStrings.Merge(it.Blob);
                    token.Password = DPUtils.BytesToSecureString(it.Blob);
                }
            // A missing or empty second line returns an empty SecureString rather than null.
            if (!string.IsNullOrEmpty(b_key))
                using (CItemImpl it = new CItemImpl(null))
                {
                    it.Blob = StrHelper.DecodeFromBase64(b_key);
                    SlotStrings.Merge(it.Blob);
                    return DPUtils.BytesToSecureString(it.Blob);
                }
            else
                return new SecureString();
        }
    }
}
