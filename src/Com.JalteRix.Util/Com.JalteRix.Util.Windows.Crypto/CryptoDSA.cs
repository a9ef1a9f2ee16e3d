/*
 * Signs text with a DSA private key and verifies signatures with the public key, both given as
 * Base64 CSP blobs. Each call hashes the UTF-8 bytes of the text with SHA-1 from CryptoFactory and
 * signs or verifies that hash. A signature from CreateSignature therefore checks out only with the
 * matching public key and the identical string.
 */
using System;
using System.Security.Cryptography;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows.Crypto
{
    public class CryptoDSA
    {
        /// <summary>
        /// Bad Base64, a key blob that cannot be imported or any other failure is logged and
        /// returns false, the same result as a signature that does not match.
        /// </summary>
        public static bool CheckSignature(string content, string sig, string verificationKey)
        {
            try
            {
                // create new DSA key
                DSACryptoServiceProvider dsa = CryptoFactory.CreateDSA();

                // import key
                var dsaPublicKey = Convert.FromBase64String(verificationKey);
                dsa.ImportCspBlob(dsaPublicKey);

                // create formatter
                DSASignatureDeformatter dsaVerifierFormatter = new DSASignatureDeformatter(dsa);

                // hash the message content
                byte[] dataBytes = new System.Text.UTF8Encoding().GetBytes(content);
                byte[] hash = CryptoFactory.CreateSHA1().ComputeHash(dataBytes);

                // get the signature
                byte[] signature = Convert.FromBase64String(sig);

                // verify the signature
                bool result = dsaVerifierFormatter.VerifySignature(hash, signature);

                return result;
            }
            catch (Exception ex)
            {
                Log.Util.Error(ex, "Error checking signature");
                return false;
            }
        }

        /// <summary>
        /// Returns the signature as Base64, or an empty string after logging when the key import or
        /// hashing fails.
        /// </summary>
        public static string CreateSignature(string content, string signingKey)
        {
            try
            {
                // create new DSA key
                DSACryptoServiceProvider dsa = CryptoFactory.CreateDSA();

                // import key
                var dsaPrivateKey = Convert.FromBase64String(signingKey);
                dsa.ImportCspBlob(dsaPrivateKey);

                // hash the message content
                byte[] dataBytes = new System.Text.UTF8Encoding().GetBytes(content);
                byte[] hash = CryptoFactory.CreateSHA1().ComputeHash(dataBytes);

                // create formatter
                DSASignatureFormatter dsaSignatureFormatter = new DSASignatureFormatter(dsa);
                dsaSignatureFormatter.SetHashAlgorithm("SHA1");

                return Convert.ToBase64String(dsaSignatureFormatter.CreateSignature(hash));
            }
            catch (Exception ex)
            {
                Log.Util.Error(ex, "Error creating signature");
                return "";
            }
        }
    }
}
