/*
 * Encrypts and decrypts strings, SecureStrings and byte arrays in two families. The PM methods pad
 * data to whole 16-byte blocks and encrypt it in place with the private ProtectedMemory. The PD
 * methods use Windows DPAPI through ProtectedData with an optional entropy array. useUTF8 picks
 * UTF-8 or UTF-16 text, results travel as Base64 or raw bytes, and a Get call must use the same
 * encoding, and for PD the same scope and entropy, as its Put call. Failures are logged and come
 * back as empty values, and temporary plaintext buffers are wiped with DPUtils helpers.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Com.JalteRix.Util.Windows.Crypto
{
    public class ConvertDP
    {
        /// <summary>
        /// NEW_USER has the same value as UserScope, so the two cannot be told apart at runtime.
        /// </summary>
        public enum DPScope { UserScope, MachineScope, ProcessScope, NEW_USER = UserScope };

        private static MemoryProtectionScope _ToPMScope(DPScope scope)
        {
            switch (scope)
            {
                case DPScope.UserScope:
                    return MemoryProtectionScope.SameLogon;
                case DPScope.MachineScope:
                    return MemoryProtectionScope.CrossProcess;
                case DPScope.ProcessScope:
                default:
                    return MemoryProtectionScope.SameProcess;
            }
        }
        /// <summary>
        /// DataProtectionScope has only CurrentUser and LocalMachine, so ProcessScope and any
        /// unlisted value map to CurrentUser. LocalMachine data can be decrypted by any account on
        /// the computer, CurrentUser data only by the same user.
        /// </summary>
        private static DataProtectionScope _ToPDScope(DPScope scope)
        {
            switch (scope)
            {
                case DPScope.UserScope:
                    return DataProtectionScope.CurrentUser;
                case DPScope.MachineScope:
                    return DataProtectionScope.LocalMachine;
                case DPScope.ProcessScope:
                default:
                    return DataProtectionScope.CurrentUser;
            }
        }

        // PM method.

        // PUT ProtectedMemory
        public static String PutPMString(string content, DPScope dpscope, bool useUTF8 = true)
        {
            MemoryProtectionScope pmScope = _ToPMScope(dpscope);
            Encoding enc = useUTF8 ? Encoding.UTF8 : Encoding.Unicode;
            try
            {
                // The padded buffer must hold whole 16-byte blocks because ProtectedMemory
                // encrypts without cipher padding. The Base64 text is the input GetPMString and
                // GetPMClearString expect.
                byte[] inputBytesUTF = DPUtils.AddPad16(enc.GetBytes(content));
                ProtectedMemory.Protect(inputBytesUTF, pmScope);
                return Convert.ToBase64String(inputBytesUTF);
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error putting string: " + e.Message);
                return "";
            }
        }
        /// <summary>
        /// Keeps the text out of managed strings. The plain bytes are wiped right after padding and
        /// again in finally in case padding throws, and the protected buffer is wiped once its
        /// Base64 copy exists. This relies on AddPad16 returning a new array, since PlainBytes is
        /// cleared before OutBytes is encrypted.
        /// </summary>
        public static String PutPMString(SecureString content, DPScope dpscope, bool useUTF8 = true)
        {
            // OUT string
            byte[] OutBytes = null;
            byte[] PlainBytes = null;
            try
            {
                MemoryProtectionScope pmScope = _ToPMScope(dpscope);

                PlainBytes = DPUtils.SecureStringToBytes(content, useUTF8);
                OutBytes = DPUtils.AddPad16(PlainBytes);
                DPUtils.CleanBytes(PlainBytes);

                ProtectedMemory.Protect(OutBytes, pmScope);
                return Convert.ToBase64String(OutBytes);
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error putting string: " + e.Message);
                return "";
            }
            finally
            {
                DPUtils.CleanBytes(PlainBytes);
                DPUtils.CleanBytes(OutBytes);
            }
        }

        /// <summary>
        /// Returns the padded, encrypted buffer itself rather than Base64, for use with GetPMBytes.
        /// The caller's content array is left untouched.
        /// </summary>
        public static byte[] PutPMBytes(byte[] content, DPScope dpscope)
        {
            MemoryProtectionScope pmScope = _ToPMScope(dpscope);
            try
            {
                byte[] inputBytesUTF = DPUtils.AddPad16(content);
                ProtectedMemory.Protect(inputBytesUTF, pmScope);
                return inputBytesUTF;
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error putting bytes: " + e.Message);
                return new byte[] { };
            }
        }

        /// <summary>
        /// Encrypts in place without padding, so data must already be a multiple of 16 bytes;
        /// errors are not caught and reach the caller.
        /// </summary>
        public static void PutPMRaw(byte[] data, DPScope dpscope)
        {
            MemoryProtectionScope pmScope = _ToPMScope(dpscope);
            ProtectedMemory.Protect(data, pmScope);
        }

        // GET ProtectedMemory
        public static SecureString GetPMString(SecureString base64content, DPScope dpscope, bool useUTF8 = true)
        {
            // The Base64 text is first turned into an ordinary managed string.
            return GetPMString(DPUtils.SecureStringToString(base64content), dpscope, useUTF8);
        }
        public static SecureString GetPMString(string base64content, DPScope dpscope, bool useUTF8 = true)
        {
            char[] atcOut = null;
            byte[] InBytes = null;
            try
            {
                MemoryProtectionScope pmScope = _ToPMScope(dpscope);
                InBytes = Convert.FromBase64String(base64content);
                // Lengths that are not whole 16-byte blocks are refused before decrypting, since
                // the cipher cannot process them.
                if (InBytes.Length % 16 != 0)
                {
                    throw new Exception(String.Format("Invalid padded input length: {0}", InBytes.Length));
                }
                ProtectedMemory.Unprotect(InBytes, pmScope);
                // RemovePad16 returns where the text starts, and only bytes from offset to the end
                // are decoded; for example, offset 5 in a 32-byte buffer decodes 27 bytes.
                int offset = DPUtils.RemovePad16(InBytes);
                Encoding enc = useUTF8 ? Encoding.UTF8 : Encoding.Unicode;
                atcOut = enc.GetChars(InBytes, offset, InBytes.Length - offset);
                return DPUtils.TempCharsToSecureString(atcOut);
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error getting string: " + e.Message);
                // Any failure, including bad Base64, gives an empty SecureString that callers
                // cannot tell apart from empty text.
                return new SecureString();
            }
            finally
            {
                DPUtils.CleanChars(atcOut);
                DPUtils.CleanBytes(InBytes);
            }
        }

        // GET ProtectedMemory
        public static string GetPMClearString(string base64content, DPScope dpscope, bool useUTF8 = true)
        {
            // Decodes like GetPMString but returns a managed string, so only the byte buffer can
            // be wiped.
            byte[] InBytes = null;
            try
            {
                MemoryProtectionScope pmScope = _ToPMScope(dpscope);
                InBytes = Convert.FromBase64String(base64content);
                if (InBytes.Length % 16 != 0)
                {
                    throw new Exception(String.Format("Invalid padded input length: {0}", InBytes.Length));
                }
                ProtectedMemory.Unprotect(InBytes, pmScope);
                int offset = DPUtils.RemovePad16(InBytes);
                Encoding enc = useUTF8 ? Encoding.UTF8 : Encoding.Unicode;
                return enc.GetString(InBytes, offset, InBytes.Length - offset);
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error getting string: " + e.Message);
                return "";
            }
            finally
            {
                DPUtils.CleanBytes(InBytes);
            }
        }

        public static byte[] GetPMBytes(byte[] content, DPScope dpscope)
        {
            byte[] OutBytes = null, InBytes = null;
            try
            {
                MemoryProtectionScope pmScope = _ToPMScope(dpscope);
                if (content.Length % 16 != 0)
                {
                    throw new Exception(String.Format("Invalid padded input length: {0}", content.Length));
                }
                // A copy is decrypted, so the caller's buffer stays encrypted and can be read
                // again. The copy is wiped in finally, while OutBytes is returned as plaintext
                // without the padding.
                InBytes = new byte[content.Length];
                Array.Copy(content, InBytes, InBytes.Length);
                ProtectedMemory.Unprotect(InBytes, pmScope);
                int offset = DPUtils.RemovePad16(InBytes);
                OutBytes = new byte[InBytes.Length - offset];
                Array.Copy(InBytes, offset, OutBytes, 0, OutBytes.Length);
                return OutBytes;
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error getting bytes: " + e.Message);
                return new byte[] { };
            }
            finally
            {
                DPUtils.CleanBytes(InBytes);
            }
        }

        /// <summary>
        /// Decrypts in place. The padding from the Put methods stays in the buffer, and errors
        /// reach the caller.
        /// </summary>
        public static void GetPMRaw(byte[] data, DPScope dpscope)
        {
            MemoryProtectionScope pmScope = _ToPMScope(dpscope);
            ProtectedMemory.Unprotect(data, pmScope);
        }

        // PD methods.

        // PUT ProtectedData
        public static String PutPDString(SecureString content, SecureString context, DPScope dpscope, bool useUTF8 = true)
        {
            // The context becomes DPAPI entropy that Unprotect must receive byte for byte, so a
            // SecureString context needs the same useUTF8 value on both sides.
            byte[] contextBytes = DPUtils.SecureStringToBytes(context, useUTF8);
            return PutPDString(DPUtils.SecureStringToBytes(content, useUTF8), contextBytes, dpscope);
        }
        public static String PutPDString(SecureString content, byte[] context, DPScope dpscope, bool useUTF8 = true)
        {
            return PutPDString(DPUtils.SecureStringToBytes(content, useUTF8), context, dpscope);
        }

        public static String PutPDString(string content, SecureString context, DPScope dpscope, bool useUTF8 = true)
        {
            byte[] contextBytes = DPUtils.SecureStringToBytes(context, useUTF8);
            Encoding enc = useUTF8 ? Encoding.UTF8 : Encoding.Unicode;
            return PutPDString(enc.GetBytes(content), contextBytes, dpscope);
        }
        /// <summary>
        /// A failed PutPDData returns an empty array, whose Base64 form is the empty string.
        /// </summary>
        public static String PutPDString(byte[] content, byte[] context, DPScope dpscope)
        {
            return Convert.ToBase64String(PutPDData(content, context, dpscope));
        }
        public static byte[] PutPDData(SecureString content, byte[] context, DPScope dpscope = DPScope.UserScope, bool useUTF8 = true)
        {
            return PutPDData(DPUtils.SecureStringToBytes(content, useUTF8), context, dpscope);
        }
        /// <summary>
        /// Content and context are wiped in finally, so caller-supplied arrays come back zeroed and
        /// cannot be reused, for example as entropy for a later GetPD call.
        /// </summary>
        public static byte[] PutPDData(byte[] content, byte[] context, DPScope dpscope)
        {
            try
            {
                DataProtectionScope pdScope = _ToPDScope(dpscope);
                return ProtectedData.Protect(content, context, pdScope);
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error putting string: " + e.Message);
                return new byte[] { };
            }
            finally
            {
                DPUtils.CleanBytes(content);
                DPUtils.CleanBytes(context);
            }
        }

        // GET ProtectedData
        public static SecureString GetPDString(SecureString base64content, SecureString context, DPScope dpscope, bool useUTF8 = true)
        {
            return GetPDString(DPUtils.SecureStringToString(base64content), context, dpscope, useUTF8);
        }
        public static SecureString GetPDString(string base64content, SecureString context, DPScope dpscope, bool useUTF8 = true)
        {
            byte[] contextBytes = DPUtils.SecureStringToBytes(context, useUTF8);
            return GetPDString(base64content, contextBytes, dpscope, useUTF8);
        }
        public static SecureString GetPDString(string base64content, byte[] context, DPScope dpscope, bool useUTF8 = true)
        {
            try
            {
                // Only Base64 errors are caught here; decryption errors are handled by the byte
                // overload.
                byte[] SourceBytes = Convert.FromBase64String(base64content);
                return GetPDString(SourceBytes, context, dpscope, useUTF8);
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error getting Base64 string: " + e.Message);
                return new SecureString();
            }
        }

        /// <summary>
        /// Returns an empty SecureString after logging when the data belongs to another user or
        /// machine, was protected with other entropy, or is damaged. The context array is wiped
        /// afterwards, as in PutPDData.
        /// </summary>
        public static SecureString GetPDString(byte[] encBytes, byte[] context, DPScope dpscope = DPScope.UserScope, bool useUTF8 = true)
        {
            byte[] plaintxtbytes = null;
            char[] atcOut = null;
            try
            {
                DataProtectionScope pdScope = _ToPDScope(dpscope);
                plaintxtbytes = ProtectedData.Unprotect(encBytes, context, pdScope);
                Encoding enc = useUTF8 ? Encoding.UTF8 : Encoding.Unicode;
                atcOut = enc.GetChars(plaintxtbytes);
                return DPUtils.TempCharsToSecureString(atcOut);
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error getting string: " + e.Message);
                return new SecureString();
            }
            finally
            {
                DPUtils.CleanBytes(context);
                DPUtils.CleanBytes(plaintxtbytes);
                DPUtils.CleanChars(atcOut);
            }
        }

        // GET String
        public static string GetPDClearString(string base64content, SecureString context, DPScope dpscope, bool useUTF8 = true)
        {
            byte[] contextBytes = DPUtils.SecureStringToBytes(context, useUTF8);
            return GetPDClearString(base64content, contextBytes, dpscope, useUTF8);
        }
        /// <summary>
        /// Returns the plaintext as a managed string. A Base64 or DPAPI failure gives an empty
        /// string, and the context array is wiped either way.
        /// </summary>
        public static string GetPDClearString(string base64content, byte[] context, DPScope dpscope, bool useUTF8 = true)
        {
            byte[] plaintxtbytes = null;
            try
            {
                DataProtectionScope pdScope = _ToPDScope(dpscope);
                plaintxtbytes = ProtectedData.Unprotect(Convert.FromBase64String(base64content), context, pdScope);
                Encoding enc = useUTF8 ? Encoding.UTF8 : Encoding.Unicode;
                return enc.GetString(plaintxtbytes);
            }
            catch (Exception e)
            {
                Logging.Log.Util.Error("Error getting Base64 string: " + e.Message);
                return "";
            }
            finally
            {
                DPUtils.CleanBytes(context);
                DPUtils.CleanBytes(plaintxtbytes);
            }
        }

        // .NET 10 has no ProtectedMemory: the buffer (a multiple of 16 bytes) is encrypted in place with a key of
        // this process, whatever the scope.
        private enum MemoryProtectionScope { SameProcess, CrossProcess, SameLogon }

        private static class ProtectedMemory
        {
            /// <summary>
            /// Created once when the class is first used, so protected buffers decrypt only within
            /// the same process run.
            /// </summary>
            private static readonly byte[] _key = RandomNumberGenerator.GetBytes(32);

            public static void Protect(byte[] data, MemoryProtectionScope scope) { _Crypt(data, true); }

            public static void Unprotect(byte[] data, MemoryProtectionScope scope) { _Crypt(data, false); }

            private static void _Crypt(byte[] data, bool encrypt)
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = _key;
                    var iv = new byte[16];
                    // PaddingMode.None keeps the output the same length as the input, so BlockCopy
                    // can write it back into data; that write-back is what makes Protect and
                    // Unprotect work in place.
                    var result = encrypt ? aes.EncryptCbc(data, iv, PaddingMode.None) : aes.DecryptCbc(data, iv, PaddingMode.None);
                    Buffer.BlockCopy(result, 0, data, 0, data.Length);
                }
            }
        }
    }
}
