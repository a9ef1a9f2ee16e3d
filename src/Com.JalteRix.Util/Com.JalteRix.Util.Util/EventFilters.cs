using System;
using System.Collections.Generic;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Decides whether an event for a key should be reported (e.g. written to the event log).
    /// </summary>
    public interface IEventFilter<K, A> {
        /// <summary>
        /// True when the event for key should be reported; arg carries data the filter uses, such
        /// as a time span.
        /// </summary>
        bool ShouldI(K key, A arg);
    }

    /// <summary>
    /// Reports a key unless it repeats the key reported before; with remember, every key is reported only once.
    /// </summary>
    public class SubsequentEventFilter : IEventFilter<string, object> {
        public SubsequentEventFilter(StringComparison comparison, bool remember) {
            _comparison = comparison;
            _remember = remember;
            // The set uses the same comparison as the last-key check, so both modes agree on what
            // counts as a repeat.
            _seen = new HashSet<string>(StringComparer.FromComparison(comparison));
        }

        bool IEventFilter<string, object>.ShouldI(string key, object arg) {
            lock (_seen) {
                // With remember, Add fails for any key seen before, which blocks it for good;
                // otherwise only the immediately preceding key counts as a repeat.
                if (_remember ? !_seen.Add(key ?? "") : string.Equals(_last, key, _comparison))
                    return false;
                _last = key;
                return true;
            }
        }

        private readonly StringComparison _comparison;
        private readonly bool _remember;
        private readonly HashSet<string> _seen;
        private string _last;
    }

    /// <summary>
    /// Reports a key at most once within the given time span (per key, or for all keys together).
    /// </summary>
    public class OrdinalEventFilter : IEventFilter<string, TimeSpan> {
        public OrdinalEventFilter(bool ignoreCase, bool perKey) {
            _perKey = perKey;
            _reported = new Dictionary<string, DateTime>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }

        bool IEventFilter<string, TimeSpan>.ShouldI(string key, TimeSpan span) {
            var now = DateTime.UtcNow;
            // Without perKey all keys share one slot, so one report silences every key for the
            // span.
            var name = _perKey ? (key ?? "") : "";
            lock (_reported) {
                DateTime last;
                // A suppressed report leaves the timestamp alone, so the window runs from the last
                // report that got through.
                if (_reported.TryGetValue(name, out last) && now - last < span)
                    return false;
                _reported[name] = now;
                return true;
            }
        }

        private readonly bool _perKey;
        private readonly Dictionary<string, DateTime> _reported;
    }
}
