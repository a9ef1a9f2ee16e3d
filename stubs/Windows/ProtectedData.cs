// Stand-in of DPAPI: AES-GCM with a key file per user (CurrentUser) or per machine (LocalMachine) under
// <VSR_WINDOWS_ROOT>/dpapi; the entropy is authenticated data, so another entropy or scope does not unprotect.
using System.IO;
using VSR.Stubs.Windows;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser = 0,
        LocalMachine = 1
    }

    public static class ProtectedData
    {
        private const int NONCE = 12, TAG = 16;

        static byte[] _Key(DataProtectionScope scope)
        {
            var name = scope == DataProtectionScope.LocalMachine ? "machine" : "user-" + WindowsRoot.SafeName(Environment.UserName);
            var file = Path.Combine(WindowsRoot.Folder("dpapi"), name + ".key");
            lock (typeof(ProtectedData))
            {
                if (!File.Exists(file))
                    File.WriteAllBytes(file, RandomNumberGenerator.GetBytes(32));
            }
            return File.ReadAllBytes(file);
        }

        public static byte[] Protect(byte[] userData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            // Null userData fails here with NullReferenceException, where the .NET class throws
            // ArgumentNullException.
            var result = new byte[NONCE + TAG + userData.Length];
            var nonce = RandomNumberGenerator.GetBytes(NONCE);
            nonce.CopyTo(result, 0);
            using (var aes = new AesGcm(_Key(scope), TAG))
            {
                aes.Encrypt(nonce, userData, result.AsSpan(NONCE + TAG), result.AsSpan(NONCE, TAG), optionalEntropy);
            }
            return result;
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, DataProtectionScope scope)
        {
            // Null data throws CryptographicException here, where the .NET class throws
            // ArgumentNullException.
            if (encryptedData == null || encryptedData.Length < NONCE + TAG)
                throw new CryptographicException("The data is invalid.");
            var result = new byte[encryptedData.Length - NONCE - TAG];
            using (var aes = new AesGcm(_Key(scope), TAG))
            {
                aes.Decrypt(encryptedData.AsSpan(0, NONCE), encryptedData.AsSpan(NONCE + TAG), encryptedData.AsSpan(NONCE, TAG), result, optionalEntropy);
            }
            return result;
        }
    }
}
