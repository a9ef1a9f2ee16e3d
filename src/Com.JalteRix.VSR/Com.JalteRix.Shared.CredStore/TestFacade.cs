/*
 * Exposes internal credential helpers to outside callers by wrapping an item in CItemImpl and
 * forwarding the two-buffer XOR.
 */
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using System.Security;

namespace Com.JalteRix.Shared.CredStore
{
    public static class TestFacade
    {
        public static CItem TestItem(CItem impl, SecureString key, out SecureString output)
        {
            CItemImpl item = new CItemImpl(impl);
            // A null key yields an empty SecureString, and the caller owns the returned copy.
            output = key!=null?key.Copy():new SecureString();
            return item;
        }
        public static void TestMerge(byte[] s1, byte[] s2, int offset = 0, int len = 0)
        {
            SlotStrings.Merge(s1, s2, offset, len);
        }
    }
}
