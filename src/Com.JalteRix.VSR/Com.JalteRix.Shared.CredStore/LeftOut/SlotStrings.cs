/*
 * Holds the slot names used as target-name prefixes before ':' and the byte-mixing helpers applied
 * to stored blobs and key material. The current slot is an alias of ASR0. Changing it therefore
 * moves where CredManStore writes and which slot CStore.GetItems treats as current.
 */
using System;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Shared.CredStore {
    internal static class SlotStrings {
        public static readonly char PRAEFIX_CREDSTORE_SEPARATOR = ':';
        public static readonly string PRAEFIX_CREDSTORE_FILTER = "*";
        public static readonly string PRAEFIX_CREDSTORE = "ASR";
        public static readonly string PRAEFIX_CREDSTORE0 = "ASR0";
        public static readonly string PRAEFIX_CREDSTOREX = "ASRX";
        public static readonly string PRAEFIX_CREDSTORE_CURR = PRAEFIX_CREDSTORE0;
        public static readonly string PRAEFIX_CREDSTOREY = "ASRY";
        public static readonly string PRAEFIX_CREDSTOREV = "ASRV";

        /// <summary>
        /// Checks a key's prefix against ASRY without regard to case; IsCREDSTOREV does the same
        /// for ASRV.
        /// </summary>
        public static bool IsCREDSTOREY(string key) {
            return key.GetPrefix(SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR).Equals(SlotStrings.PRAEFIX_CREDSTOREY, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCREDSTOREV(string key) {
            return key.GetPrefix(SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR).Equals(SlotStrings.PRAEFIX_CREDSTOREV, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// XORs one byte with a 16-entry table at position idx mod 16.
        /// </summary>
        private static byte Merge(byte b, int idx) {
            byte[] scc = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte m = scc[idx % (scc.Length - 0)];
            return (byte)(b ^ m);
        }

        /// <summary>
        /// XORs bytes in place, counting the table index from offset. Offset is clamped to
        /// 0..Length, and a len that is zero, negative or past the end means the rest of the array.
        /// For example, length 10, offset 4 and len 20 touch bytes 4 to 9 with entries 0 to 5; a
        /// second identical call restores them.
        /// </summary>
        internal static void Merge(byte[] stream, int offset = 0, int len = 0) {
            if (offset < 0) {
                offset = 0;
            }
            if (offset > stream.Length) {
                offset = stream.Length;
            }
            if (len <= 0 || (len + offset) > stream.Length) {
                len = stream.Length - offset;
            }
            for (int i = 0; i < len; ++i) {
                stream[i + offset] = Merge(stream[i + offset], i);
            }
        }

        /// <summary>
        /// XORs stream1 in place with stream2 repeated, indexed by absolute position; with a
        /// 16-byte stream2, byte 20 takes stream2[4]. A null or empty stream2 changes nothing.
        /// </summary>
        internal static void Merge(byte[] stream1, byte[] stream2, int offset = 0, int len = 0) {
            if (stream2 == null || stream2.Length == 0) {
                return;
            }
            if (offset < 0) {
                offset = 0;
            }
            if (offset >= stream1.Length) {
                offset = stream1.Length;
            }
            if (len <= 0 || (len + offset) > stream1.Length) {
                len = stream1.Length - offset;
            }
            int s2len = stream2.Length;
            for (int i = offset; i < len + offset; ++i) {
                stream1[i] ^= stream2[i % s2len];
            }
        }
    }

    /// <summary>
    /// Context for read-only stores that turns a raw stored entry into the item handed to callers.
    /// </summary>
    interface IPwdContext : IDisposable {
        CItem ConvertFromStore(CItemImpl item);
    }

    /// <summary>
    /// Adds slot naming and the write direction used by CStore; ConvertFromStore must undo
    /// ConvertToStore.
    /// </summary>
    interface ICredContext : IPwdContext {
        string GetSlot(CItem item);
        string GetSlot(string key);
        string[] GetSlots();
        string MakeSlotFilter(string slot);
        CItemImpl ConvertToStore(CItem item);
    }
}
