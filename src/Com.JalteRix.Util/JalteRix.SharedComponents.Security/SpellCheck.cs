/*
 * Encrypts and decrypts strings with one shared AES instance whose key and IV come from PBKDF2
 * over this assembly's full name. SetSpell turns UTF-16 text into Base64 ciphertext, and GetSpell
 * reverses it. Both return null if signatureOK fails or any step throws.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;

namespace JalteRix.SharedComponents.Security
{

	public class ASSpellCheck
	{

#region private variables

		/// <summary>
		/// Shared by every call. Its Key and IV are set once, in the static constructor.
		/// </summary>
		static AesCryptoServiceProvider aes = new AesCryptoServiceProvider();

#endregion private variables


		static ASSpellCheck()
		{
			aes.Key = deriveEK(32, 1000);
			aes.IV = deriveEK(16, 1000);
		}


#region private methods


		static byte[] getSalt(string input)
			=> new UnicodeEncoding().GetBytes(input);

		/// <summary>
		/// Password and salt are both the assembly's full name, so the output depends only on that
		/// name, iter and byteCount.
		/// </summary>
		static byte[] deriveEK(int byteCount, int iter)
		{
			string msg = Assembly.GetExecutingAssembly().FullName;

			Rfc2898DeriveBytes k = new Rfc2898DeriveBytes(msg, getSalt(msg), iter);
			return k.GetBytes(byteCount);
		}

		/// <summary>
		/// True only when both public keys are non-empty and byte-for-byte equal.
		/// </summary>
		static bool signatureOK()
		{
			byte[] callingAssemblyKey = Assembly.GetCallingAssembly().GetName().GetPublicKey();
			byte[] currentAssemblyKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();

			if (callingAssemblyKey.Length == 0)
				return false;
			if (currentAssemblyKey.Length == 0)
				return false;

			if (callingAssemblyKey.Length != currentAssemblyKey.Length)
				return false;

			string callingKey = Convert.ToBase64String(callingAssemblyKey);
			string currentKey = Convert.ToBase64String(currentAssemblyKey);

			if (callingKey != currentKey)
				return false;

			return true;
		}


#endregion private methods


#region static public methods


		internal static string SetSpell(string input)
		{
			Assembly cAssembly = Assembly.GetCallingAssembly();

			if (!signatureOK())
				return null;

			try
			{
				// Null is encrypted as the empty string, which still yields one padded block.
				if (input == null)
					input = string.Empty;

				MemoryStream ms = new MemoryStream();
				CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(aes.Key, aes.IV), CryptoStreamMode.Write);

				byte[] inBytes = new UnicodeEncoding().GetBytes(input);
				cs.Write(inBytes, 0, inBytes.Length);

				// Writes the final padded block, which ms.ToArray would otherwise miss.
				cs.FlushFinalBlock();
				byte[] encryptedBytes = ms.ToArray();

				cs.Close();
				ms.Close();

				return Convert.ToBase64String(encryptedBytes);
			}
			catch (Exception)
			{ }

			return null;
		}


		internal static string GetSpell(string input)
		{
			Assembly cAssembly = Assembly.GetCallingAssembly();

			if (!signatureOK())
				return null;

			try
			{
				if (string.IsNullOrWhiteSpace(input))
					return null;

				byte[] encryptedBytes = Convert.FromBase64String(input);
				MemoryStream ms = new MemoryStream(encryptedBytes);
				CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(aes.Key, aes.IV), CryptoStreamMode.Read);
				// Base64 is longer than the bytes it encodes, so this buffer is large enough. For
				// example, 16 ciphertext bytes become 24 characters, giving 24 bytes for at most
				// 16 of plaintext; the rest stays zero.
				byte[] outBytes = new byte[input.Length];

				cs.ReadAtLeast(outBytes, outBytes.Length, false); // to the end: one Read may return less

				cs.Close();
				ms.Close();

				string retBytes = UnicodeEncoding.Unicode.GetString(outBytes);

				// Removes that zero fill, along with any NUL characters in the original text.
				return retBytes.Replace("\0", string.Empty);
			}
			catch (Exception)
			{ }

			return null;
		}


		/// <summary>
		/// The whole stream is decoded as text first.
		/// </summary>
		internal static string SetSpell(Stream stream) => SetSpell(new StreamReader(stream).ReadToEnd());


		internal static string GetSpell(Stream stream) => GetSpell(new StreamReader(stream).ReadToEnd());


#endregion static public methods

	}

}
