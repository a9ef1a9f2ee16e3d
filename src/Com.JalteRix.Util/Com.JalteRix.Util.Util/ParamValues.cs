/*
 * Keyed value collections whose names are compared ordinally and case-insensitively, so "Id" and
 * "ID" are the same key. The static factories create an empty instance and fill it through the
 * ValuesDict fill methods. The subclasses override _isValidValue to decide which values count as
 * valid.
 */
using System;
using System.Collections.Generic;

namespace Com.JalteRix.Util.Util {
    public class ParamValues<T> : ValuesDict<string, T> {
        public ParamValues() : base(StringComparer.OrdinalIgnoreCase) { }
        public ParamValues(ParamValues<T> tocopy) : base(tocopy, StringComparer.OrdinalIgnoreCase) { }

        public static ParamValues<T> FromLists(IEnumerable<string> names, IEnumerable<T> values) {
            var result = new ParamValues<T>();
            result.FillFromLists(names, values);
            return result;
        }

        public static ParamValues<T> FromValues(IEnumerable<T> values, NameExtractor getNameFunc) {
            var result = new ParamValues<T>();
            result.FillFromValues(values, getNameFunc);
            return result;
        }
    }

    public class ParamStringValues : ParamValues<string> {
        private bool _emptyIsValid;

        public ParamStringValues(bool emptyIsValid = false) { _emptyIsValid = emptyIsValid; }
        /// <summary>
        /// The emptyIsValid flag is not taken from tocopy; it is false unless passed.
        /// </summary>
        public ParamStringValues(ParamStringValues tocopy, bool emptyIsValid = false) : base(tocopy) { _emptyIsValid = emptyIsValid; }

        /// <summary>
        /// Hides the inherited factory so the result is a ParamStringValues, always created with
        /// emptyIsValid false.
        /// </summary>
        public static new ParamStringValues FromLists(IEnumerable<string> names, IEnumerable<string> values) {
            var result = new ParamStringValues(false);
            result.FillFromLists(names, values);
            return result;
        }

        protected override bool _isValidValue(string value) {
            // With emptyIsValid set, only null is invalid; otherwise both null and "" are invalid.
            return _emptyIsValid ? (value != null) : (!string.IsNullOrEmpty(value));
        }
    }

    public class ParamIDValues : ParamValues<long> {
        public ParamIDValues():base() { }
        public ParamIDValues(ParamIDValues tocopy) : base(tocopy) { }

        public static new ParamIDValues FromLists(IEnumerable<string> names, IEnumerable<long> values) {
            var result = new ParamIDValues();
            result.FillFromLists(names, values);
            return result;
        }

        /// <summary>
        /// Zero counts as an invalid ID.
        /// </summary>
        protected override bool _isValidValue(long value) {
            return value != 0;
        }
    }
}
