/*
 * Holds the slot prefixes that lead a key before the ':' separator and marks which slot is
 * current. Adds checks that classify a key by that prefix. Adds in-place XOR routines over byte
 * buffers, which TokenStore applies both before encoding and after decoding.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using System;

namespace Com.JalteRix.Shared.CredStore
{
    internal static class SlotStrings
    {
        public static readonly char PRAEFIX_CREDSTORE_SEPARATOR = ':';
        public static readonly string PRAEFIX_CREDSTORE_FILTER = "*";
        public static readonly string PRAEFIX_CREDSTORE = "ASR";
        public static readonly string PRAEFIX_CREDSTORE0 = "ASR0";
        public static readonly string PRAEFIX_CREDSTOREX = "ASRX";
        /// <summary>
        /// This is an alias rather than a distinct slot, and CStore suppresses its leftover warning
        /// only for this value.
        /// </summary>
        public static readonly string PRAEFIX_CREDSTORE_CURR = PRAEFIX_CREDSTORE0;
        public static readonly string PRAEFIX_CREDSTOREY = "ASRY";
        public static readonly string PRAEFIX_CREDSTOREV = "ASRV";

        /// <summary>
        /// True when StrHelper.GetPrefix with ':' yields "ASRY" in any letter case.
        /// </summary>
        public static bool IsCREDSTOREY(string key)
        {
            string praefix = StrHelper.GetPrefix(key, PRAEFIX_CREDSTORE_SEPARATOR);
            return praefix.Equals(PRAEFIX_CREDSTOREY, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCREDSTOREV(string key)
        {
            string praefix = StrHelper.GetPrefix(key, PRAEFIX_CREDSTORE_SEPARATOR);
            return praefix.Equals(PRAEFIX_CREDSTOREV, StringComparison.OrdinalIgnoreCase);
        }

        #region Key Utils
        /// <summary>
        /// XORs one byte with the table entry at idx modulo 16, so the pattern repeats every 16
        /// bytes.
        /// </summary>
        private static byte Merge(byte b, int idx)
        {
            byte[] buf = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            int offset = idx % buf.Length;
            byte bm = buf[offset];
            return (byte)(b ^ bm);
        }

        /// <summary>
        /// Clamps offset into 0..Length, and treats len ≤ 0 or a too-large len as the rest of the
        /// buffer. The pattern index counts from offset, not from the buffer start: with length 10,
        /// offset 4 and len 0, bytes 4..9 use entries 0..5. Since XOR undoes itself, a second call
        /// with the same arguments restores the input.
        /// </summary>
        internal static void Merge(byte[] stream, int offset = 0, int len = 0)
        {
            if (offset < 0) offset = 0;
            if (offset > stream.Length) offset = stream.Length;
            if (len <= 0 || (len > stream.Length - offset)) len = stream.Length - offset;
            for (int i = 0; i < len; ++i)
            {
                stream[i + offset] = Merge(stream[i + offset], i);
            }
        }
        /// <summary>
        /// An empty or null stream2 leaves stream1 unchanged. The index into stream2 is the
        /// absolute position i modulo its length: with offset 2, len 3 and a 4-byte stream2, bytes
        /// 2, 3 and 4 use stream2[2], [3] and [0].
        /// </summary>
        internal static void Merge(byte[] stream1, byte[] stream2, int offset = 0, int len = 0)
        {
            if (stream2 == null || stream2.Length==0)
                return;
            if (offset < 0) offset = 0;
            if (offset > stream1.Length) offset = stream1.Length;
            if (len <= 0 || (len > stream1.Length - offset)) len = stream1.Length - offset;
            int s2len = stream2.Length;
            for (int i = offset; i < len+offset; ++i)
            {
                stream1[i] = (byte)(stream1[i] ^ stream2[i % s2len]);
            }
        }
        #endregion


    }
}
