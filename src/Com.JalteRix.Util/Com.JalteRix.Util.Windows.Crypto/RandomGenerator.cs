using System;
using System.Security.Cryptography;

namespace Com.JalteRix.Util.Windows.Crypto
{
    /// <summary>
    /// Cryptographically strong random bytes and strings.
    /// </summary>
    public class RandomGenerator : IDisposable
    {
        private RandomNumberGenerator _rng = RandomNumberGenerator.Create();

        public void GetRandomBytes(byte[] data)
        {
            _rng.GetBytes(data);
        }

        /// <summary>A string of the given length drawn evenly from the given characters.</summary>
        public string GetRandomString(int length, char[] chars)
        {
            // An empty chars array makes GetInt32(0) throw, and a length of 0 returns an empty
            // string.
            var result = new char[length];
            // Each character is picked on its own with a uniform index in [0, chars.Length), so a
            // character listed twice is twice as likely.
            for (int i = 0; i < length; i++)
                result[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
            return new string(result);
        }

        public void Dispose()
        {
            _rng.Dispose();
        }
    }
}
