using System;
using System.IO;
using Com.JalteRix.Util.Conversions;
using Com.JalteRix.Util.INI;
using Com.JalteRix.Util.Logging;
using Microsoft.Win32;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// Gets and sets the key and values in an Windows Registry Hive by implementing the <see cref="Com.JalteRix.Util.INI.IINI"/> interface.<br />
    /// To access keys in HKEY_CURRENT_USER, you can use the <see cref="Com.JalteRix.Util.Windows.INIRegHKCU_HKLMBacked"/> class to also load values from HKEY_LOCAL_MACHINE as a backup.
    /// </summary>
    public class INIRegistry : IINI
    {
        /// <summary>
        /// Defines a Windows Registry Hive.
        /// </summary>
        public enum RegistryHive
        {
            /// <summary>
            /// Registry Hive HKEY_LOCAL_MACHINE
            /// </summary>
            HKLM,
            /// <summary>
            /// Registry Hive HKEY_CURRENT_USER
            /// </summary>
            HKCU,
            /// <summary>
            /// Registry Hive HKEY_CLASSES_ROOT
            /// </summary>
            HKCR,
            /// <summary>
            /// LocalMachine has the same value as HKLM, so the constructor's HKLM case covers it
            /// too.
            /// </summary>
            LocalMachine = HKLM
        } // RegistryHive

        private RegistryKey _Key;
        private string _Section;

        /// <summary>
        /// Opens an <see cref="Com.JalteRix.Util.Windows.INIRegistry"/> using the specified <param name="hive"/> and a base <param name="section" /> anywhere below the <param name="hive"/>.<br/>
        /// If <param name="use32bitHive" /> is true the class will check if there is an alternative path starting with "Software\\Wow6432Node\\..." in the registry before falling back to <param name="section"/>.
        /// </summary>
        /// <param name="hive">See <see cref="Com.JalteRix.Util.Windows.INIRegistry.RegistryHive"/> for a list of supported hives</param>
        /// <param name="section">A regular registry path below the specified <param name="hive"/></param>
        /// <param name="use32bitHive">Check for the factual path by using a Wow6432Node path prefix.</param>
        public INIRegistry(RegistryHive hive, string section, bool use32bitHive) : base("")
        {
            // The hive must be chosen before buildWow6432Section, because that method opens
            // subkeys under _Key.
            switch (hive)
            {
                case RegistryHive.HKCR: _Key = Registry.ClassesRoot; break;
                case RegistryHive.HKCU: _Key = Registry.CurrentUser; break;
                case RegistryHive.HKLM: _Key = Registry.LocalMachine; break;
                default: break;
            }
            // Check if this is a 32-Bit hive on a 64-Bit system ...
            if (use32bitHive)
            {
                // Only the base section is redirected; each Section argument is later appended
                // below whichever path was found here.
                _Section = buildWow6432Section(section);
            }
            else
            {
                _Section = section;
            }
            // Set the name of the IINI to the registryHive that was just opened.
            Name = _Key.ToString() + "\\" + _Section;
        }

        /// <summary>
        /// Gets the value of the specified section and key as a raw value from the associated Registry Hive.
        /// </summary>
        /// <param name="Section">Names the section in the Registry Key.</param>
        /// <param name="Key">Names the entry in the Registry Key.</param>
        /// <param name="Value">Return the value associated with specified key as raw value.</param>
        /// <returns>
        /// If the key is found, the method returns true, otherwise it returns false and value is set to null.
        /// </returns>
        public override bool TryGetRaw(string Section, string Key, out object Value)
        {
            // The path is built outside any try, so a null Section throws from Path.Combine rather
            // than returning false.
            string regpath = buildRegPath(Section);
            Value = null;
            using (RegistryKey subkey = _Key.OpenSubKey(regpath))
            {
                if (subkey != null)
                {
                    Value = subkey.GetValue(Key);
                }
            }
            // GetValue gives null for a missing value, so a missing section and a missing value
            // both return false.
            return Value != null;
        }
        /// <summary>
        /// Sets a raw value and a <see cref="Microsoft.Win32.RegistryValueKind" /> for the value of the specified Section and Key.<br />
        /// Normally you should use <see cref="Com.JalteRix.Util.Windows.INIRegistry.SetLong"/>, <see cref="Com.JalteRix.Util.Windows.INIRegistry.SetString"/> or
        /// <see cref="Com.JalteRix.Util.Windows.INIRegistry.SetBool"/>!
        /// </summary>
        /// <param name="Section">Name of the section. If it doesn't exist it won't be created.</param>
        /// <param name="Key">Name of the key. If it doesn't exist in the section it will be created.</param>
        /// <param name="Value">Value to set on the section/key.</param>
        /// <param name="Valuekind">Declared data type of the given key.</param>
        /// <returns>
        /// Returns true if the value of the given section/key could be set.
        /// </returns>
        public virtual bool SetRaw(string Section, string Key, object Value, RegistryValueKind Valuekind)
        {
            try
            {
                // Opened writable; a section that does not exist is not created, and the call
                // returns false.
                string regpath = buildRegPath(Section);
                using (RegistryKey subkey = _Key.OpenSubKey(regpath, true))
                {
                    if (subkey != null)
                    {
                        subkey.SetValue(Key, Value, Valuekind);
                        return true;
                    }
                    else
                    {
                        Log.Util.ErrorFormat("ERROR: Section '{0}' does not exist in {1}!", Section, Name);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Util.ErrorFormat(e, "!!!ERROR set key '{0}' of section '{1}' to RawValue '{2}' in: {3}", Key, Section, Value, Name);
                // Registry errors such as missing write access are logged and then rethrown, not
                // turned into false.
                throw;
            }
            return false;
        }
        /// <summary>
        /// Gets the value of the specified section and key as a string.
        /// </summary>
        /// <param name="Section">Names the section in the Registry Key.</param>
        /// <param name="Key">Names the entry in the Registry Key.</param>
        /// <param name="Value">Return the value associated with specified key as string.</param>
        /// <returns>
        /// If the key is found, the method returns true, otherwise it returns false and value is set to empty string.
        /// </returns>
        public override bool TryGetString(string Section, string Key, out string Value)
        {
            string regpath = buildRegPath(Section);
            Value = "";
            using (RegistryKey subkey = _Key.OpenSubKey(regpath))
            {
                if (subkey == null)
                {
                    return false;
                }
                object rawval = subkey.GetValue(Key);
                if (rawval == null)
                {
                    return false;
                }
                try
                {
                    // A MultiString or Binary value converts to its type name (for example
                    // "System.String[]"), not to its contents.
                    Value = Convert.ToString(rawval);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Util.ErrorFormat(e, "!!!ERROR converting value '{0}' of key '{1}' to String (Section '{2}')", rawval, Key, Section);
                }
            }
            return false;
        }
        public override bool TryGetLong(string Section, string Key, out long Value)
        {
            string regpath = buildRegPath(Section);
            Value = 0;
            using (RegistryKey subkey = _Key.OpenSubKey(regpath))
            {
                if (subkey == null)
                {
                    return false;
                }
                object rawval = subkey.GetValue(Key);
                if (rawval == null)
                {
                    return false;
                }
                try
                {
                    // DWORD and QWORD values convert directly, and a string value is parsed; an
                    // unparsable or binary value is logged and returns false with Value 0.
                    Value = Convert.ToInt64(rawval);
                    return true;
                }
                catch (Exception e)
                {
                    Log.Util.ErrorFormat(e, "!!!ERROR converting value '{0}' of key '{1}' to Int64 (Section '{2}')", rawval, Key, Section);
                }
            }
            return false;
        }
        public override bool SetString(string Section, string Key, System.String Value)
        {
            try
            {
                string regpath = buildRegPath(Section);
                using (RegistryKey subkey = _Key.OpenSubKey(regpath, true))
                {
                    if (subkey != null)
                    {
                        subkey.SetValue(Key, Value, RegistryValueKind.String);
                        return true;
                    }
                    else
                    {
                        Log.Util.ErrorFormat("ERROR: Section '{0}' does not exist in {1}!", Section, Name);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Util.ErrorFormat(e, "!!!ERROR set key '{0}' of section '{1}' to StringValue '{2}' in: {3}", Key, Section, Value, Name);
                throw;
            }
            return false;
        }
        public override bool SetLong(string Section, string Key, Int64 Value)
        {
            try
            {
                string regpath = buildRegPath(Section);
                using (RegistryKey subkey = _Key.OpenSubKey(regpath, true))
                {
                    if (subkey != null)
                    {
                        // RegistryKey converts a DWord value to Int32, so only values in Int32
                        // range are stored as DWORD. Example: 5 becomes DWORD 5, 5000000000
                        // becomes QWORD, and -1 becomes DWORD 0xFFFFFFFF, which reads back as -1.
                        subkey.SetValue(Key, Value, (Value >= Int32.MinValue && Value <= Int32.MaxValue) ? RegistryValueKind.DWord : RegistryValueKind.QWord);
                        return true;
                    }
                    else
                    {
                        Log.Util.ErrorFormat("ERROR: Section '{0}' does not exist in {1}!", Section, Name);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Util.ErrorFormat(e, "!!!ERROR set key '{0}' of section '{1}' to LongValue '{2}' in: {3}", Key, Section, Value, Name);
                throw;
            }
            return false;
        }
        public override bool TryGetBool(string Section, string Key, out bool Value)
        {
            Value = false;
            long _lvalue = 0;
            // This is a virtual call, so in INIRegHKCU_HKLMBacked the bool read also falls back to
            // HKLM.
            if (!TryGetLong(Section, Key, out _lvalue)) return false;
            // Any nonzero number, negative numbers included, reads as true.
            Value = (_lvalue != 0 ? true : false);
            return true;
        }
        public override bool SetBool(string Section, string Key, Boolean Value)
        {
            // Stored as DWORD 1 or 0.
            return SetLong(Section, Key, (Value ? 1 : 0));
        }
        public override string[] GetSections()
        {
            // Stays null, not empty, when the base key is missing or the read fails.
            string[] sections = null;

            try
            {
                // Uses the base section itself, so this lists the subkeys directly below it.
                using (RegistryKey subkey = _Key.OpenSubKey(_Section))
                {
                    if (subkey != null)
                    {
                        sections = subkey.GetSubKeyNames();
                    }
                    else
                    {
                        // Unlike the setters, errors here are logged and swallowed.
                        Log.Util.ErrorFormat("{0} does not exist!", Name);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Util.ErrorFormat(e, "!!!ERROR get sections for {0}", Name);
            }
            return sections;
        }
        public override string[] GetKeys(string Section)
        {
            // Stays null, not empty, when the section is missing or the read fails.
            string[] keys = null;

            try
            {
                string regpath = buildRegPath(Section);
                using (RegistryKey subkey = _Key.OpenSubKey(regpath))
                {
                    if (subkey != null)
                    {
                        keys = subkey.GetValueNames();
                    }
                    else
                    {
                        Log.Util.ErrorFormat("{0} does not exist!", Name);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Util.ErrorFormat(e, "!!!ERROR get Keys for Section '{0}' of '{1}'", Section, Name);
            }
            return keys;
        }
        public override bool RemoveValue(string Section, string Key)
        {
            try
            {
                string regpath = buildRegPath(Section);
                using (RegistryKey subkey = _Key.OpenSubKey(regpath, true))
                {
                    if (subkey != null)
                    {
                        subkey.DeleteValue(Key, false); //do not throw exception if not exists
                        // Returns true whether or not the value existed.
                        return true;
                    }
                    else
                    {
                        Log.Util.ErrorFormat("ERROR: Section '{0}' does not exist in {1}!", Section, Name);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Util.ErrorFormat(e, "!!!ERROR: Error removing key '{0}' from section '{1}' in: {2}", Key, Section, Name);
                throw;
            }
            return false;
        }
        public override bool ExistSection(string Section)
        {
            bool res = false;
            // Any error, including access denied, is swallowed and reads as "does not exist".
            try
            {
                string regpath = buildRegPath(Section);
                using (RegistryKey subkey = _Key.OpenSubKey(regpath))
                {
                    res = (subkey != null);
                }
            }
            catch (Exception)
            {
                // IGNORE !
            }
            return res;
        }
        public override bool ExistKey(string Section, string Key)
        {
            bool res = false;
            // Any error is swallowed and reads as "does not exist"; only HKCU or the chosen hive
            // is checked, never a fallback.
            try
            {
                string regpath = buildRegPath(Section);
                using (RegistryKey subkey = _Key.OpenSubKey(regpath))
                {
                    res = (subkey != null);
                    if (res)
                    {
                        res = (subkey.GetValue(Key) != null);
                    }
                }
            }
            catch (Exception)
            {
                // IGNORE !
            }
            return res;
        }

        private string buildRegPath(string section)
        {
            // Example: base "Software\App" with section "Db" gives "Software\App\Db"; an empty
            // section gives the base itself, and a section starting with a backslash replaces the
            // base entirely.
            string regpath = Path.Combine(_Section, section);
            return regpath;
        }
        private string buildWow6432Section(string section)
        {
            Log.Util.Debug("Checking for Wow6432Node-Hive");
            // The prefix test ignores case, and sections outside Software are returned unchanged.
            if (!section.StartsWith("Software", StringComparison.OrdinalIgnoreCase))
            {
                return section;
            }

            // section contains "Software" at the start ...
            string wow6432section = section.Substring(9);
            // Use a Path as if its a directory (we may have trailing slashes)
            string wow6432path = Path.Combine(@"Software\Wow6432Node", wow6432section);


            // Example: "Software\Vendor\App" loses its first 9 characters ("Software" plus the
            // separator) and becomes "Software\Wow6432Node\Vendor\App". A section of exactly
            // "Software" has only 8 characters, so Substring throws on it.
            using (RegistryKey subkey = _Key.OpenSubKey(wow6432path))
            {
                if (subkey != null)
                {
                    Log.Util.DebugFormat("Wow6432Node '{0}' Registry-Hive found.", wow6432path);
                    return wow6432path;
                }
                // The redirected path is used only if it already exists; otherwise the path as
                // given is used.
                Log.Util.DebugFormat("No Wow6432Node '{0}' Registry-Hive found, using direct path.", section);
                return section;
            }
        }
    } // class INIRegistry

    /// <summary>
    /// Gets and sets the key and values in the Windows Registry by implementing the <see cref="Com.JalteRix.Util.INI.IINI"/> interface.<br />
    /// Access to keys in HKEY_CURRENT_USER will first check HKEY_CURRENT_USER as <see cref="Com.JalteRix.Util.Windows.INIRegistry"/> and then fallback to HKEY_LOCAL_MACHINE as a backup.
    /// </summary>
    public class INIRegHKCU_HKLMBacked : INIRegistry
    {
        /// <summary>
        /// Only TryGetRaw, TryGetString and TryGetLong (and TryGetBool through TryGetLong) fall
        /// back here. Writes, removals, section and key listings and the Exist checks go to HKCU
        /// only.
        /// </summary>
        private INIRegistry _HKLMReg;

        /// <summary>
        /// Opens an <see cref="Com.JalteRix.Util.Windows.INIRegHKCU_HKLMBacked"/> using the registry key HKEY_CURRENT_USER and a backup
        /// in HKEY_LOCAL_MACHINE.<br />
        /// Parameters behave the same as the parameters of the base class <see cref="Com.JalteRix.Util.Windows.INIRegistry"/>.
        /// </summary>
        /// <param name="section">(Sub)Section (registry path) in HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE.</param>
        /// <param name="use32bitHive">Flags that the path is in a Wow6432Node hive.</param>
        public INIRegHKCU_HKLMBacked(string section, bool use32bitHive) : base(RegistryHive.HKCU, section, use32bitHive)
        {
            // Built with the same arguments, so the Wow6432Node probe runs again for HKLM, and the
            // two hives may end up on different paths.
            _HKLMReg = new INIRegistry(RegistryHive.HKLM, section, use32bitHive);
        }

        /// <summary>
        /// Gets the value of the specified section and key as a raw value from the associated Registry Hive.
        /// </summary>
        /// <param name="Section">Names the section in the Registry Key.</param>
        /// <param name="Key">Names the entry in the Registry Key.</param>
        /// <param name="Value">Return the value associated with specified key as raw value.</param>
        /// <returns>
        /// If the key is found, the method returns true, otherwise it returns false and value is set to null.
        /// </returns>
        public override bool TryGetRaw(string Section, string Key, out object Value)
        {
            // Try HKCU itself first
            if (base.TryGetRaw(Section, Key, out Value))
            {
                // A value in HKCU hides the HKLM value entirely, even one that cannot be converted
                // in HKLM.
                return true;
            }
            // Fallback to HKLM
            if (_HKLMReg.TryGetRaw(Section, Key, out Value))
            {
                return true;
            }
            // Reset explicitly so a miss in both hives always leaves the documented null.
            Value = null;
            return false;
        }
        public override bool TryGetString(string Section, string Key, out string Value)
        {
            // Try HKCU itself first
            if (base.TryGetString(Section, Key, out Value))
            {
                return true;
            }
            // Fallback to HKLM
            if (_HKLMReg.TryGetString(Section, Key, out Value))
            {
                return true;
            }
            // Reset to the documented empty string after a miss in both hives.
            Value = "";
            return false;
        }
        public override bool TryGetLong(string Section, string Key, out long Value)
        {
            // Try HKCU itself first
            if (base.TryGetLong(Section, Key, out Value))
            {
                return true;
            }
            // Fallback to HKLM
            if (_HKLMReg.TryGetLong(Section, Key, out Value))
            {
                return true;
            }
            // Reset to the documented 0 after a miss in both hives.
            Value = 0;
            return false;
        }
    } // class INIRegHKCU_HKLMBacked

} // namespace Com.JalteRix.Util.Windows
