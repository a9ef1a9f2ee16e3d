// Stand-in of the Windows accounts: the current identity is the Unix user; Administrators means root.
using System.Runtime.InteropServices;

namespace System.Security.Principal
{
    public enum WindowsBuiltInRole
    {
        Administrator = 0x220,
        User = 0x221
    }

    public class WindowsIdentity : IDisposable
    {
        [DllImport("libc")]
        private static extern uint geteuid();

        private WindowsIdentity(string name, bool isRoot)
        {
            Name = name;
            IsRoot = isRoot;
        }

        public static WindowsIdentity GetCurrent()
        {
            return new WindowsIdentity(Environment.MachineName + "\\" + Environment.UserName, geteuid() == 0);
        }

        public string Name { get; private set; }

        internal bool IsRoot { get; private set; }

        public void Dispose()
        {
        }
    }

    public class WindowsPrincipal
    {
        private readonly WindowsIdentity _identity;

        public WindowsPrincipal(WindowsIdentity identity)
        {
            _identity = identity;
        }

        public bool IsInRole(WindowsBuiltInRole role)
        {
            return role == WindowsBuiltInRole.User || _identity.IsRoot;
        }
    }
}
