/*
 * Pulls parameter metadata out of specially tagged comment lines near the top of a PowerShell
 * script. Entry points open a file or wrap a string in a reader and pass it to _AnalyzeScript.
 * That method scans only a bounded number of leading lines. On each line that starts with the tag,
 * it peels off the parameter, type and description labels in turn through _Parse and _ParseValue.
 * Results from several analyses can be combined with ParseResult.Merge, where values already
 * present take priority over the incoming ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.PowerShell
{
    /// <summary>
    /// Parser whose tag strings and line limit are fixed at construction, so one instance can
    /// analyze many scripts.
    /// </summary>
    public class ScriptParser {

        /// <summary>
        /// Aggregated metadata for one script; the parser fills only Parameters and FilePath, and
        /// the other fields keep their empty defaults unless set by callers or by Merge.
        /// </summary>
        public class ParseResult {
            
            public ParseResult (string name = "") {
                Name = name;
                // Keys are compared ignoring case, so "Name" and "name" count as the same
                // parameter both while parsing and while merging.
                Parameters = 
                    new Dictionary<string, AnalyzedParameter>(StringComparer.OrdinalIgnoreCase);
                ParameterSets = new List<string>();
                OutputTypes = new List<string>();
            }
            public string Name { get; private set; }
            public List<string> ParameterSets { get; private set; }
            public IDictionary<string, AnalyzedParameter> Parameters { get; private set; }
            public List<string> OutputTypes { get; private set; }

            public string DefaultParameterSet = "";
            public bool IsFunctionScript;
            public string FilePath = "";
            public string Description = "";
            public string Synopsis = "";
            public string Component = "";
            public string Notes = "";
            public string Version = "";

            /// <summary>
            /// Non-empty values here win and only gaps are filled from other, while
            /// IsFunctionScript is a logical OR.
            /// </summary>
            public void Merge(ParseResult other) {
                if (string.IsNullOrEmpty(Name)) {
                    Name = other.Name;
                }
                if (other.IsFunctionScript) {
                    IsFunctionScript = true;
                }
                if (string.IsNullOrEmpty(Description)) {
                    Description = other.Description;
                }
                if (string.IsNullOrEmpty(Synopsis)) {
                    Synopsis = other.Synopsis;
                }
                if (string.IsNullOrEmpty(Notes)) {
                    Notes = other.Notes;
                }
                if (string.IsNullOrEmpty(Component)) {
                    Component = other.Component;
                }
                foreach (var pName in other.Parameters.Keys) {
                    if (Parameters.ContainsKey(pName)) {
                        Parameters[pName].Merge(other.Parameters[pName]);
                    } else {
                        // The parameter object from other is stored by reference, so both results
                        // then share and mutate the same instance.
                        Parameters[pName] = other.Parameters[pName];
                    }
                }
                if (string.IsNullOrEmpty(Version)) {
                    Version = other.Version;
                }
                // Case-insensitive union that keeps the existing order and appends new types in
                // other's order.
                foreach (var type in other.OutputTypes) {
                    if (!OutputTypes.Contains(type, StringComparer.OrdinalIgnoreCase)) {
                        OutputTypes.Add(type);
                    }
                }
            }
        }

        /// <summary>
        /// Metadata for one script parameter; empty strings, zero numbers and empty lists mean "not
        /// specified".
        /// </summary>
        public class AnalyzedParameter {
            public string ParameterName { get; set; }
            public string Description { get; set; }
            public int Order { get; set; }
            public string Type { get; set; }
            public string TypeParam { get; set; }
            public string DefaultValue { get; set; }
            public string DefaultValueType { get; set; }
            public List<string> ForParameterSets { get; set; }
            public bool Mandatory { get; set; }
            public List<string> MandatoryForParamSets { get; set; }
            public string ValidateSet { get; set; }
            public List<string> ASRDisplay { get; set; }
            public string ChoiceName { get; set; }
            public bool ValidateIgnoreCase { get; set; }
            public int ValidateRangeMin { get; set; }
            public int ValidateRangeMax { get; set; }
            public string ValidatePattern { get; set; }
            public int ValidatePatternOptions { get; set; }
            public int ValidateLengthMin { get; set; }
            public int ValidateLengthMax { get; set; }

            public AnalyzedParameter (
                string name = "", string desc = "", int order = -1, string type = "") {
                ParameterName = name;
                Description = desc;
                Order = order;
                Type = type;
                TypeParam = "";
                DefaultValue = "";
                DefaultValueType = "";
                ForParameterSets = new List<string>();
                Mandatory = false;
                MandatoryForParamSets = new List<string>();
                ValidateSet = "";
                ASRDisplay = new List<string>();
                ChoiceName = "";
                ValidateIgnoreCase = true;
                ValidatePattern = "";
                ValidatePatternOptions = 0;
                ValidateRangeMin = 0;
                ValidateRangeMax = 0;
                ValidateLengthMin = 0;
                ValidateLengthMax = 0;
            }

            /// <summary>
            /// Stores the allowed values as one newline-separated string, for example ["a","b"]
            /// becomes "a\nb", and returns it.
            /// </summary>
            public string SetValidateSet(IEnumerable<string> values) {
                ValidateSet = string.Join("\n", values);
                return ValidateSet;
            }

            /// <summary>
            /// Zero for both bounds means "no range", so an actual range of exactly 0..0 cannot be
            /// told apart from none.
            /// </summary>
            public bool HasValidateRange() {
                return (ValidateRangeMin != 0 || ValidateRangeMax != 0);
            }

            /// <summary>
            /// The first call sets both bounds; later calls narrow to the intersection, e.g.
            /// existing 1..10 plus 5..20 gives 5..10.
            /// </summary>
            public void AddValidateRange(int min, int max) {
                var hadRange = HasValidateRange();
                if (!hadRange || min > ValidateRangeMin) {
                    ValidateRangeMin = min;
                }
                if (!hadRange || max < ValidateRangeMax) {
                    ValidateRangeMax = max;
                }
            }

            public bool HasValidateLength() {
                return (ValidateLengthMin != 0 || ValidateLengthMax != 0);
            }

            /// <summary>
            /// Fills only Description, Order, Type, ValidateSet and ChoiceName from other, and only
            /// where this instance has no value; the debug assertion expects matching names.
            /// </summary>
            internal void Merge(AnalyzedParameter other) {
                Log.ASR.DbgAssertFormat(ParameterName.Equals(
                    other.ParameterName, StringComparison.OrdinalIgnoreCase),
                    "Merged parameters have different names: {0} <> {1}",
                    ParameterName, other.ParameterName);
                if (string.IsNullOrEmpty(Description)) {
                    Description = other.Description;
                }
                if (Order < 0) {
                    Order = other.Order;
                }
                if (string.IsNullOrEmpty(Type)) {
                    Type = other.Type;
                }
                if (string.IsNullOrEmpty(ValidateSet)) {
                    ValidateSet = other.ValidateSet;
                }
                if (string.IsNullOrEmpty(ChoiceName)) {
                    ChoiceName = other.ChoiceName;
                }
            }
        }

        /// <summary>
        /// How _ParseValue consumes text after a label: one word, the rest of the line, or a type
        /// token with an optional parenthesized argument.
        /// </summary>
        enum ValueType { WordType, LineType, ParamType };

        /// <summary>
        /// Limit on the scan loop; because of the post-increment check, maxlines = 20 lets 22 lines
        /// be processed.
        /// </summary>
        int _MaxLines;

        string _STR_TAG;
        string _STR_PARAM;
        string _STR_TYPE;
        string _STR_DESC;

        /// <summary>
        /// Default labels, so a line looks like "#ASR Parameter: Name Type: List(a,b) Description:
        /// text".
        /// </summary>
        public ScriptParser() : this("#ASR", "Parameter:", "Type:", "Description:") { }

        public ScriptParser(
            string tag_tag,
            string tag_parameter, string tag_type, string tag_description,
            int maxlines = 20) {
            _MaxLines = maxlines;
            _STR_TAG = tag_tag;
            _STR_PARAM = tag_parameter;
            _STR_TYPE = tag_type;
            _STR_DESC = tag_description;
        }

        /// <summary>
        /// Returns null for an empty name or a missing file; read errors are logged and rethrown,
        /// and FilePath is set only for file-based results.
        /// </summary>
        public virtual ParseResult AnalyzeScriptFile(string FileName) {
            try {
                if (string.IsNullOrEmpty(FileName) || !System.IO.File.Exists(FileName)) {
                    return null;
                }

                using (StreamReader sr = new StreamReader(FileName)) {
                    var result = _AnalyzeScript(sr);
                    result.FilePath = FileName;
                    return result;
                }
            } catch (Exception e) {
                Log.Util.ErrorFormat(e, "Error reading script {0}", FileName);
                throw;
            }
        }

        /// <summary>
        /// Returns null for null or empty input; the resulting FilePath stays empty.
        /// </summary>
        public virtual ParseResult AnalyzeScriptString(string Script) {
            try {
                if (string.IsNullOrEmpty(Script)) {
                    return null;
                }

                StringReader sr = new StringReader(Script);
                return _AnalyzeScript(sr);
            } catch (Exception e) {
                Log.Util.Error(e, "Error reading script string");
                throw;
            }
        }

        /// <summary>
        /// Returns the index of the last character of the leading token, which ends before the
        /// first space or '(', e.g. "List(a,b) x" gives 3 and a line without either gives Length -
        /// 1.
        /// </summary>
        static int _GetTagEnd(string line) {
            if (line.IndexOf(' ') < 0 && line.IndexOf('(') < 0) {
                return line.Length - 1;
            }
            int spaceEnd = line.IndexOf(' ') - 1;
            int paramEnd = line.IndexOf('(') - 1;
            if (spaceEnd < 0) {
                return paramEnd;
            }
            if (paramEnd < 0) {
                return spaceEnd;
            }
            return Math.Min(spaceEnd, paramEnd);
        }

        /// <summary>
        /// Sets value (and for ParamType possibly param) and returns the unconsumed remainder of
        /// the line, so callers can chain the next label.
        /// </summary>
        static string _ParseValue(string line, ref string value, ref string param, ValueType vt) {
            int end;
            switch (vt) {
            case ValueType.WordType:
                end = line.IndexOf(' ');
                if (end > 0) {
                    value = line.Substring(0, end).Trim();
                    line = line.Substring(end + 1).TrimStart();
                } else {
                    value = line.Trim();
                    line = "";
                }
                break;
            // For "List(a,b) Description: x" the type becomes "List", param becomes "a,b", and
            // "Description: x" is returned.
            case ValueType.ParamType:
                end = _GetTagEnd(line);
                if (end > 0) {
                    value = line.Substring(0, end + 1).Trim();
                    line = line.Substring(end + 1).TrimStart();
                    end = line.IndexOf(')');
                    // The argument is taken only when a '(' directly follows the type and a ')'
                    // exists; otherwise param is left untouched.
                    if (line.StartsWith("(") && end > 0) {
                        param = line.Substring(1, end - 1).Trim();
                        line = line.Substring(end + 1).TrimStart();
                    }
                }
                break;
            case ValueType.LineType:
                value = line;
                line = "";
                break;
            }
            return line;
        }

        /// <summary>
        /// If the line does not begin with the label (ignoring case), it is returned unchanged and
        /// value stays as it was, which makes each label optional.
        /// </summary>
        string _Parse(string line, string tag, ref string value, ref string param, ValueType vt = ValueType.WordType) {

            if (line.StartsWith(tag, StringComparison.OrdinalIgnoreCase)) {
                line = line.Substring(tag.Length).TrimStart();
                line = _ParseValue(line, ref value, ref param, vt);
            }

            return line;
        }

        ParseResult _AnalyzeScript(TextReader Script) {

            var result = new ParseResult("");

            // Position counter starting at 1, advanced only when a new parameter is accepted, so
            // duplicate or nameless tag lines leave no gaps.
            int order = 1;
            int maxlines = 0;
            string line = Script.ReadLine();
            var bParse = true;

            while (bParse && (line != null)) {
                var strParam = string.Empty;
                var strDesc = string.Empty;
                var strType = string.Empty;
                var strTypeParam = string.Empty;

                // Leading whitespace is removed so indented tag lines still match.
                line = line.TrimStart();
                if (line.StartsWith(_STR_TAG, StringComparison.OrdinalIgnoreCase)) {
                    line = line.Substring(_STR_TAG.Length).TrimStart();
                    // Labels must appear in the order Parameter, Type, Description, since each
                    // _Parse only looks at the start of the remaining text.
                    line = _Parse(line, _STR_PARAM, ref strParam, ref strTypeParam, ValueType.WordType);
                    // A repeated name (ignoring case) is skipped, so the first declaration wins
                    // and Add cannot throw on duplicates.
                    if (!string.IsNullOrWhiteSpace(strParam) && !result.Parameters.ContainsKey(strParam)) {
                        line = _Parse(line, _STR_TYPE, ref strType, ref strTypeParam, ValueType.ParamType);
                        line = _Parse(line, _STR_DESC, ref strDesc, ref strTypeParam, ValueType.LineType);

                        var paramInfo = new AnalyzedParameter(
                            strParam, strDesc, order++, strType);
                        paramInfo.TypeParam = strTypeParam;
                        result.Parameters.Add(strParam, paramInfo);
                    }
                }
                // Stops after the limit even if tag lines follow, so metadata must sit near the
                // top of the script.
                if (maxlines++ > _MaxLines) {
                    bParse = false;
                } else {
                    line = Script.ReadLine();
                }
            }

            return result;
        }

    }
}
