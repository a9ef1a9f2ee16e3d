/*
 * Builds a CStore over CredMan whose context encrypts passwords per target name. A target's slot
 * is what GetPrefix returns for ':'. With no slot or slot ASR, the password is kept as plain
 * bytes. Any other slot holds ConvertDP data keyed by a SHA-512 hash of the first secret mixed
 * with the padded target name, plus a SlotStrings.Merge pass. On write, names outside the current
 * slot move to ASR0, and reading and writing apply Merge and the key in mirrored order.
 */
using System;
using System.Security;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;

namespace Com.JalteRix.Shared.CredStore {
    internal class CredManStore : CStore {

        /// <summary>
        /// The context copies both secrets, so the caller may dispose its own instances.
        /// </summary>
        internal CredManStore(SecureString ctx1, SecureString ctx2) : base(new CredMan(), new CContext(ctx1, ctx2)) {
        }

        /// <summary>
        /// Same as the two-secret form, with no second secret.
        /// </summary>
        internal CredManStore(SecureString ctx1) : this(ctx1, null) {
        }

        private class CContext : ICredContext {
            internal CContext(SecureString ctx1, SecureString ctx2) {
                _Ctx1 = ctx1?.Copy();
                _Ctx2 = ctx2?.Copy();
            }

            /// <summary>
            /// Works on a CopyImpl so the fetched entry can be disposed afterwards. For non-ASR
            /// slots the blob is Merge-d in place before decryption, undoing the Merge that
            /// ConvertToStore applies after encryption. A null blob sets no password.
            /// </summary>
            public CItem ConvertFromStore(CItemImpl item) {
                if (item == null) {
                    return null;
                }
                CItemImpl _result = item.CopyImpl();
                var pad16 = _GetSlot(item.TargetName);
                if (string.IsNullOrEmpty(pad16) || pad16.Equals(SlotStrings.PRAEFIX_CREDSTORE, StringComparison.OrdinalIgnoreCase)) {
                    _result.Password = DPUtils.BytesToSecureString(item.Blob);
                } else if (item.Blob != null) {
                    var abPad16 = _Add16Bytes(item.TargetName, _Ctx1);
                    SlotStrings.Merge(item.Blob);
                    _result.Password = ConvertDP.GetPDString(item.Blob, abPad16);
                }
                return _result;
            }

            public string GetSlot(CItem item) {
                return _GetSlot(item.TargetName);
            }

            public string GetSlot(string key) {
                return _GetSlot(key);
            }

            /// <summary>
            /// These are the slots CStore.GetItems scans: ASR, whose entries it reports as old, and
            /// the current ASR0.
            /// </summary>
            public string[] GetSlots() {
                return new[] { SlotStrings.PRAEFIX_CREDSTORE, SlotStrings.PRAEFIX_CREDSTORE0, };
            }

            public string MakeSlotFilter(string slot) {
                return SlotStrings.PRAEFIX_CREDSTORE_FILTER.SetPrefix(slot, SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR);
            }

            /// <summary>
            /// Renaming happens before the slot is read, so the key is derived from the name that
            /// is actually stored. Because the key depends on the full target name, a renamed entry
            /// is re-encrypted by being written anew. A zero-length password in an encrypted slot
            /// skips both encryption and Merge.
            /// </summary>
            public CItemImpl ConvertToStore(CItem item) {
                if (item == null) {
                    return null;
                }
                CItemImpl _result = new CItemImpl(item);
                var renewSlot = _RenewSlot(item.TargetName);
                if (!string.IsNullOrEmpty(renewSlot)) {
                    Log.ASR.WarnFormat("Storing {0} ({1}) as {2}...", item.TargetName, item.UserName, renewSlot);
                    _result.TargetName = renewSlot;
                }
                var slot = _GetSlot(_result.TargetName);
                using (var pwd = item.Password) {
                    if (string.IsNullOrEmpty(slot) || slot.Equals(SlotStrings.PRAEFIX_CREDSTORE, StringComparison.OrdinalIgnoreCase)) {
                        _result.Blob = DPUtils.SecureStringToBytes(pwd);
                    } else if (pwd.Length > 0) {
                        var abPad16 = _Add16Bytes(_result.TargetName, _Ctx1);
                        _result.Blob = ConvertDP.PutPDData(pwd, abPad16);
                        SlotStrings.Merge(_result.Blob);
                    }
                    return _result;
                }
            }

            /// <summary>
            /// Returns the new target name, or empty to keep the current one. ASRY names are kept,
            /// and so are ASR0 names with text after the separator; these comparisons are
            /// case-sensitive. For example, "ASR0:" has length 5, which is not above 4+1, so it
            /// gets a fresh GUID. Otherwise the trimmed remainder from RemovePrefix is reused under
            /// ASR0.
            /// </summary>
            private string _RenewSlot(string key) {
                string _slot = _GetSlot(key);
                if (_slot.Equals(SlotStrings.PRAEFIX_CREDSTOREY))
                    return "";
                if (_slot.Equals(SlotStrings.PRAEFIX_CREDSTORE_CURR) && key.Trim().Length > _slot.Length + 1)
                    return "";
                string _guid = key.RemovePrefix(SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR).Trim();
                if (string.IsNullOrEmpty(_guid))
                    _guid = Guid.NewGuid().ToString();
                return _guid.SetPrefix(SlotStrings.PRAEFIX_CREDSTORE_CURR, SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR);
            }

            private string _GetSlot(string key) {
                return key.GetPrefix(SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR);
            }

            /// <summary>
            /// Derives the key from the full target name, not only its slot. The UTF-8 bytes are
            /// zero-padded to the next multiple of 16, always adding 1 to 16 bytes: 5 bytes become
            /// 16, and 16 become 32. The secret's 128 bytes, asserted in debug builds, are XORed
            /// with that block repeated, so only the first 128 padded bytes count. SHA-512 then
            /// yields a 64-byte key.
            /// </summary>
            private static byte[] _Add16Bytes(string slot, SecureString key) {
                var bytes = System.Text.Encoding.UTF8.GetBytes(slot);
                int len = bytes.Length;
                int newLen = len / 16 * 16 + 16;
                var slotMarker = new byte[newLen];
                Array.Copy(bytes, 0, slotMarker, 0, len);
                // Sixteen guarded writes cover the room newLen can leave after the name, which is
                // at most 16 bytes.
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                if (len < newLen) {
                    slotMarker[len++] = 0x00;
                }
                var keysecb = DPUtils.SecureStringToBytes(key, true);
                Log.Util.DbgAssertFormat(keysecb.Length == 128, "Unexpected bytes: {0}", keysecb.Length);
                SlotStrings.Merge(keysecb, slotMarker);
                return CryptoFactory.CreateSHA512().ComputeHash(keysecb);
            }

            /// <summary>
            /// _Ctx1 is the secret fed into _Add16Bytes.
            /// </summary>
            private SecureString _Ctx1;
            private SecureString _Ctx2;


            #region IDisposable Support
            private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

            protected virtual void Dispose(bool disposing) {
                if (!disposedValue) {
                    if (disposing) {
                        _Ctx1 = null;
                        _Ctx2 = null;
                    }

                    disposedValue = true;
                }
            }

            // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
            public void Dispose() {
                // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
                Dispose(true);
            }
            #endregion
        }

    }

}
