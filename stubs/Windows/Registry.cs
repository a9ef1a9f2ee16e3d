// Stand-in of the Windows registry: a key is a folder under <VSR_WINDOWS_ROOT>/registry, its values a JSON file in it.
// Keys are not created here: as on Windows, the installer (here: mkdir) creates the product's keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using VSR.Stubs.Windows;

namespace Microsoft.Win32
{
    public enum RegistryValueKind
    {
        Unknown = 0,
        String = 1,
        ExpandString = 2,
        Binary = 3,
        DWord = 4,
        MultiString = 7,
        QWord = 11
    }

    public static class Registry
    {
        /// <summary>
        /// These root keys are read-only, so SetValue and DeleteValue on them throw
        /// UnauthorizedAccessException. The base keys of .NET's Registry class are writable.
        /// </summary>
        public static readonly RegistryKey LocalMachine = new RegistryKey("HKEY_LOCAL_MACHINE", null, false);
        public static readonly RegistryKey CurrentUser = new RegistryKey("HKEY_CURRENT_USER", null, false);
        public static readonly RegistryKey ClassesRoot = new RegistryKey("HKEY_CLASSES_ROOT", null, false);
    }

    public sealed class RegistryKey : IDisposable
    {
        private const string VALUES = "values.json";
        private static readonly object _lock = new object();
        private readonly string _folder;
        private readonly bool _writable;

        internal RegistryKey(string name, string folder, bool writable)
        {
            Name = name;
            _folder = folder ?? WindowsRoot.Folder(Path.Combine("registry", name));
            _writable = writable;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public RegistryKey OpenSubKey(string name)
        {
            return OpenSubKey(name, false);
        }

        /// <returns>the key, or null when it does not exist</returns>
        public RegistryKey OpenSubKey(string name, bool writable)
        {
            var parts = name.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            var folder = Path.Combine(new[] { _folder }.Concat(parts.Select(WindowsRoot.SafeName)).ToArray());
            if (!Directory.Exists(folder))
                return null;
            return new RegistryKey(Name + "\\" + string.Join("\\", parts), folder, writable);
        }

        public string[] GetSubKeyNames()
        {
            return Directory.GetDirectories(_folder).Select(d => _Load(d).Item1).ToArray();
        }

        public string[] GetValueNames()
        {
            lock (_lock) { return _Load(_folder).Item2.Keys.ToArray(); }
        }

        /// <returns>string, int (DWord), long (QWord), string[] or byte[]; null when missing</returns>
        public object GetValue(string name)
        {
            string[] entry;
            lock (_lock)
            {
                if (!_Load(_folder).Item2.TryGetValue(name ?? "", out entry))
                    return null;
            }
            switch ((RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), entry[0]))
            {
                case RegistryValueKind.DWord: return int.Parse(entry[1]);
                case RegistryValueKind.QWord: return long.Parse(entry[1]);
                case RegistryValueKind.MultiString: return entry.Skip(1).ToArray();
                case RegistryValueKind.Binary: return Convert.FromBase64String(entry[1]);
                default: return entry[1];
            }
        }

        public void SetValue(string name, object value, RegistryValueKind kind)
        {
            _CheckWritable();
            string[] entry;
            switch (kind)
            {
                // An out-of-range value wraps instead of failing. For example, 4294967295 is
                // stored as -1, where .NET's SetValue throws ArgumentException because the value
                // does not convert to Int32.
                case RegistryValueKind.DWord: entry = new[] { kind.ToString(), unchecked((int)Convert.ToInt64(value)).ToString() }; break;
                case RegistryValueKind.QWord: entry = new[] { kind.ToString(), Convert.ToInt64(value).ToString() }; break;
                case RegistryValueKind.MultiString: entry = new[] { kind.ToString() }.Concat((string[])value).ToArray(); break;
                case RegistryValueKind.Binary: entry = new[] { kind.ToString(), Convert.ToBase64String((byte[])value) }; break;
                // ExpandString and Unknown are saved as String, so GetValue later returns the text
                // unexpanded. A null value is stored as an empty string, where .NET throws
                // ArgumentNullException.
                default: entry = new[] { RegistryValueKind.String.ToString(), Convert.ToString(value) }; break;
            }
            lock (_lock)
            {
                var values = _Load(_folder).Item2;
                values[name ?? ""] = entry;
                _Save(values);
            }
        }

        public void DeleteValue(string name, bool throwOnMissingValue)
        {
            _CheckWritable();
            lock (_lock)
            {
                var values = _Load(_folder).Item2;
                if (!values.Remove(name ?? "") && throwOnMissingValue)
                    throw new ArgumentException("No such value: " + name);
                _Save(values);
            }
        }

        public void Dispose()
        {
        }

        void _CheckWritable()
        {
            if (!_writable)
                throw new UnauthorizedAccessException("Cannot write to the registry key " + Name);
        }

        // the key's own name (as first written) and its values
        Tuple<string, Dictionary<string, string[]>> _Load(string folder)
        {
            var file = Path.Combine(folder, VALUES);
            var values = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(file))
            {
                foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
                    values[kv.Key] = kv.Value;
            }
            return Tuple.Create(Path.GetFileName(folder), values);
        }

        void _Save(Dictionary<string, string[]> values)
        {
            var file = Path.Combine(_folder, VALUES);
            File.WriteAllText(file + ".tmp", JsonSerializer.Serialize(values));
            File.Move(file + ".tmp", file, true);
        }
    }
}
