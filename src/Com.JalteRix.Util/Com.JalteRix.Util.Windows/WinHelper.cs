using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using Com.JalteRix.Util.Logging;
using Microsoft.Win32;
using Com.JalteRix.Util.INI;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// Internal helpers for Windows-specific platform-specific funcions
    /// </summary>
    public static class WinHelper
    {
        public static bool Is64BitProcess()
        {
            // Reports the bitness of this process, not of the OS; a 32-bit process on 64-bit
            // Windows returns false.
            return IntPtr.Size == 8;
        }

        public static string GetProcessBitness()
        {
            if (Is64BitProcess()) return "64-bit process";
            return "32-bit process";
        }

        /// <summary>
        /// Get Windows user identify for the current process
        /// </summary>
        /// <returns>WindowsIdentity object, or null</returns>
        private static WindowsIdentity GetCurrentIdentity()
        {
            try {
                // Returns null on failure so that GetCurrentIdentityName can fall back to its
                // default.
                return WindowsIdentity.GetCurrent();
            }
            catch (Exception ex) {
                Log.JobO.ErrorFormat(ex, "Failed to retrieve current process WindowsIdentity");
            }
            return null;
        }

        public static string GetCurrentIdentityName(string defValue="")
        {
            WindowsIdentity id = GetCurrentIdentity();
            if (id != null) return id.Name;
            return defValue;
        }

        public static string GetCurrentIdentityNameDbg()
        {
            try
            {
                return WindowsIdentity.GetCurrent().Name;
            }
            catch (Exception ex) {
                Log.JobO.ErrorFormat(ex, "Failed to retrieve current process WindowsIdentity");
                // On failure this returns the exception text in place of a name, so callers cannot
                // tell the two apart by type.
                return ILog.GetInnerExceptionsString(ex, "", "", false, false);
            }
        }


        public static bool IsElevated()
        {
            // Does not catch identity errors. Under UAC, a non-elevated token of an administrator
            // reports false.
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        private static Action<string> ErrConsoleOut = (x) =>
        {
            // The previous color is restored so later console output is not tinted.
            ConsoleColor col = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(x);
            Console.ForegroundColor = col;
        };

        private static Action<string> SuccConsoleOut = (x) =>
        {
            ConsoleColor col = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(x);
            Console.ForegroundColor = col;
        };

        private static Action<string> InfoConsoleOut = (x) =>
        {
            ConsoleColor col = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine(x);
            Console.ForegroundColor = col;
        };

        public static Util.RuntimeCallbacks GetConsoleOutFeedback()
        {
            return Util.RuntimeCallbacks.CreateCallbacks(ErrConsoleOut, SuccConsoleOut, InfoConsoleOut);
        }

        public static INIFile CreateINIFromFile(string inifile, char comment = '#')
        {
            // The reader is closed as soon as this returns, so INIFile has to finish reading
            // inside its constructor.
            using (StreamReader fr = new StreamReader(inifile, Encoding.UTF8))
            {
                return new INIFile(fr, inifile, comment);
            }
        }

        /// <summary>
        /// Helper for locating config file via windows registry
        /// </summary>
        /// <param name="regpath">Application name under Software\ key</param>
        /// <param name="regkey">registry key entry to locate</param>
        /// <returns></returns>
        public static string ReadAppConfigPathFromRegistry(string regpath, string regkey)
        {
            // HKLM wins over HKCU. A missing key or value falls through, and the result is an
            // empty string, never null.
            using (RegistryKey localMachine = Registry.LocalMachine.OpenSubKey(regpath))
            {
                if (localMachine != null)
                {
                    object value = localMachine.GetValue(regkey);
                    if (value != null) return Convert.ToString(value);
                }
            }
            using (RegistryKey currentUser = Registry.CurrentUser.OpenSubKey(regpath))
            {
                if (currentUser != null)
                {
                    object value = currentUser.GetValue(regkey);
                    if (value != null) return Convert.ToString(value);
                }
            }
            return String.Empty;
        }

        public static Version GetVersion(bool orAssembly = true)
        {
            string sversion = null;
            // This is null when the process has no managed entry point.
            Assembly ent = Assembly.GetEntryAssembly();
            if (ent != null)
            {
                sversion = FileVersionInfo.GetVersionInfo(ent.Location).FileVersion;
                if (String.IsNullOrEmpty(sversion))
                {
                    sversion =
                        (ent.GetCustomAttributes(typeof (AssemblyFileVersionAttribute), true).FirstOrDefault() as
                            AssemblyFileVersionAttribute).Version;
                }
            }

            if (!String.IsNullOrEmpty(sversion) && !sversion.Contains(' '))
            {
                try {
                    return new Version(sversion);
                }
                catch (FormatException fx) {
                    Log.Util.WarnFormat(fx, "FormatException parsing version string '{0}'", sversion);
                }
                catch (Exception ex) {
                    Log.Util.WarnFormat(ex, "Exception parsing version string '{0}'", sversion);
                }
            }
            
            // The fallback is this library's own assembly version, not the application's.
            if (orAssembly) return Assembly.GetExecutingAssembly().GetName().Version;

            return null;
        }

        /// <summary>
        /// Try to locate proxy server for http connection type
        /// </summary>
        /// <param name="checkHKLM">Re-verify under HKLM\... node for defined proxy service?</param>
        /// <param name="foundAt">Tag to add for debug tracing of found proxy registry node(s)</param>
        /// <returns>url string, or null if not found</returns>
        /// <remarks>Scans for binary node bytes that can be padded to 32/64bit alignment; we
        /// don't get an 'expanded' node bytes array when retrieving in PowerShell on a 64 bit
        /// system. Under HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion, we expect to find
        /// Internet Settings\ProxyEnable = 1 \Connections\DefaultConnectionSettings = bytes
        /// for a string like 'localhost:8080'
        /// 
        /// The string is found in the 4th element of these bytes: 
        /// {2e0000003c0000000105000003000000240000006c6f63616c686f73743a38303830000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000}
        /// 
        /// The proxy string bytes appear simpler under HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion
        /// we can take the value bytes directly as is (0x1B bytes constant):
        /// 02 00 00 01 1B 00 00 00 6C 6F 63 61 6C 68 6F 73 74 3A 38 38 38 38
        ///
        /// The host:port string is located at index [27..end-1]
        /// HKCU key can change between runs, depending on whether IE or else as default browser.
        ///   42..0 0 0 0 60..0 0 0 1 0 0 0 0 1.. 8 0 0 0 (len) (hostname:port string...) 0 0 0 0 0...
        ///   46..0 0 0 0 64..0 0 0 1 0 0 0 1 1.. 9 0 0 0 (len) (hostname:port string...) 0 0 0 0 0...
        ///   30...0 0 0 0 4 ....0 0 0 1 0 0 0 0 1 .. 7 0 0 0 (len) ..
        /// </remarks>
        public static string GetInternetProxy(bool checkHKLM, out string foundAt)
        {
            string site;

            // always check HKLM tree first, because this can only be set by adminstrators, whereas
            // HKCU can be set by users, botn for upstream http and else downstream reverse proxies
            if (checkHKLM) {
                site = GetHKLMProxy();
                if (!String.IsNullOrWhiteSpace(site)) {
                    foundAt = "HKLM WinHttpSettings";
                    return site;
                }
            }

            site = GetConnectionProxy();
            if (!String.IsNullOrWhiteSpace(site)) {
                foundAt = "HKCU DefaultConnectionSettings";
                return site;
            }

            // this may give a server aliased by 127.0.0.1 (for local loop), which will be rejected
            // by our http proxy client setup (requiring 'localhost' instead)
            site = GetIEProxy();
            if (!String.IsNullOrWhiteSpace(site)) {
                foundAt = "HKCU Internet Settings";
                return site;
            }


            foundAt = "";
            return null;
        }


        /// <summary>
        /// Retrieve proxy config string from HKCU .. Internet Settings
        /// </summary>
        /// <param name="use32bitHive">Access 32 bit registry hive on 64bit systems?</param>
        public static string GetIEProxy(bool use32bitHive = false)
        {
            INIRegistry hive = new INIRegistry(INIRegistry.RegistryHive.HKCU,
                @"Software\Microsoft\Windows\CurrentVersion", use32bitHive);
            // Both the enable flag and a non-blank ProxyServer value are needed; a configured but
            // disabled proxy returns null.
            bool enabled = hive.GetBool("Internet Settings", "ProxyEnable", false);
            string foundSite = hive.GetString("Internet Settings", "ProxyServer", "");
            if (enabled && !String.IsNullOrWhiteSpace(foundSite)) return foundSite;
            return null;
        }

        /// <summary>
        /// Retrieve proxy config string from HKCU .. Connection settings
        /// </summary>
        /// <param name="use32bitHive">Access 32 bit registry hive on 64bit systems?</param>
        public static string GetConnectionProxy(bool use32bitHive = false, string protocol = "http")
        {
            const string regpath = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            INIRegistry hive = new INIRegistry(INIRegistry.RegistryHive.HKCU, regpath, use32bitHive);

            object rawData = hive.GetRaw("Connections", "DefaultConnectionSettings", null);

            if (rawData == null) {
                Log.Util.InfoFormat(@"No such entry: HKCU\{0}\Connections\DefaultConnectionSettings", regpath);
                return null;
            }

            // The "32" suffix marks results from the 32-bit hive in the log.
            string site = _ParseConnectionProxy(rawData, protocol, "HKCU DefaultConnectionSettings" + (use32bitHive ? "32" : ""));
            if (!String.IsNullOrEmpty(site)) return site;

            return null;
        }

        /// <summary>
        /// Retrieve WinHttpSettings proxy config string from HKLM..Internet Settings
        /// </summary>
        /// <param name="use32bitHive">Access 32 bit registry hive on 64bit systems?</param>
        public static string GetHKLMProxy(bool use32bitHive = false, string protocol = "http")
        {
            const string regpath = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            INIRegistry hive = new INIRegistry(INIRegistry.RegistryHive.HKLM, regpath, use32bitHive);

            object rawData = hive.GetRaw("Connections", "WinHttpSettings", String.Empty);

            if (rawData == null)
            {
                Log.Util.InfoFormat(@"No such entry: HKLM\{0}\Connections\WinHttpSettings", regpath);
                return null;
            }

            string site = _ParseConnectionProxy(rawData, protocol, "HKLM WinHttpSettings" + (use32bitHive ? "32" : ""));
            if (!String.IsNullOrEmpty(site)) return site;

            return null;
        }

        /// <summary>
        /// Extract first proxy string for given protocol
        /// </summary>
        /// <param name="binData">Binary blob from Windows registry matching HKCU or HKLM\...\Connection Settings</param>
        /// <param name="protocol">URL Protocol name (http, https, ...)</param>
        /// <returns>URL or null</returns>
        private static string _ParseConnectionProxy(object binData, string protocol="http", string dbgHint="")
        {
            // Registry binary values arrive as byte[]; any other value type is rejected here.
            byte[] bytes = binData as byte[];
            if (bytes == null)
            {
                Log.Util.DbgAssertFormat("Unexpected connection proxy data element: '{0}' ({1})", binData, dbgHint);
                return null;
            }
            ProxyParser pp = new ProxyParser(bytes, dbgHint);
            // A blob that fails to parse, or has the proxy flag off, yields null for every
            // protocol.
            if (pp.ProxyEnable)
                return pp.GetProxyServer(protocol);
            return null;
        }

        /// <summary>
        /// Decodes a connection-settings blob: a flags byte at offset 8, a 32-bit little-endian
        /// length at offset 12, and ASCII proxy text from offset 16.
        /// </summary>
        public class ProxyParser
        {
            public bool ProxyEnable;
            string _dbgHint;
            private bool single;

            // length of data to output for debugging binary values
            private const int DBGLENGTH = 40;

            // event if the individual entry is not decoded here:
            //  e.g. for debugging:
            //  0 1 2 3 4 5 6|7 8 9 10 11|12 13 14 15 | 16 17 18 19 etc.
            //  [00-20-00-00 51-00-00-00] [21-02-0 0 00] [2E 00 00 00] [3C 00 00 00]
            //  [01-05-00-00 03-00-00-00] [24-00-00 00] [6C 6F 63 61 6C 68 6F 73 74 3A 38 38 38 38 00 [etc.]
            //
            // offset 16 (0x10) has the config length [0x2E = 46 chars = "localhost:8888" (15 chars)+ other]
            // offset 27 (0x1B) has the start of the config string text
            private Dictionary<string, string> proxies = new Dictionary<string, string>();
            private string theProxy = "";

            public ProxyParser(byte[] defaultConnectionSettings, string dbgHint="")
            {
                _dbgHint = dbgHint;
                if (defaultConnectionSettings != null)
                {
                    // ProxyEnable stays false when no data is given, so GetProxyServer then
                    // returns null.
                    ProxyEnable = _Parse(defaultConnectionSettings);
                }
                else
                {
                    Log.Util.WarnFormat("Ignoring NULL proxy connection data ({0}).", dbgHint);
                }
            }

            public string GetProxyServer(string protocol="http")
            {
                // A single unprefixed entry is returned whatever protocol is asked for.
                if (single) return theProxy;
                // Protocol keys are matched case-sensitively as stored, so "HTTP" does not find
                // "http".
                if (proxies.ContainsKey(protocol)) return proxies[protocol];
                return null;
            }

            private bool _Parse(byte[] bytes)
            {
                string dbg = String.Format("[{0}: {1}{2}]", bytes.Length, 
                                                            Util.StrHelper.EncodeToHex(bytes,DBGLENGTH,' '), 
                                                            bytes.Length > DBGLENGTH ? "..." : "");

                Log.Util.InfoFormat("Inspecting connection proxy: {0} ({1})", dbg, _dbgHint);
                // At least 9 bytes are needed to read the flags byte at offset 8.
                if (bytes.Length < 9)
                {
                    Log.Util.WarnFormat("Invalid connection proxy data: {0} ({1})", dbg, _dbgHint);
                    return false;
                }
                // bit 2 set is Enabled/Active
                //    0004 => Direct
                //    0012 => Proxy
                if ((bytes[8] & 0x02) <= 0) return false;

                if (bytes.Length < 16)
                {
                    Log.Util.WarnFormat("Invalid connection proxy data: {0} ({1})", dbg, _dbgHint);
                    return false;
                }
                // 4 bytes offset 12 length of proxy config we need
                int sc = bytes[12] + 0x100*(bytes[13] + 0x100*(bytes[14] + 0x100*bytes[15]));

                // The whole string must fit after offset 16, so sc = 14 needs at least 30 bytes. A
                // zero length is rejected.
                if (sc == 0 || bytes.Length < (16 + sc))
                {
                    Log.Util.WarnFormat("Invalid connection proxy string length {0}: {1} ({2})", sc, dbg, _dbgHint);
                    return false;
                }

                // Bytes above 0x7F decode as '?' under ASCII.
                string sval = System.Text.Encoding.ASCII.GetString(bytes, 16, sc);
                Log.Util.InfoFormat("Decoded connection proxy string: '{0}' ({1})", sval, _dbgHint);
                string[] elems = sval.Split(new char[] {';'});
                Log.Util.DbgAssertFormat(elems.Length > 0, "Unexpected connection proxy string: '{0}' ({1})", sval, _dbgHint);

                string first = elems.FirstOrDefault();

                // A single element without '=' is taken as one proxy for all protocols, for
                // example "localhost:8080".
                if (elems.Length == 1 && !first.Contains("="))
                {
                    single = true;
                    theProxy = first;
                    return true;
                }

                // a proxy entry is often prefixed with a protocol, e.g.
                // http=localhost:1234;ftp=localhost:2345;https=localhost:3456
                foreach (string sproxy in elems)
                {
                    string[] protocols = sproxy.Split(new char[] {'='});
                    // Entries with no '=' or with more than one are logged and skipped, including
                    // the empty element left by a trailing ';'.
                    if (protocols.Length == 2)
                    {
                        // A protocol listed twice makes Add throw ArgumentException, which is not
                        // caught here.
                        proxies.Add(protocols[0], protocols[1]);
                    }
                    else
                    {
                        Log.Util.WarnFormat("Unexpected proxy entry '{0}' in '{1}' ({2})", sproxy, sval, _dbgHint);
                    }
                }
                // The proxy counts as enabled only when at least one well-formed protocol entry
                // was found.
                return proxies.Count > 0;
            }

        }
    }
}
