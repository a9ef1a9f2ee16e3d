using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Windows.Crypto;
using System;
using System.Security;
using System.Text;
using Cryptography = System.Security.Cryptography;

namespace Com.JalteRix.Shared.CredStore {

	/// <summary>
	/// Pwd store for VSR 4.x, without "simple" slot as required to share secrets with VSR 3.x
	/// for Server AND Workstations
	/// </summary>
	internal class CredManStore : PStore {

		// for dp ctx2
		private class CContext : IPwdContext, IDisposable {

			/// <summary>
			/// Both secrets are held as SecureString.Copy() copies, so the caller may dispose its
			/// own instances. A null secret stays null.
			/// </summary>
			internal CContext(SecureString ctx1, SecureString ctx2) {
				this._Ctx1 = ctx1 != null ? ctx1.Copy() : null;
				this._Ctx2 = ctx2 != null ? ctx2.Copy() : null;
			}

			public CItem ConvertFromStore(CItemImpl item) {
				if (item == null) {
					return null;
				}
				var item2 = item.CopyImpl();
				var slot = this._GetSlot(item.TargetName);
				// With no slot prefix, or the plain credstore prefix, the blob is the password
				// bytes themselves. Any other slot goes through ConvertDP with a tag built from
				// the target name and ctx1.
				if (string.IsNullOrEmpty(slot) || slot.Equals(SlotStrings.PRAEFIX_CREDSTORE, StringComparison.OrdinalIgnoreCase)) {
					item2.Password = DPUtils.BytesToSecureString(item.Blob, keepdata: false);
				} else {
					if (!ReferenceEquals(item.Blob, null)) {
						var slottag = _Add16Bytes(item.TargetName, this._Ctx1);
						SlotStrings.Merge(item.Blob, 0, 0);
						item2.Password = ConvertDP.GetPDString(item.Blob, slottag, ConvertDP.DPScope.NEW_USER, true);
					}
				}
				return item2;
			}

			private string _GetSlot(string key) {
				return key.GetPrefix(SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR);
			}

			private static byte[] _Add16Bytes(string slot, SecureString key) {
				// 16 byte anchor
				var bytes = Encoding.UTF8.GetBytes(slot);
				int inlen = bytes.Length;
				// add until multiple of 16
				var max16len = inlen / 16 * 16 + 16;
				var result = new byte[max16len];
				Array.Copy(bytes, 0, result, 0, inlen);
				// The gap is 1 to 16 bytes, so the guarded writes below always fill the block to
				// its end.
				if (inlen < max16len) {
					result[inlen++] = 0xc6;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x98;
				}
				if (inlen < max16len) {
					result[inlen++] = 0xfb;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x77;
				}
				if (inlen < max16len) {
					result[inlen++] = 0xd4;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x3a;
				}
				if (inlen < max16len) {
					result[inlen++] = 0xf4;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x9a;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x16;
				}
				if (inlen < max16len) {
					result[inlen++] = 0xc7;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x45;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x21;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x16;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x52;
				}
				if (inlen < max16len) {
					result[inlen++] = 0xa1;
				}
				if (inlen < max16len) {
					result[inlen++] = 0x0a;
				}
				// add slot secret hash
				var keybytes = key.SecureStringToBytes(true);
				// The key is expected to yield 128 bytes.
				Log.Util.DbgAssertFormat(keybytes.Length == 128, "Unexpected bytes: {0}", keybytes.Length);
				// unique to the actual slot concatenation
				SlotStrings.Merge(keybytes, result, 0, 0);

				using (var s = Cryptography.SHA512.Create()) {
					// The tag is the 64-byte SHA-512 of keybytes. The padded slot bytes reach it
					// only through the Merge above.
					return s.ComputeHash(keybytes);
				}
			}

			/// <summary>
			/// This only drops the references to the copied secrets.
			/// </summary>
			protected virtual void Dispose(bool disposing) {
				if (!disposedValue) {
					if (disposing) {
						this._Ctx1 = null;
						this._Ctx2 = null;
					}
					disposedValue = true;
				}
			}

			public void Dispose() {
				Dispose(true);
			}

			private SecureString _Ctx1;
			private SecureString _Ctx2;
			private bool disposedValue;
		}

		/// <param name="ctx1">Empty preferred in most cases. If non-empty:
		/// In non-clustered environments you can use this secret to share stored data between
		/// multiple applications. Make up your own "OS"...
		/// Note you need to use the exact same secret to read the data back (so remember it)</param>
		/// <param name="ctx2">always local, for specific cryptography</param>
		internal CredManStore(SecureString ctx1, SecureString ctx2)
			: base(new Util.Windows.CredStore.CredMan(), new CContext(ctx1, ctx2)) {
		}

	}

}
