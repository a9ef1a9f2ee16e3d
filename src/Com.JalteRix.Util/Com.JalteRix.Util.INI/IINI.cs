/*
 * Holds INI-style data in memory as sections of key/value strings and converts it to and from
 * text. Parsing sends each line through LoadLine, which carries the current section name forward
 * and stores entries via _addEntry, and _addEntry creates sections on demand through
 * _grantSection. The typed getters and setters all go through TryGetString and SetString, so every
 * value is stored as a string and converted by extension methods on read and write.
 * SerializeContents walks GetSections and GetKeys to write "[section]" headers followed by
 * "key=value" lines. Case sensitivity is fixed at construction and governs both dictionary levels
 * as well as sorting and section exclusion during serialization.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Com.JalteRix.Util.INI {
    public class IINI {
        /// <summary>
        /// Outer map from section name to a per-section map of key to raw string value; both levels
        /// use the comparer chosen in the constructor.
        /// </summary>
        protected IDictionary<string, IDictionary<string, string>> _data;
        /// <summary>
        /// With the default comment character '\0', _removeComment only cuts a line at an actual
        /// NUL character, so ordinary text is never treated as a comment.
        /// </summary>
        public IINI(string name = "", bool ignoreCase = true, char comment = '\0') {
            Name = name;
            _comment = comment;
            _ignoreCase = ignoreCase;

            // The comparer must be set here because a Dictionary's comparer cannot change after
            // creation; _grantSection applies the same choice to each new section's keys.
            if (ignoreCase)
                _data = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            else
                _data = new Dictionary<string, IDictionary<string, string>>(StringComparer.Ordinal);
        }

        public String Name { get; set; }

        protected bool _ignoreCase { get; set; }
        protected char _comment { get; set; }


        // INIFile internal methods used to simplify code (normalization of keys)

        // INIIFIile and inherited subclasses always work with normalized keys
        // instead of using dedicated methods for (element) normalization, override _normalizeKey method
        protected virtual string _normalizeKey(string key) {
            // Hook for subclasses: _internalSection, _existSection, _grantSection, _addEntry and
            // _internalKey all call it, so an override changes both stored names and lookups.
            return key; // no normalization by default
        }

        /// <summary>
        /// Returns the normalized section name when that section exists, otherwise an empty string.
        /// </summary>
        protected string _internalSection(string section) {
            // normalize section
            string newKey = _normalizeKey(section);

            if (_data.ContainsKey(newKey))
                return newKey;

            return string.Empty;
        }
        protected bool _existSection(string section) {
            // normalize section
            string newKey = _normalizeKey(section);

            return _data.ContainsKey(newKey);
        }
        /// <summary>
        /// Get-or-create: an unknown name adds an empty section as a side effect, which is why the
        /// read paths call _existSection before this.
        /// </summary>
        protected IDictionary<string, string> _grantSection(string section) {
            // normalize section
            string newKey = _normalizeKey(section);

            if (_data.ContainsKey(newKey))
                return _data[newKey];

            // create new section
            IDictionary<string, string> sect = new Dictionary<string, string>(_ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            _data[newKey] = sect;

            return sect;
        }

        /// <summary>
        /// Overwrites any existing value, so a key repeated within one section keeps the last one,
        /// e.g. "a=1" then "a=2" leaves "2".
        /// </summary>
        protected void _addEntry(string section, string key, string value) {
            // normalize key
            string newKey = _normalizeKey(key);
            IDictionary<string, string> sect = _grantSection(section);
            sect[newKey] = value;
        }


        /// <summary>
        /// Returns the normalized key when present in the given section, otherwise an empty string.
        /// </summary>
        protected string _internalKey(IDictionary<string, string> section, string key) {
            // normalize key
            string newKey = _normalizeKey(key);

            if (section.ContainsKey(newKey))
                return newKey;

            return string.Empty;
        }
        protected bool _existKey(IDictionary<string, string> section, string key) {
            return !string.IsNullOrEmpty(_internalKey(section, key));
        }
        protected string _getKeyValue(IDictionary<string, string> section, string key) {
            // normalize key
            string newKey = _internalKey(section, key);

            if (!string.IsNullOrEmpty(newKey))
                return section[newKey];

            return string.Empty;
        }
        /// <summary>
        /// Returns false when the key is absent; otherwise returns the result of Dictionary.Remove.
        /// </summary>
        protected bool _removeKey(IDictionary<string, string> section, string key) {
            // normalize key
            string newKey = _internalKey(section, key);

            if (string.IsNullOrEmpty(newKey))
                return false;

            return section.Remove(newKey);
        }


        // Get methods that return a default value

        public string GetString(string Section, string Key, string Default) {
            // Default is used only when the section or key is missing; a key present with an empty
            // value returns "".
            if (TryGetString(Section, Key, out string rs))
                return rs;

            return Default;
        }

        /// <summary>
        /// Existence is checked before _grantSection, so looking up an unknown section does not
        /// create it.
        /// </summary>
        public virtual bool TryGetString(string Section, string Key, out string Value) {
            Value = null;

            if (!_existSection(Section))
                return false;

            IDictionary<string, string> sect = _grantSection(Section);
            if (!_existKey(sect, Key))
                return false;

            Value = _getKeyValue(sect, Key);
            return true;
        }

        /// <summary>
        /// Always reports success; the section is created if needed.
        /// </summary>
        public virtual bool SetString(string Section, string Key, string Value) {
            _addEntry(Section, Key, Value);
            return true;
        }

        public object GetRaw(string Section, string Key, string Default) {
            if (TryGetRaw(Section, Key, out object rs))
                return rs;

            return Default;
        }

        /// <summary>
        /// The raw value is the stored string itself; being virtual, subclasses can supply other
        /// objects, which SerializeContents then turns back into text.
        /// </summary>
        public virtual bool TryGetRaw(string Section, string Key, out object Value) {
            Value = null;

            if (!TryGetString(Section, Key, out string rs))
                return false;

            Value = rs;
            return true;
        }

        public long GetLong(string Section, string Key, long Default) {
            if (TryGetLong(Section, Key, out long rs))
                return rs;

            return Default;
        }

        /// <summary>
        /// Returns true whenever the key exists, whatever the text holds; StringToLong receives 0
        /// as its fallback and a label such as "[net]port" built from section and key.
        /// </summary>
        public virtual bool TryGetLong(string Section, string Key, out long Value) {
            Value = 0;
            if (!TryGetString(Section, Key, out string rs))
                return false;

            Value = rs.StringToLong(0, "[" + Section + "]" + Key);
            return true;
        }

        public virtual bool SetLong(string Section, string Key, long Value) {
            return SetString(Section, Key, Value.LongToString());
        }

        public bool GetBool(string Section, string Key, bool Default) {
            if (TryGetBool(Section, Key, out bool rs))
                return rs;

            return Default;
        }

        public virtual bool TryGetBool(string Section, string Key, out bool Value) {
            Value = false;

            if (!TryGetString(Section, Key, out string rs))
                return false;

            // Same pattern as TryGetLong, with false as the fallback passed to StringToBool.
            Value = rs.StringToBool(false, "[" + Section + "]" + Key);
            return true;
        }

        public virtual bool SetBool(string Section, string Key, bool Value) {
            return SetString(Section, Key, Value.BoolToString());
        }

        public DateTime GetDateTime(string Section, string Key, DateTime Default) {
            if (TryGetDateTime(Section, Key, out DateTime rs))
                return rs;

            return Default;
        }

        public virtual bool TryGetDateTime(string Section, string Key, out DateTime Value) {
            // Zero ticks, i.e. DateTime.MinValue, serves as both the result when the key is
            // missing and the fallback passed to StringToDateTime.
            Value = new DateTime(0);
            if (!TryGetString(Section, Key, out string rs))
                return false;

            Value = rs.StringToDateTime(Value, "[" + Section + "]" + Key);
            return true;
        }

        public virtual bool SetDateTime(string Section, string Key, DateTime Value) {
            return SetString(Section, Key, Value.DateTimeToString());
        }

        public TimeSpan GetTimeSpan(string Section, string Key, TimeSpan Default) {
            if (TryGetTimeSpan(Section, Key, out TimeSpan rs))
                return rs;

            return Default;
        }

        public virtual bool TryGetTimeSpan(string Section, string Key, out TimeSpan Value) {
            // Zero ticks is both the missing-key result and the fallback passed to
            // StringToTimeSpan.
            Value = new TimeSpan(0);
            if (!TryGetString(Section, Key, out string rs))
                return false;

            Value = rs.StringToTimeSpan(Value, "[" + Section + "]" + Key);
            return true;
        }

        public virtual bool SetTimeSpan(string Section, string Key, TimeSpan Value) {
            return SetString(Section, Key, Value.TimeSpanToString());
        }

        /// <summary>
        /// The success flag is discarded; a missing key yields an empty array, not null.
        /// </summary>
        public string[] GetStringCollection(string Section, string Key, bool trim = true) {
            TryGetStringCollection(Section, Key, out string[] rs, trim);
            return rs;
        }

        public virtual bool TryGetStringCollection(string Section, string Key, out string[] Value, bool trim = true) {
            Value = new string[0];
            if (!TryGetString(Section, Key, out string rs))
                return false;

            // Splits the stored text at ',' and optionally trims each part, e.g. "a, b" gives "a"
            // and "b" with trim on.
            Value = rs.StringToColl(',', trim).ToArray();
            return true;
        }

        public virtual bool SetStringCollection(string Section, string Key, string[] values) {
            string rs = values.CollToString(",", true, ',', '.');
            return SetString(Section, Key, rs);
        }

        /// <summary>
        /// A null or empty Section sums the keys of all sections, e.g. sections with 3 and 2 keys
        /// give 5.
        /// </summary>
        public virtual int Size(string Section = "") {
            if (!string.IsNullOrEmpty(Section)) {
                // size of section
                return GetKeys(Section).Length;
            }

            // size of all sections
            int rs = 0;
            foreach (string sub in GetSections())
                rs += GetKeys(sub).Length;
            return rs;
        }

        public virtual bool ExistSection(string Section) {
            return _existSection(Section);
        }

        public virtual bool ExistKey(string Section, string Key) {
            if (_existSection(Section)) {
                // _grantSection is reached only after the existence check, so this query never
                // adds a section.
                IDictionary<string, string> sect = _grantSection(Section);
                return _existKey(sect, Key);
            }
            return false;
        }

        public virtual string[] GetSections() {
            // Returns a copy of the names in dictionary order, so callers can change the data
            // while looping over the array.
            return _data.Keys.ToArray();
        }

        public virtual string[] GetKeys(string Section) {
            // A missing section yields an empty array rather than null.
            if (_existSection(Section))
                return _grantSection(Section).Keys.ToArray();
            return new string[0];
        }

        public virtual bool RemoveValue(string Section, string Key) {
            if (_existSection(Section)) {
                IDictionary<string, string> sect = _grantSection(Section);
                if (_existKey(sect, Key)) {
                    return _removeKey(sect, Key);
                }
            }
            return false;
        }

        public String SerializeContents(bool sort = true, bool trim = true, string excludeSection = "") {
            StringBuilder retsb = new StringBuilder();
            string[] sections = GetSections();
            if (sort) {
                // Ordinal comparison with the constructor's case rule keeps the output order
                // independent of culture settings.
                Array.Sort(sections, delegate (string a, string b) {
                    return string.Compare(a, b, _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                });
            }
            foreach (string sec in sections) {
                // excludeSection is matched with the same case rule as the dictionaries, so with
                // ignoreCase "DB" also excludes "db".
                if (!sec.Equals(excludeSection, _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)) {
                    retsb.AppendLine("[" + sec + "]");
                    string[] keys = GetKeys(sec);
                    if (sort) {
                        Array.Sort(keys, delegate (string a, string b) {
                            return string.Compare(a, b, _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                        });
                    }
                    foreach (string key in keys) {
                        // Goes through GetRaw, and thus the virtual TryGetRaw, so subclass values
                        // are also reduced to text here.
                        object value = GetRaw(sec, key, "").ToString();
                        string srlValue = SerializeObject(value);
                        // Only values are trimmed; keys are written exactly as stored.
                        if (trim)
                            srlValue = srlValue.Trim();
                        // LoadLine splits this form at the first '=', so values containing '=' are
                        // read back whole.
                        retsb.AppendLine(key + "=" + srlValue);
                    }
                }

            }
            return retsb.ToString();
        }

        protected string SerializeObject(object value) {
            return value.ToString();
        }

        /// <summary>
        /// Lines before any header go into initialSectionDefault; entries are merged into the
        /// existing data, which is not cleared first.
        /// </summary>
        public void DeserializeFromString(string strData, string initialSectionDefault = "") {
            string sec = initialSectionDefault;
            int lineno = 1;
            foreach (string rl in strData.SplitAtLinebreaks(false)) {
                // LoadLine returns the section in effect after each line and that result is passed
                // to the next call; line numbers start at 1 and appear only in warnings.
                sec = LoadLine(rl, lineno++, sec);
            }
        }

        // adds a line retrieved from file content, returns the current section
        protected string LoadLine(string line, int lineno, string section) {
            // Process comments
            if (string.IsNullOrWhiteSpace(line))
                return section;

            // Lines holding only whitespace before the comment character are skipped, e.g. with
            // ';' the line "  ; note" adds nothing.
            if (string.IsNullOrWhiteSpace(_removeComment(line)))
                return section;

            // Trim whitespace
            line = line.TrimStart(new char[0]);

            // Process section
            if (line.StartsWith("[")) {
                // Takes the text between the first '[' and the next ']' and trims it, so "[ db ]"
                // gives "db"; "[db" or "[]" gives empty, logs a warning and keeps the previous
                // section.
                string parsedsection = _parseSection(line).Trim();
                if (string.IsNullOrEmpty(parsedsection)) {
                    Log.Util.WarnFormat("Ignoring malformed section in INIFile '{0}' line {1}: {2}", Name, lineno, line);
                    return section;
                }
                return parsedsection;
            }

            // A key line seen before any section header, with no initial default, is logged and
            // dropped.
            if (string.IsNullOrEmpty(section)) {
                Log.Util.WarnFormat("Missing section, ignoring line in INIFile '{0}' line {1}: {2}", Name, lineno, line);
                return section;
            }

            // Try to parse it to key and value

            string pkey = _parseKey(line).Trim();
            // The value is everything after the first '=', so "url=a=b" gives key "url" and value
            // "a=b"; a line without '=' gives an empty key and value.
            string pvalue = _parseValue(line).Trim();
            // A key ending in ':' such as "name:=x" is stored as "name", and its value keeps any
            // comment text.
            if (pkey.EndsWith(":")) {
                // YAML-Type key
                pkey = pkey.Substring(0, pkey.Length - 1).Trim();
                // do not remove comment for YAML type as each comment is prefixed with an extra :, consequently if one is removed they all are gone
            } else {
                // Strips an inline comment, e.g. with ';' the line "port=80 ; http" stores "80".
                pvalue = _removeComment(pvalue).Trim();
            }

            // Also reached for lines without '=', since _parseKey then returns an empty string.
            if (string.IsNullOrEmpty(pkey)) {
                Log.Util.WarnFormat("Missing key, ignoring line in INIFile '{0}' line {1}: {2}", Name, lineno, line);
            } else {
                _addEntry(section, pkey, pvalue);
            }

            return section;
        }

        /// <summary>
        /// Cuts at the first comment character anywhere in the text, including one inside a value.
        /// </summary>
        private string _removeComment(string line) {
            int commentpos = line.IndexOf(_comment);
            if (commentpos < 0) {
                return line;
            }
            return line.Substring(0, commentpos);
        }

        private string _parseSection(string line) {
            // remove leading stuff (sections are at beginning)
            string rs = line;

            // Process section
            int sectionindex = rs.IndexOf('[');
            if (sectionindex < 0)
                return string.Empty;
            // Skips past the '[' so the following search finds the ']' that closes it; text after
            // that ']' is ignored.
            rs = rs.Substring(sectionindex + 1);

            // find matching closing bracket
            int closebracket = rs.IndexOf(']');
            if (closebracket < 0)
                return string.Empty;
            rs = rs.Substring(0, closebracket);

            return rs;
        }

        private string _parseKey(string line) {
            // _parseKey and _parseValue both split at the first '=' only, so they always agree on
            // the split point.
            int valuepos = line.IndexOf('=');
            if (valuepos < 0)
                return string.Empty;

            string rs = line.Substring(0, valuepos);
            return rs;
        }

        private string _parseValue(string line) {
            int valuepos = line.IndexOf('=');
            if (valuepos < 0)
                return string.Empty;
            string rs = line.Substring(valuepos + 1);
            return rs;
        }
    }
}
