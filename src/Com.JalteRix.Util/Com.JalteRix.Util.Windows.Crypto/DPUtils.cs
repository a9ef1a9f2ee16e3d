using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows.Crypto
{
    /// <summary>
    /// Collection of helper methods for Data Protection API (DPAPI)
    /// </summary>
    public static class DPUtils
    {
        /// <summary>
        /// Make a Secure String copy of a string
        /// </summary>
        /// <param name="Input">URL, user name <em>etc.</em> to save as secure string</param>
        /// <returns>SecureString instance</returns>
        public static SecureString StringToSecureString(this string Input)
        {
            // Null or empty input yields an empty, read-only SecureString.
            SecureString box = new SecureString();
            if (!String.IsNullOrEmpty(Input))
            {
                foreach (char ch in Input.ToCharArray())
                {
                    box.AppendChar(ch);
                }
            }
            box.MakeReadOnly();
            return box;
        }

        /// <summary>
        /// Make secure string and clear the given characters array
        /// </summary>
        /// <param name="Input"></param>
        /// <returns></returns>
        public static SecureString TempCharsToSecureString(char[] Input)
        {
            SecureString box = new SecureString();
            if (Input != null)
            {
                for (int z = 0; z < Input.Length; z++)
                {
                    box.AppendChar(Input[z]);
                    // Each source char is zeroed right after it is copied, so Input is blank on
                    // return.
                    Input[z] = '\0';
                }
            }
            box.MakeReadOnly();
            return box;
        }

        /// <summary>
        /// Make a Secure String copy of a range of a UTF8 encoded bytes array
        /// </summary>
        /// <param name="Input">The almost secret bytes to save</param>
        /// <param name="useUTF8">Use UTF8 encoding? Otherwise Unicode</param>
        /// <returns>SecureString instance</returns>
        public static SecureString BytesToSecureString(byte[] Input, bool useUTF8 = true)
        {
            return BytesToSecureString(Input, 0, Input == null ? 0 : Input.Length, useUTF8);
        }


        public static SecureString BytesToSecureString(byte[] Input, int index, int count, bool useUTF8 = true)
        {
            SecureString box;
            if (Input == null || count == 0)
            {
                box = new SecureString();
            }
            else
            {
                // TempCharsToSecureString wipes the temporary char array from GetChars.
                box = TempCharsToSecureString((useUTF8 ? Encoding.UTF8 : Encoding.Unicode).GetChars(Input, index, count));
            }
            box.MakeReadOnly();
            return box;
        }

        /// <summary>
        /// Turn secure string into plain string.
        /// </summary>
        public static string SecureStringToString(SecureString value)
        {
            // Null maps to an empty string rather than an exception.
            if (value == null) return "";

            // wipe String from mem as soon as possible
            IntPtr valuePtr = IntPtr.Zero;
            try
            {

                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);

                // The returned managed string cannot be wiped; only the unmanaged copy is zeroed
                // in the finally.
                return Marshal.PtrToStringUni(valuePtr);

            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>
        /// Retrieve the secure string content.
        /// </summary>
        /// <param name="value">SecureString instance to access</param>
        /// <param name="useUTF8">Use UTF8 for return value?</param>
        /// <returns>UTF8 encoded byte array. Please make sure to call <see cref="DPUtils.CleanBytes(byte[])"/> when you're done with it.</returns>
        public static unsafe byte[] SecureStringToBytes(this SecureString value, bool useUTF8 = true)
        {
            if ((value == null) || (value.Length == 0))
            {
                // Never returns null: null or empty input gives an empty array.
                return new byte[0];
            }

            // required pointer for marshalling
            IntPtr buffer = IntPtr.Zero;
            Int32 numBytes = 0;
		    byte[] acceptedChars;

            // wipe String from mem as soon as possible
            try
            {
                buffer = Marshal.SecureStringToGlobalAllocUnicode(value);

                if (!useUTF8) {
                    // UTF-16 takes the two bytes per char as laid out in memory. For example, "ab"
                    // gives 4 bytes here but 2 in the UTF-8 branch.
                    numBytes = value.Length * 2;
                    acceptedChars = new byte[numBytes];
                    byte* bBuff = (byte*)buffer.ToPointer();
                    for (int i = 0; i < numBytes; i++)
                    {
                        acceptedChars[i] = *bBuff++;
                    }
                }
                else {
		            var charBuffer = new char[value.Length];

                    // marshal into char buffer
                    char* cBuff = (char*)buffer.ToPointer();
                    for (int i = 0; i < value.Length; i++)
                    {
                        charBuffer[i] = *cBuff++;
                    }

			        acceptedChars = Encoding.UTF8.GetBytes(charBuffer);
                    // The intermediate chars are wiped once they are encoded.
                    Array.Clear(charBuffer, 0, charBuffer.Length);
                }
                return acceptedChars;
            }

            // finally attempt to wipe password from memory right away
            finally
            {
                if (buffer != IntPtr.Zero)
                    Marshal.ZeroFreeGlobalAllocUnicode(buffer);
            }
        }

        /// <summary>
        /// Clear given byte array where it was used
        /// </summary>
        /// <param name="bytes">e.g. url, user, password from <see cref="DPUtils.SecureStringToBytes(SecureString, bool)"/></param>
        /// <remarks>Make sure to call this when handling sensitive user data, avoid swapfile traces</remarks>
        public static void CleanBytes(byte[] bytes)
        {
            if (bytes != null)
            {
                Array.Clear(bytes, 0, bytes.Length);
            }
        }

        public static void CleanChars(char[] chars)
        {
            if (chars != null) {
                Array.Clear(chars, 0, chars.Length);
            }
        }

        /// <summary>
        /// Generate a cryptographically stronger secure string using a pseudo-random number generator
        /// </summary>
        /// <param name="length">Length of password</param>
        /// <returns>SecureString instance</returns>
        public static SecureString GetRandomSecureString(int length)
        {
            using (RandomGenerator rg = new RandomGenerator())
            {
                // The 94 printable ASCII chars from 33 to 126, minus the backslash, give 93
                // entries.
                char[] sane = new char[37 + 28*2]; // 93
                for (int ch = 33; ch <= 126; ch++)
                {
                    if (ch != '\\')
                    {
                        // Chars below the backslash keep index ch - 33 (0..58). Those above shift
                        // down one to close the gap, so ']' (93) lands at 59 and '~' (126) at 92,
                        // filling the array exactly.
                        if (ch < '\\')
                            sane[ch - 33] = (char) ch;
                        else
                            sane[ch - 33 - 1] = (char) ch;
                    }
                }

                return StringToSecureString(rg.GetRandomString(length, sane));
            }
        }

        /// <summary>
        /// Get access to the (encrypted) value of the SecureString without having to decrypt it
        /// and assign it to a managed string yourself. This avoids storing it a memory location
        /// that the garbage collector has to track.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        /// <remarks>Constructor of the secure string will do its own thing and save the data into a
        /// location it manages on its own (and it will be "more secure" than a string if you maintain
        /// the data encrypted)</remarks>
        public static unsafe T Process<T>(this SecureString src, Func<byte[], T> func)
        {
            // Get the 'insecure' data into our own managed memory first, and then invoke the provided
            // function with that. Technically, the storage in this scope should not be considered any
            // more 'secure' or encrypted generically than the original handling of the SecureString.
            IntPtr ptr = IntPtr.Zero;
            byte[] bytes = null;

            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(src);
                byte* ptrBytes = (byte*)ptr.ToPointer();
                // Two bytes per char, matching the UTF-16 layout of the unmanaged copy.
                bytes = new byte[src.Length*2];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = *ptrBytes++;
                }

                // func gets a buffer that is zeroed once it returns, so it must not keep the
                // array.
                return func(bytes);
            }
            finally
            {
                // release the memory we allocated if we allocated it
                if (bytes != null)
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = (byte)0;
                    }
                }
                if (ptr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }
        }

        /// <summary>
        /// Add a length prefix and random byte padding to a plaintext byte sequence
        /// </summary>
        /// <param name="plainBytes">original cleartext value</param>
        /// <returns>input sequence padded with an 8 bit control prefix (blocklength + randombytes), and full length in multiples of 16</returns>
        public static byte[] AddPad16(byte[] plainBytes)
        {
            // Copy the byte sequences into one buffer
            int textlen = plainBytes.Length;

            //** always add a prefix byte indicating pad length
            var plen = (textlen + 1)%16;
            // plen2 is the number of random pad bytes (0..15) that makes header + pad + data a
            // multiple of 16. For example, 5 data bytes give plen 6 and plen2 10, for 16 bytes in
            // total. 15 data bytes give plen2 0, and an empty input gives plen2 15, so the result
            // is never shorter than 16 bytes.
            var plen2 = (16 - plen)%16;

            byte[] seq = new byte[plen2 + 1];
            // Created on first use, then shared by every later call.
            if (_myrand == null) _myrand = new RandomGenerator();
            _myrand.GetRandomBytes(seq);
            // The header keeps a random high nibble and stores plen2 in the low nibble for
            // RemovePad16; plen2 never exceeds 15, so it always fits.
            seq[0] = (byte)((seq[0] & 0xF0) + plen2);

            // padding + header +  data + padding
            var cipherBytes = new byte[textlen + plen2 + 1];
            
            Log.Util.DbgAssertFormat(cipherBytes.Length % 16 == 0, "Invalid padded output length: {0}", cipherBytes.Length);

            // The layout is the header byte, then plen2 random bytes, then the data, so the data
            // always starts at offset plen2 + 1.
            Array.Copy(seq, cipherBytes, plen2 + 1);
            Array.Copy(plainBytes, 0, cipherBytes, plen2 + 1, textlen);

            return cipherBytes;
        }

        /// <summary>
        /// Remove padding added by <see cref="DPUtils.AddPad16(byte[])"/>
        /// </summary>
        /// <param name="plainBytes">Byte array for clear-text</param>
        /// <returns>Padding length removed</returns>
        public static int RemovePad16(byte[] plainBytes)
        {
            // An empty buffer has no header; offset 0 lets callers decode zero bytes.
            if (plainBytes.Length == 0)
                return 0;

            if ((plainBytes.Length % 16) != 0)
                throw new Exception(String.Format("Invalid padded length: {0}", plainBytes.Length));
                    
            // Only the low nibble holds the pad length, so the returned offset is 1..16 and never
            // exceeds a length that is at least 16 here. For example, header 0x3A gives pad 10 and
            // offset 11.
            var padlen = plainBytes[0] & 0x0F;

            if (padlen >= 16)
                throw new Exception(String.Format("Invalid pad length: {0}", plainBytes.Length));
                    
            // The extra 1 skips the header byte, so the result is where the data starts.
            return padlen + 1;
        }

        /// <summary>
        /// static cache for helper
        /// </summary>
        private static RandomGenerator _myrand;
    }
}
