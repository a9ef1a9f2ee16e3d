/*
 * Converts between strings and numbers, flags, dates, time spans, lists and encodings, and splits,
 * trims, prefixes and matches strings. The String-to-X parsers share one pattern: null or white
 * space yields the default silently, an unparsable value yields it with a warning on Log.Util
 * naming logctx, and parsing uses the invariant culture. Each X-to-String method writes a form its
 * parser reads back. Null input mostly gives an empty result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// String conversions and helpers, callable as statics or as extension methods.
    /// </summary>
    public static class StrHelper {
        /// <summary>
        /// Both break characters, so RemoveLinebreaks splits on either one.
        /// </summary>
        static readonly char[] _Linebreaks = new char[] { '\r', '\n' };

        #region Conversions
        public static long StringToLong(this string value, long def, string logctx) {
            if (string.IsNullOrWhiteSpace(value))
                return def;
            long result;
            // NumberStyles.Integer allows a sign; text such as "4x" or a 20-digit number beyond
            // the long range fails alike and gives def with a warning.
            if (long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;
            Log.Util.WarnFormat("Invalid number '{0}' ({1}), using {2}.", value, logctx, def);
            return def;
        }

        public static string LongToString(this long value) {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static bool StringToBool(this string value, bool def, string logctx) {
            if (string.IsNullOrWhiteSpace(value))
                return def;
            // Matching is case-insensitive after trimming, so " Yes " gives true; anything outside
            // the eight words, such as "2", falls through to the warning.
            switch (value.Trim().ToLowerInvariant()) {
                case "1": case "true": case "yes": case "on":
                    return true;
                case "0": case "false": case "no": case "off":
                    return false;
            }
            Log.Util.WarnFormat("Invalid flag '{0}' ({1}), using {2}.", value, logctx, def);
            return def;
        }

        public static string BoolToString(this bool value) {
            // Writes the form StringToBool reads back as true or false.
            return value ? "1" : "0";
        }

        public static DateTime StringToDateTime(this string value, DateTime def, string logctx) {
            if (string.IsNullOrWhiteSpace(value))
                return def;
            DateTime result;
            // RoundtripKind keeps the kind stated in the text: a trailing Z yields a UTC value,
            // which lets DateTimeToString output round-trip.
            if (DateTime.TryParse(value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
                return result;
            Log.Util.WarnFormat("Invalid date '{0}' ({1}), using {2}.", value, logctx, def);
            return def;
        }

        public static string DateTimeToString(this DateTime value) {
            return value.ToString("o", CultureInfo.InvariantCulture);
        }

        public static TimeSpan StringToTimeSpan(this string value, TimeSpan def, string logctx) {
            if (string.IsNullOrWhiteSpace(value))
                return def;
            TimeSpan result;
            if (TimeSpan.TryParse(value.Trim(), CultureInfo.InvariantCulture, out result))
                return result;
            Log.Util.WarnFormat("Invalid time span '{0}' ({1}), using {2}.", value, logctx, def);
            return def;
        }

        public static string TimeSpanToString(this TimeSpan value) {
            // The constant format: one day, 2 h, 3 min and 4 s give "1.02:03:04", which
            // StringToTimeSpan parses back.
            return value.ToString("c", CultureInfo.InvariantCulture);
        }

        /// <summary>Splits a separated list; empty entries are left out.</summary>
        public static IEnumerable<string> StringToColl(this string value, char sep = ',', bool trim = true) {
            if (string.IsNullOrEmpty(value))
                return new string[0];
            // Trimming comes before the emptiness test, so "a, ,b" gives [a, b]; with trim off,
            // the " " entry stays.
            var items = value.Split(sep).Select(s => trim ? s.Trim() : s);
            // ToList fixes the result, so the split runs once and not at each enumeration.
            return items.Where(s => !string.IsNullOrEmpty(s)).ToList();
        }

        public static IEnumerable<string> StringToColl(this string value, string sep, bool trim) {
            if (string.IsNullOrEmpty(value))
                return new string[0];
            var items = value.Split(new string[] { sep }, StringSplitOptions.None).Select(s => trim ? s.Trim() : s);
            return items.Where(s => !string.IsNullOrEmpty(s)).ToList();
        }

        /// <summary>Joins a list; a separator char inside an item is replaced by <paramref name="replace"/>.</summary>
        public static string CollToString(this IEnumerable<string> values, string sep, bool trim = true, char bad = ',', char replace = '.') {
            if (values == null)
                return string.Empty;
            // Null items are dropped, each item is trimmed and its bad char replaced, and items
            // empty after that are left out. Example: ["a,b", " c ", ""] with sep ";" gives
            // "a.b;c". bad is set apart from sep.
            var items = values.Where(s => s != null).Select(s => (trim ? s.Trim() : s).FixString(bad, replace));
            return string.Join(sep, items.Where(s => !string.IsNullOrEmpty(s)));
        }

        public static string CollToString(this IEnumerable<string> values, char sep, bool trim = true, char bad = ',', char replace = '.') {
            return CollToString(values, sep.ToString(), trim, bad, replace);
        }

        public static string[] SplitAtLinebreaks(this string value, bool keepEmpty) {
            if (value == null)
                return new string[0];
            // Normalizing first makes \r\n, \r and \n each count as one break, so "a\r\n\r\nb"
            // gives [a, "", b], or [a, b] without keepEmpty.
            var lines = NormalizeLinebreaks(value).Split('\n');
            return keepEmpty ? lines : lines.Where(l => l.Length > 0).ToArray();
        }
        #endregion

        #region Truncation
        /// <summary>Cuts a text to max characters; the ellipsis ends a cut text, keeping at least keep characters of it.</summary>
        public static string Truncate(this string value, int max = 255, string ellipsis = "", int keep = 0) {
            if (value == null || value.Length <= max)
                return value;
            ellipsis = ellipsis ?? string.Empty;
            // Worked: max 10, ellipsis "..." and keep 0 give cut 7 and a 10-char result; with keep
            // 9 the cut is 9 and the result 12 chars. An empty ellipsis gives cut equal to max and
            // a plain cut.
            int cut = Math.Max(max - ellipsis.Length, Math.Min(keep, max));
            return cut < max ? value.Substring(0, cut) + ellipsis : value.Substring(0, max);
        }

        public static string TruncateListToShortString(this IEnumerable<string> values, int maxlen, string sep, string substr, int minSub) {
            // Joins first and truncates the joined string, so a cut may fall inside an item.
            string joined = values == null ? string.Empty : string.Join(sep, values);
            return Truncate(joined, maxlen, substr, minSub);
        }

        /// <summary>Shortens a request URL to the part from the route on.</summary>
        public static string TruncateUrl(string url, string route) {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(route))
                return url;
            int ix = url.IndexOf(route, StringComparison.OrdinalIgnoreCase);
            return ix < 0 ? url : url.Substring(ix);
        }
        #endregion

        #region Windows accounts
        /// <summary>Splits "DOMAIN\user" or "user@domain" into [user, domain].</summary>
        public static string[] GetWinUserDomain(this string account) {
            account = (account ?? string.Empty).Trim();
            int ix = account.IndexOf('\\');
            if (ix >= 0)
                return new string[] { account.Substring(ix + 1), account.Substring(0, ix) };
            // The '@' form splits at the last '@', so "a@b@c" gives [a@b, c]; with neither
            // separator the result is [account, ""].
            ix = account.LastIndexOf('@');
            if (ix >= 0)
                return new string[] { account.Substring(0, ix), account.Substring(ix + 1) };
            return new string[] { account, string.Empty };
        }

        public static string GetWinDomain(this string account) {
            return GetWinUserDomain(account)[1];
        }

        public static string GetWinUsername(this string account) {
            return GetWinUserDomain(account)[0];
        }

        public static string GetWinLogonName(string user, string domain) {
            return string.IsNullOrEmpty(domain) ? user : domain + "\\" + user;
        }

        public static string GetWinUPN(string user, string domain = null) {
            if (string.IsNullOrEmpty(domain)) {
                var ud = GetWinUserDomain(user);
                user = ud[0];
                domain = ud[1];
            }
            return string.IsNullOrEmpty(domain) ? user : user + "@" + domain;
        }
        #endregion

        #region Prefixes
        public static string GetPrefix(this string value, char sep) {
            if (value == null)
                return string.Empty;
            int ix = value.IndexOf(sep);
            // With ':', "a:b:c" gives "a" here and "b:c" from RemovePrefix; with no separator this
            // gives "" and RemovePrefix gives the whole value.
            return ix < 0 ? string.Empty : value.Substring(0, ix);
        }

        public static string RemovePrefix(this string value, char sep) {
            if (value == null)
                return null;
            int ix = value.IndexOf(sep);
            return ix < 0 ? value : value.Substring(ix + 1);
        }

        public static string SetPrefix(this string value, string prefix, char sep) {
            // String concatenation turns a null prefix or value into empty text, so a null prefix
            // still yields a leading separator.
            return prefix + sep + value;
        }

        public static string SetPrefix(this string value, string prefix, string sep) {
            return prefix + sep + value;
        }

        /// <summary>Splits at the first separator into [prefix, rest]; no separator gives [value].</summary>
        public static string[] CheckPrefix(this string value, char sep) {
            if (value == null)
                return new string[] { string.Empty };
            int ix = value.IndexOf(sep);
            // Callers tell the cases apart by Length: 2 means a separator was found, even when the
            // prefix is empty.
            return ix < 0 ? new string[] { value } : new string[] { value.Substring(0, ix), value.Substring(ix + 1) };
        }

        /// <summary>Adds prefix and suffix to each entry of the list.</summary>
        public static void AddPrefix(List<string> values, string prefix, string suffix, bool skipEmpty) {
            // Changes the list in place; with skipEmpty, null and empty entries stay as they are.
            for (int i = 0; i < values.Count; i++) {
                if (skipEmpty && string.IsNullOrEmpty(values[i]))
                    continue;
                values[i] = prefix + values[i] + suffix;
            }
        }
        #endregion

        #region Line breaks and formatting
        public static string NormalizeLinebreaks(this string value) {
            // The \r\n pair must be replaced before a lone \r, or each pair would become two
            // breaks.
            return value?.Replace("\r\n", "\n").Replace('\r', '\n');
        }

        public static string RemoveLinebreaks(this string value, string replacement) {
            if (value == null)
                return null;
            // Empty pieces are dropped, so blank lines vanish: "a\r\n\r\nb" with " " gives "a b".
            return string.Join(replacement, value.Split(_Linebreaks, StringSplitOptions.RemoveEmptyEntries));
        }

        public static string GetTrimmed(this string value, string def) {
            return string.IsNullOrWhiteSpace(value) ? def : value.Trim();
        }

        public static string FixString(this string value, char bad, char replace) {
            return value?.Replace(bad, replace);
        }

        public static string Substitute(this string format, params object[] args) {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
        #endregion

        #region Encoding
        public static string EncodeToBase64(byte[] bytes) {
            return bytes == null ? string.Empty : Convert.ToBase64String(bytes);
        }

        public static byte[] DecodeFromBase64(string value) {
            // Convert.FromBase64String throws FormatException on text that is not valid Base64;
            // null or empty gives an empty array.
            return string.IsNullOrEmpty(value) ? new byte[0] : Convert.FromBase64String(value);
        }

        public static string EncodeToHex(byte[] bytes, int maxlen, char sep) {
            if (bytes == null)
                return string.Empty;
            // Two upper-case hex digits per byte for at most maxlen bytes: {0x0A, 0xFF} with '-'
            // gives "0A-FF".
            return string.Join(sep.ToString(), bytes.Take(maxlen).Select(b => b.ToString("X2")));
        }

        /// <summary>A date as a four-part file version, e.g. 2018.12.24.1530.</summary>
        public static string Date2FileVersion(this DateTime date) {
            // Month, day and hour have no leading zero and minutes two digits, so 9:05 gives 905
            // and midnight 000.
            return date.ToString("yyyy.M.d.Hmm", CultureInfo.InvariantCulture);
        }
        #endregion

        #region Matching and lists
        /// <summary>True, when every pattern part (separated by sep) is contained in the value.</summary>
        public static bool MatchesMultiPattern(string value, string pattern, bool withCase, char sep = ' ') {
            if (value == null)
                return false;
            var comparison = withCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // Empty parts are dropped; a null or blank pattern has no parts, and All then gives
            // true. Order does not matter: "bar foo" matches "foo-bar".
            var parts = (pattern ?? string.Empty).Split(new char[] { sep }, StringSplitOptions.RemoveEmptyEntries);
            return parts.All(p => value.IndexOf(p, comparison) >= 0);
        }

        public static bool Contains(string value, string part, StringComparison comparison) {
            return value != null && part != null && value.IndexOf(part, comparison) >= 0;
        }

        public static string AsLogList<T>(this IEnumerable<T> values, string sep = ", ") {
            return values == null ? string.Empty : string.Join(sep, values);
        }

        /// <summary>Joins the non-empty items.</summary>
        public static string AsLogList(string sep, params string[] items) {
            return string.Join(sep, items.Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>Adds the value unless the list holds it.</summary>
        public static bool AddIfNew(this List<string> values, string value, bool withCase) {
            var comparer = withCase ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
            // Enumerable.Contains with the comparer scans the list from the start.
            if (values.Contains(value, comparer))
                return false;
            values.Add(value);
            return true;
        }

        public static int RemoveAllContained(this List<string> values, string value, bool withCase) {
            var comparison = withCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // Removes each entry equal to value under the comparison, not entries containing it,
            // and returns how many were removed.
            return values.RemoveAll(s => string.Equals(s, value, comparison));
        }

        public static byte[] ArrayExcerpt(this byte[] bytes, int start, int length) {
            var result = new byte[length];
            // Array.Copy throws when start and length reach past the end of the source array.
            Array.Copy(bytes, start, result, 0, length);
            return result;
        }
        #endregion
    }
}
