/*
 * Creates hash, AES, random number and DSA objects, choosing between managed and
 * CryptoServiceProvider implementations. The static FIPS140 flag, or the FIPS argument of a single
 * call, makes the hash and AES methods skip the managed classes and return the provider class
 * directly.
 */
using System;
using System.Security.Cryptography;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Windows.Crypto
{
    public static class CryptoFactory
    {
        /// <summary>
        /// Read on every Create call, so changing it affects later calls from all threads but not
        /// objects already created.
        /// </summary>
        public static bool FIPS140 { get; set; }

        //-------------------------------------------------------------
        public static HashAlgorithm CreateSHA512(bool FIPS = false)
        {
            try
            {
                if (!FIPS && !FIPS140)
                    return new SHA512Managed();
            }
            catch (Exception ex)
            {
                // If the managed constructor throws, the warning is logged and control falls
                // through to the provider class instead of failing.
                Log.Util.Warn("Instantiating SHA512Managed failed, will try CSP: " + ex.Message);
            }

            // fall back to crypto service provider
            return new SHA512CryptoServiceProvider();
        }

        //-------------------------------------------------------------
        public static HashAlgorithm CreateSHA1(bool FIPS = false)
        {
            try
            {
                if (!FIPS && !FIPS140)
                    return new SHA1Managed();
            }
            catch (Exception ex)
            {
                Log.Util.Warn("Instantiating SHA1Managed failed, will try CSP: " + ex.Message);
            }

            // fall back to crypto service provider
            return new SHA1CryptoServiceProvider();
        }

        //-------------------------------------------------------------
        public static SymmetricAlgorithm CreateAES(bool FIPS = false)
        {
            try
            {
                if (!FIPS && !FIPS140)
                    return new AesManaged();
            }
            catch (Exception ex)
            {
                Log.Util.Warn("Instantiating AesManaged failed, will try CSP: " + ex.Message);
            }

            // fall back to crypto service provider
            return new AesCryptoServiceProvider();
        }

        //-------------------------------------------------------------
        public static RandomNumberGenerator CreateRNG()
        {
            // Each call returns a new disposable instance that the caller owns.
            return new RNGCryptoServiceProvider();
        }

        //-------------------------------------------------------------
        public static DSACryptoServiceProvider CreateDSA()
        {
            return new DSACryptoServiceProvider();
        }
    }
}
