/*
 * Stores, reads, lists and deletes generic Windows Credential Manager entries through P/Invoke
 * into Advapi32. Writes copy an item's strings and password into unmanaged memory held by a
 * NativeCredential, which is freed after CredWrite. Reads wrap the pointer from CredRead or
 * CredEnumerateW in a CriticalCredentialHandle that copies the fields back into managed memory. A
 * single read is released when its handle is disposed, while an enumeration's block is freed once
 * after all entries are copied. Failures are turned into text by CREDErrorToMsg, logged, and also
 * kept in the static LastError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32.SafeHandles;

namespace Com.JalteRix.Util.Windows.CredStore
{
    public class CredMan : ICredStore, IPwdStore
    {
        /// <summary>
        /// GetNativeCredential always writes LOCAL_MACHINE, so saved entries outlive the logon
        /// session.
        /// </summary>
        internal enum CRED_PERSIST : uint
        {
            CRED_PERSIST_SESSION = 0x00000001,
            CRED_PERSIST_LOCAL_MACHINE = 0x00000002,
            CRED_PERSIST_ENTERPRISE = 0x00000003,
        }
        /// <summary>
        /// The public methods use only GENERIC; GetCredential rejects entries of any other type
        /// when a type is requested.
        /// </summary>
        internal enum CRED_TYPE : int
        {
            GENERIC = 0x00000001,
            DOMAIN_PASSWORD = 0x00000002,
            DOMAIN_CERTIFICATE = 0x00000003,
            DOMAIN_VISIBLE_PASSWORD = 0x00000004,
            GENERIC_CERTIFICATE = 0x00000005,
            DOMAIN_EXTENDED = 0x00000006,
            MAXIMUM = 0x00000007,      // Maximum supported cred type
            MAXIMUM_EX = MAXIMUM + 1000, // Allow new applications to run on old OSes
        };
        // https://msdn.microsoft.com/en-us/library/windows/desktop/aa376270(v=vs.85).aspx
        // https://msdn.microsoft.com/en-us/library/windows/desktop/aa370835(v=vs.85).aspx
        internal enum CREDErrorCodes
        {
            NO_ERROR = 0,
            ERROR_NOT_FOUND = 1168,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_FLAGS = 1004,
            ERROR_BAD_USERNAME = 2202,
            SCARD_E_NO_READERS_AVAILABLE = unchecked((int)0x8010002e),
            SCARD_E_NO_SMARTCARD = unchecked((int)0x8010000c),
            SCARD_W_REMOVED_CARD = unchecked((int)0x80100069),
            SCARD_W_WRONG_CHV = unchecked((int)0x8010006b),
        }

        /// <summary>
        /// Builds "func failed on 'key' with error code: text", using "Windows Credential Manager"
        /// when func is empty or whitespace. For example, CredRead on 'app' with 1168 gives
        /// "CredRead failed on 'app' with error 1168: not found." The message is stored in
        /// LastError before it is returned, so even the warnings from HasCred overwrite it.
        /// </summary>
        internal static string CREDErrorToMsg(string credmankey, int lastError, string func = "")
        {
            string sfunc = (string.IsNullOrWhiteSpace(func)) ? "Windows Credential Manager" : func;
            var sb = string.Format("{0} failed on '{1}' with error {2}: ", sfunc, credmankey, lastError);

            // https://msdn.microsoft.com/en-us/library/windows/desktop/aa374787(v=vs.85).aspx
            switch (lastError)
            {
                case (int)CREDErrorCodes.NO_ERROR:
                    sb += "no error.";
                    break;
                case (int)CREDErrorCodes.ERROR_NOT_FOUND:
                    sb += "not found.";
                    break;
                case (int)CREDErrorCodes.ERROR_NO_SUCH_LOGON_SESSION:
                    sb += "no such logon session.";
                    break;
                case (int)CREDErrorCodes.ERROR_INVALID_PARAMETER:
                    sb += "invalid parameter.";
                    break;
                case (int)CREDErrorCodes.ERROR_INVALID_FLAGS:
                    sb += "invalid flags.";
                    break;
                case (int)CREDErrorCodes.ERROR_BAD_USERNAME:
                    sb += "bad username.";
                    break;
                // Any code without a case, including the smart card codes, ends in "(unknown
                // error)".
                default:
                    sb += "(unknown error)";
                    break;
            }

            LastError = sb;
            return sb;
        }

        /// <summary>
        /// Shared by every instance and thread and written by CREDErrorToMsg and by a failed
        /// enumeration, so it holds only the latest failure, not necessarily the one from a given
        /// call.
        /// </summary>
        public static string LastError = "";

        #region Class.
        private class NativeMethods
        {
            [DllImport("Advapi32.dll", SetLastError = true, EntryPoint = "CredReadW", CharSet = CharSet.Unicode)]
            internal static extern bool CredRead([MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string target, CRED_TYPE type, int reservedFlag, out IntPtr CredentialPtr);

            [DllImport("Advapi32.dll", SetLastError = true, EntryPoint = "CredWriteW", CharSet = CharSet.Unicode)]
            internal static extern bool CredWrite([System.Runtime.InteropServices.In] ref NativeCredential userCredential, [System.Runtime.InteropServices.In] UInt32 flags);

            [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode)]
            internal static extern bool CredDelete(StringBuilder target, CRED_TYPE type, int flags);

            [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "CredEnumerateW", CharSet = CharSet.Unicode)]
            internal static extern bool CredEnumerateW(string filter, int flag, out UInt32 count, out IntPtr pCredentials);

            [DllImport("Advapi32.dll", SetLastError = true, EntryPoint = "CredFree")]
            internal static extern bool CredFree([System.Runtime.InteropServices.In] IntPtr cred);
        }
        #endregion
        #region Structs.
        // https://msdn.microsoft.com/de-de/library/windows/desktop/aa374788(v=vs.85).aspx
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeCredential : IDisposable
        {
            /// <summary>
            /// Fields follow the native CREDENTIALW layout in order; reordering them or changing a
            /// type would shift every later field when marshalled.
            /// </summary>
            public UInt32 Flags;
            public CRED_TYPE Type;
            public IntPtr TargetName;
            public IntPtr Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public UInt32 CredentialBlobSize;
            public IntPtr CredentialBlob;
            public UInt32 Persist;
            public UInt32 AttributeCount;
            public IntPtr Attributes;
            public IntPtr TargetAlias;
            public IntPtr UserName;
            /// <summary>
            /// Copies TargetName, UserName and the password into CoTaskMem allocations that the
            /// caller owns and must release with Dispose after the write. Because the struct is
            /// copied by value, every copy points to the same memory, so Dispose must run on one
            /// copy only.
            /// </summary>
            internal static NativeCredential GetNativeCredential(CRED_TYPE CredType, CItemImpl item)
            {
                NativeCredential cred;

                cred = new NativeCredential();
                cred.AttributeCount = 0;
                cred.Attributes = IntPtr.Zero;
                cred.Comment = IntPtr.Zero;
                cred.TargetAlias = IntPtr.Zero;
                cred.Type = CredType;
                cred.Persist = (UInt32)CRED_PERSIST.CRED_PERSIST_LOCAL_MACHINE;
                cred.TargetName = Marshal.StringToCoTaskMemUni(item.TargetName);
                cred.UserName = Marshal.StringToCoTaskMemUni(item.UserName);

                // With a null or empty Blob the size stays 0 and CredentialBlob keeps its default
                // IntPtr.Zero, so no password memory is allocated.
                if (item.Blob == null || item.Blob.Length == 0)
                {
                    // no password
                    cred.CredentialBlobSize = 0;
                }
                else
                {
                    cred.CredentialBlobSize = (UInt32)item.Blob.Length;
                    cred.CredentialBlob = Marshal.AllocCoTaskMem(item.Blob.Length);
                    Marshal.Copy(item.Blob, 0, cred.CredentialBlob, item.Blob.Length);
                }

                return cred;
            }
            /// <summary>
            /// Zeroing the fields makes a second call on the same copy pass IntPtr.Zero, which
            /// FreeCoTaskMem ignores. Comment, TargetAlias and Attributes are never allocated.
            /// </summary>
            public void Dispose()
            {
                Marshal.FreeCoTaskMem(TargetName);
                Marshal.FreeCoTaskMem(UserName);
                Marshal.FreeCoTaskMem(CredentialBlob);
                TargetName = IntPtr.Zero;
                UserName = IntPtr.Zero;
                CredentialBlob = IntPtr.Zero;
            }
        }
        #endregion
        #region Internal class.
        /// <summary>
        /// Owns one pointer returned by the Credential Manager. The values 0 and -1 count as
        /// invalid, and disposing a valid handle calls CredFree through ReleaseHandle.
        /// </summary>
        private sealed class CriticalCredentialHandle : CriticalHandleZeroOrMinusOneIsInvalid
        {
            // Set the handle.
            internal CriticalCredentialHandle(IntPtr preexistingHandle)
            {
                SetHandle(preexistingHandle);
            }

            /// <summary>
            /// Copies the native credential into item and returns true, or returns false when ctype
            /// is set and the entry has another type; a null ctype accepts any type. Password bytes
            /// are copied only when withPwd is true. Every value lands in managed memory, so item
            /// stays usable after the handle is freed.
            /// </summary>
            internal Boolean GetCredential(CItemImpl item, bool withPwd = false, CRED_TYPE? ctype = CRED_TYPE.GENERIC)
            {
                if (!IsInvalid)
                {
                    // Get the Credential from the mem location.
                    NativeCredential ncred = (NativeCredential)Marshal.PtrToStructure(handle,
                        typeof(NativeCredential));

                    // Determine if the credential is of the expected type.
                    if (ctype != null && ctype != ncred.Type)
                    {
                        // Return false if not of the expected type.
                        return false;
                    }

                    int cbBlob = (int)ncred.CredentialBlobSize;
                    // Cleared first so that a reused item keeps no stale password when withPwd is
                    // false or the blob is empty.
                    item.Blob = null;
                    if (withPwd && cbBlob > 0)
                    {
                        item.Blob = new byte[cbBlob];
                        Marshal.Copy(ncred.CredentialBlob, item.Blob, 0, cbBlob);
                    }

                    // Set credential item values.
                    item.UserName = Marshal.PtrToStringUni(ncred.UserName);
                    item.TargetName = Marshal.PtrToStringUni(ncred.TargetName);

                    // Return successful credential found.
                    Int64 fileTimeValue = ((Int64)ncred.LastWritten.dwHighDateTime << 32) | unchecked((UInt32)ncred.LastWritten.dwLowDateTime);
                    // fileTimeValue joins the FILETIME halves with the low part cast to UInt32.
                    // Without the cast, a dwLowDateTime of -1 would sign-extend and set all the
                    // high 32 bits. The value is read as UTC file time.
                    item.LastChanged = DateTime.FromFileTimeUtc(fileTimeValue);

                    return true;
                }
                // An invalid handle throws instead of returning false, so a false result always
                // means the entry was read but had the wrong type.
                throw new InvalidOperationException("Invalid CriticalHandle!");
            }

            // Release the credential memory allocated by the Credential Manager.
            protected override bool ReleaseHandle()
            {
                // If the handle was set, free it. Return success.
                if (!IsInvalid)
                {
                    // Free the handle.
                    NativeMethods.CredFree(handle);

                    // Mark the handle as invalid for future users.
                    SetHandleAsInvalid();
                    return true;
                }
                // Return false. 
                return false;
            }
        }
        #endregion

        #region public methods

        // ----------------------------------------------------------------
        /// <summary>
        /// Retrieves all generic credentials of the store.
        /// </summary>
        /// <param name="access">The access item.</param>
        /// <param name="filter">The target name filter.</param>
        /// <returns>The list of credential items.</returns>
        public System.Collections.Generic.IEnumerable<CItem> GetItems(CItem access = null, string filter = "")
        {
            // access is ignored. Only GENERIC entries are listed, and no passwords are read, so
            // every item has a null Blob. An empty or whitespace filter lists all entries.
            return ReadCreds(CRED_TYPE.GENERIC, filter);
        }

        // ----------------------------------------------------------------
        /// <summary>
        /// Save credentials to store
        /// </summary>
        /// <param name="item">The credential item.</param>
        /// <param name="access">The access item.</param>
        /// <returns>Empty string or error message.</returns>
        public string SetItem(CItem item, CItem access = null, string usage = "")
        {
            string error;
            CItemImpl impl = CItemImpl.ExtractImpl(item, out error);
            if (impl != null)
                return SetCred2(impl, CRED_TYPE.GENERIC);
            return error;
        }

        // ----------------------------------------------------------------
        /// <summary>
        /// Delete a credential.
        /// </summary>
        /// <param name="id">The target name.</param>
        /// <param name="access">The access item.</param>
        /// <returns>Empty string or error message.</returns>
        public string DeleteItem(string id, CItem access = null, string usage = "")
        {
            // A null or empty id returns the empty string, the same result as a successful delete.
            if (string.IsNullOrEmpty(id))
                return "";
            return DeleteCred(id, CRED_TYPE.GENERIC);
        }

        // ----------------------------------------------------------------
        public CItem GetItem(string id, CItem access = null, string usage = "")
        {
            string error;
            return GetItem(id, out error, access, usage);
        }

        // ----------------------------------------------------------------
        public CItem GetItem(string id, out string error, CItem access = null, string usage = "")
        {
            // Reads one GENERIC entry including its password. On failure error holds the formatted
            // message and null is returned; on success error is empty.
            IntPtr ptrCredentials;

            // Attempt to read the credential from the Protected Store
            if (!NativeMethods.CredRead(id, CRED_TYPE.GENERIC, 0, out ptrCredentials))
            {
                // Read right after the failed P/Invoke, before logging can replace the thread's
                // last error.
                int lastError = Marshal.GetLastWin32Error();
                error = CREDErrorToMsg(id, lastError, "CredRead");
                Logging.Log.Util.Error(error);
                return null;
            }

            error = string.Empty;
            // Disposing the handle calls CredFree only after GetCredential has copied every field,
            // including the password, into the managed item.
            using (var credentialHandle = new CriticalCredentialHandle(ptrCredentials))
            {
                CItemImpl item = new CItemImpl(id);
                if (credentialHandle.GetCredential(item, true, CRED_TYPE.GENERIC))
                {
                    return item;
                }
            }
            // Reached only when the entry exists but has a type other than GENERIC.
            error = "Decoding failed";
            Logging.Log.Util.Error(error);
            return null;
        }

        #endregion

        #region private methods

        // ----------------------------------------------------------------
        private static bool HasCred(string Key, CRED_TYPE CredType)
        {
            // ERROR_NOT_FOUND is the expected miss and is not logged; any other failure is logged
            // as a warning and also counts as absent.
            IntPtr credPtr = IntPtr.Zero;

            bool ret = NativeMethods.CredRead(Key, CredType, 0, out credPtr);
            if (!ret)
            {
                int lastError = Marshal.GetLastWin32Error();
                if (lastError != (int)CREDErrorCodes.ERROR_NOT_FOUND)
                {
                    string error = CREDErrorToMsg(Key, lastError, "CredRead");
                    Logging.Log.Util.Warn(error);
                }
            }
            return ret;
        }

        // ----------------------------------------------------------------
        private static string DeleteCred(string Key, CRED_TYPE CredType)
        {
            // Check if the key exists.
            if (!HasCred(Key, CredType))
                return string.Empty;

            // A missing key already returned empty above, so deleting an absent entry counts as
            // success; only a failed CredDelete yields a message.
            if (NativeMethods.CredDelete(new StringBuilder(Key), CredType, 0))
                return string.Empty;

            int lastError = Marshal.GetLastWin32Error();
            string error = CREDErrorToMsg(Key, lastError, "CredDelete");
            Logging.Log.Util.Error(error);
            return error;
        }

        // ----------------------------------------------------------------
        private static List<CItem> ReadCreds(CRED_TYPE CredType, string Filter = "")
        {
            try
            {
                uint count;
                IntPtr pCreds = IntPtr.Zero;
                // A null filter makes CredEnumerate return all credentials, not none.
                if (string.IsNullOrWhiteSpace(Filter))
                    Filter = null;

                // A failure, including ERROR_NOT_FOUND when nothing matches, becomes a
                // Win32Exception that the catch turns into an empty list and a LastError message.
                if (!NativeMethods.CredEnumerateW(Filter, 0, out count, out pCreds))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "CredEnumerateW");

                // pCreds points to count credential pointers; entry i is read at offset
                // IntPtr.Size * i, e.g. the third at 16 bytes in a 64-bit process.
                IntPtr[] arrCredentials = new IntPtr[count];
                for (int i = 0; i < count; i++)
                {
                    arrCredentials[i] = Marshal.ReadIntPtr(pCreds, IntPtr.Size * i);
                }
                var handles = arrCredentials.Select(ptrCred => new CriticalCredentialHandle(ptrCred)).ToList();

                var resultItems = new List<CItem>();
                foreach (var handle in handles)
                {
                    CItemImpl cred = new CItemImpl((CItem)null);
                    if (handle.GetCredential(cred, false, CredType))
                        resultItems.Add(cred);
                }

                // Marking every handle invalid before the one CredFree on pCreds keeps disposal or
                // finalization from calling CredFree on entry pointers inside that block.
                handles.ForEach(handle => { handle.SetHandleAsInvalid(); });
                NativeMethods.CredFree(pCreds);

                return resultItems;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                Logging.Log.Util.ErrorFormat("Failed to load credentials of type '{0}' with filter '{1}': {2}", CredType, Filter, ex.Message);
                return new List<CItem>();
            }
        }

        // ----------------------------------------------------------------
        private static string SetCred2(CItemImpl item, CRED_TYPE CredType, string RenameFrom = "")
        {
            // Writes item as a credential of the given type, replacing an entry with the same
            // target name. A RenameFrom that differs from TargetName, ignoring case, is deleted
            // first, and that delete's result is not checked. Returns the empty string or the
            // CredWrite message.
            string name = item.TargetName;
            Logging.Log.Util.DbgAssertFormat(!String.IsNullOrEmpty(name), "Fatal: No name for CredMan ({0}, {1})", item.UserName, RenameFrom);
            // 512 bytes is still accepted; longer passwords throw rather than returning error
            // text.
            if (item.Blob != null && item.Blob.Length > 512)
                throw new ArgumentOutOfRangeException("Fatal: Password exceeding 512 bytes.");

            // we cannot rename, thus if key does not match, then entry must be deleted from system first
            if (!string.IsNullOrEmpty(RenameFrom) && string.Compare(name, RenameFrom, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                Logging.Log.Util.InfoFormat("Deleting CredMan entry '{0}' to rename...", RenameFrom);
                CredMan.DeleteCred(RenameFrom, CredType);
            }

            // The unmanaged copies are released in finally whether CredWrite succeeds, fails or
            // throws.
            NativeCredential cred = NativeCredential.GetNativeCredential(CredType, item);
            try
            {
                if (NativeMethods.CredWrite(ref cred, 0))
                {
                    return string.Empty;
                }
                else
                {
                    int lastError = Marshal.GetLastWin32Error();
                    string error = CREDErrorToMsg(name, lastError, "CredWrite");
                    Logging.Log.Util.Error(error);
                    return error;
                }
            }
            finally
            {
                cred.Dispose();
            }
        }

        #endregion

    }
}
