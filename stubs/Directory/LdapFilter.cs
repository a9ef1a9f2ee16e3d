// Stand-in of the directory's search: evaluates an LDAP filter (RFC 4515: &, |, !, =, >=, <=, ~=, presence, substrings with *,
// \XX escapes, and the AD bit matching rules 1.2.840.113556.1.4.803/804) over an object of the directory file.
// objectCategory matches the category's name as AD does ("person" matches "CN=Person,CN=Schema,..."), objectSid its
// "S-1-..." form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VSR.Stubs.Directory
{
    public class LdapFilter
    {
        private readonly string _text;
        private int _pos;

        private LdapFilter(string text)
        {
            _text = text.Trim();
        }

        /// <summary>Whether the object matches the filter; an empty filter matches all.</summary>
        public static bool Matches(string filter, DirObject obj)
        {
            if (string.IsNullOrWhiteSpace(filter))
                return true;
            var f = new LdapFilter(filter.Trim().StartsWith("(") ? filter : "(" + filter.Trim() + ")");
            bool result = f._Filter(obj);
            if (f._pos != f._text.Length)
                throw new ArgumentException("The search filter is invalid: " + filter);
            return result;
        }

        private bool _Filter(DirObject obj)
        {
            _Expect('(');
            bool result;
            char c = _text[_pos];
            if (c == '&' || c == '|')
            {
                _pos++;
                var results = new List<bool>();
                while (_text[_pos] == '(')
                    results.Add(_Filter(obj));
                result = c == '&' ? results.All(r => r) : results.Any(r => r);
            }
            else if (c == '!')
            {
                _pos++;
                result = !_Filter(obj);
            }
            else
            {
                result = _Item(obj);
            }
            _Expect(')');
            return result;
        }

        private void _Expect(char c)
        {
            if (_pos >= _text.Length || _text[_pos] != c)
                throw new ArgumentException("The search filter is invalid: " + _text);
            _pos++;
        }

        private bool _Item(DirObject obj)
        {
            int end = _pos;
            while (end < _text.Length && (_text[end] != ')' || _text[end - 1] == '\\'))
                end++;
            string item = _text.Substring(_pos, end - _pos);
            _pos = end;

            var m = Regex.Match(item, @"^([^:=<>~]+)(?::([\d.]+))?(:=|>=|<=|~=|=)(.*)$");
            if (!m.Success)
                throw new ArgumentException("The search filter is invalid: " + item);
            string attr = m.Groups[1].Value.Trim(), rule = m.Groups[2].Value, op = m.Groups[3].Value, value = m.Groups[4].Value;
            var values = _Values(obj, attr);

            if (op == ":=")
            {
                // In this stub any rule not ending in .804 is matched as 803's bitwise AND,
                // including AD's in-chain rule 1.2.840.113556.1.4.1941, and a value that is not a
                // whole number throws. AD instead evaluates 1941 by following the chain of DN
                // links.
                long want = long.Parse(_Unescape(value));
                return values.Any(v => { long have; return long.TryParse(v, out have) && (rule.EndsWith(".804") ? (have & want) != 0 : (have & want) == want); });
            }
            if (op == "=" && value == "*")
                return values.Count > 0;
            if (op == ">=" || op == "<=")
            {
                string w = _Unescape(value);
                return values.Any(v => { int cmp = _Compare(v, w); return op == ">=" ? cmp >= 0 : cmp <= 0; });
            }
            if (value.Contains('*'))
            {
                var pattern = "^" + string.Join(".*", value.Split('*').Select(p => Regex.Escape(_Unescape(p)))) + "$";
                return values.Any(v => Regex.IsMatch(v, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline));
            }
            // Values given as \XX byte escapes, such as a binary objectSid or objectGUID, are
            // decoded to UTF-8 text here and compared with the text stored in the file, so they
            // don't match. AD, by contrast, matches such values byte by byte.
            string want2 = _Unescape(value);
            if (attr.Equals("objectCategory", StringComparison.OrdinalIgnoreCase))
                return values.Any(v => v.Equals(want2, StringComparison.OrdinalIgnoreCase)) || obj.CategoryName.Equals(want2.Replace("-", ""), StringComparison.OrdinalIgnoreCase);
            return values.Any(v => v.Equals(want2, StringComparison.OrdinalIgnoreCase));
        }

        private static int _Compare(string a, string b)
        {
            long x, y;
            if (long.TryParse(a, out x) && long.TryParse(b, out y))
                return x.CompareTo(y);
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The object's values of an attribute as text (objectSid as "S-1-...", objectClass derived from the category if not given).</summary>
        private static List<string> _Values(DirObject obj, string attr)
        {
            List<object> raw;
            if (obj.Attributes.TryGetValue(attr, out raw))
                return raw.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)).ToList();
            if (attr.Equals("objectClass", StringComparison.OrdinalIgnoreCase))
            {
                var cat = obj.CategoryName;
                var classes = new List<string> { "top", cat };
                if (cat.Equals("Person", StringComparison.OrdinalIgnoreCase) || cat.Equals("Computer", StringComparison.OrdinalIgnoreCase))
                    classes.Add("user");
                return classes;
            }
            return new List<string>();
        }

        private static string _Unescape(string value)
        {
            var sb = new StringBuilder();
            var bytes = new List<byte>();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 2 < value.Length)
                {
                    bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                    continue;
                }
                if (bytes.Count > 0)
                {
                    sb.Append(Encoding.UTF8.GetString(bytes.ToArray()));
                    bytes.Clear();
                }
                sb.Append(value[i]);
            }
            if (bytes.Count > 0)
                sb.Append(Encoding.UTF8.GetString(bytes.ToArray()));
            return sb.ToString();
        }
    }
}
