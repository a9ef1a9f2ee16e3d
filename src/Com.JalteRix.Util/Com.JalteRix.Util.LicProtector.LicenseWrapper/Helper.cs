/*
 * Converts strings to SecureString character by character, and back again through unmanaged memory
 * that is zeroed before it is released.
 */
using System;

using System.Security;

using System.Runtime.InteropServices;

namespace Com.JalteRix.Util.LicProtector.LicenseWrapper
{
    public class Helper
    {
        public static SecureString ConvertStringToSecureString(string StringValue)
        {
            SecureString SS = new SecureString();
            // Null, empty or whitespace-only input gives an empty SecureString, never null.
            if (string.IsNullOrWhiteSpace(StringValue) == true)
                return SS;
            foreach (char c in StringValue.ToCharArray())
                SS.AppendChar(c);
            return SS;
        }
        public static string SecureStringToString(SecureString value)
        {
            // Null maps to an empty string.
            if (value == null)
                return "";
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                // Runs after PtrToStringUni has built the managed copy, wiping the unmanaged
                // buffer.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
    }
}
