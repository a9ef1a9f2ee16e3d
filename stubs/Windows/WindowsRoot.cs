// Stand-in of the Windows facilities (registry, event log, performance counters, DPAPI, accounts, services):
// they keep their state in files under the folder named by VSR_WINDOWS_ROOT (default ~/.vsr-windows).
using System;
using System.IO;

namespace VSR.Stubs.Windows
{
    public static class WindowsRoot
    {
        public static string Folder(string part)
        {
            var root = Environment.GetEnvironmentVariable("VSR_WINDOWS_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vsr-windows");
            var dir = Path.Combine(root, part);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A file or folder name for any text: letters and digits stay, the rest is escaped.</summary>
        public static string SafeName(string name)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var c in name.ToLowerInvariant())
                sb.Append(char.IsLetterOrDigit(c) || c == '-' || c == '.' ? c.ToString() : "_" + ((int)c).ToString("x4"));
            return sb.ToString();
        }
    }
}
