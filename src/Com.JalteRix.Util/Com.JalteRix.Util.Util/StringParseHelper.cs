using System;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Left-to-right reader of a text. The ReadNext/TryReadNext/Peek calls skip the characters to skip (white space by default);
    /// Read calls take the text as it stands. Indexes are relative to the current offset.
    /// </summary>
    public class StringParseHelper : ITextParseHelper {
        static readonly char[] _Whitespace = new char[] { ' ', '\t', '\r', '\n' };

        public StringParseHelper(string input, char[] toSkip = null) {
            _text = input ?? string.Empty;
            _toSkip = toSkip ?? _Whitespace;
        }

        /// <summary>The text not read yet.</summary>
        public string Input {
            // Each call allocates a new substring.
            get { return _text.Substring(_pos); }
        }

        public bool IsEmpty() {
            return _pos >= _text.Length;
        }

        public bool HasLeft(int num) {
            // HasLeft(0) is true even at the end.
            return _pos + num <= _text.Length;
        }

        public int IndexOf(char c, int startIndex = 0) {
            // startIndex counts from the current offset. Negative values are treated as 0.
            int ix = _text.IndexOf(c, _pos + Math.Max(startIndex, 0));
            return ix < 0 ? -1 : ix - _pos;
        }

        public int IndexOfAny(char[] anyOf, int depth = 0) {
            // A depth of 0 or less searches to the end. A positive depth limits the search window.
            int count = depth > 0 ? Math.Min(depth, _text.Length - _pos) : _text.Length - _pos;
            int ix = _text.IndexOfAny(anyOf, _pos, count);
            return ix < 0 ? -1 : ix - _pos;
        }

        /// <summary>The next character after the ones to skip, or '\0' at the end.</summary>
        public char Peek() {
            // Peek moves past skipped characters, so a later Read starts after the white space.
            _SkipIgnored();
            return IsEmpty() ? '\0' : _text[_pos];
        }

        public char Read() {
            if (IsEmpty())
                throw new InvalidOperationException("unexpected end of text");
            return _text[_pos++];
        }

        public bool Read(char expected) {
            if (IsEmpty() || _text[_pos] != expected)
                return false;
            _pos++;
            return true;
        }

        public string Read(int num) {
            // Clamped to what is left: Read(n) past the end returns the rest and never throws.
            num = Math.Max(0, Math.Min(num, _text.Length - _pos));
            string result = _text.Substring(_pos, num);
            _pos += num;
            return result;
        }

        /// <summary>Reads up to the expected character (which stays unread), or to the end.</summary>
        public string ReadUntil(char expected) {
            int ix = IndexOf(expected);
            return Read(ix < 0 ? _text.Length - _pos : ix);
        }

        public bool Skip(int num = 1) {
            // Returns false when fewer than num characters remained, but the position still moves
            // to the end.
            bool left = HasLeft(num);
            _pos = Math.Min(_pos + num, _text.Length);
            return left;
        }

        public char ReadNext() {
            _SkipIgnored();
            return Read();
        }

        /// <summary>Reads the expected character after the ones to skip; throws when another one stands there.</summary>
        public bool ReadNext(char expected) {
            // Peek has already skipped, so the position in the message points at the offending
            // character.
            char c = Peek();
            if (IsEmpty() || c != expected)
                throw new FormatException(string.Format("'{0}' expected at position {1}", expected, _pos));
            _pos++;
            return true;
        }

        public bool TryReadNext(char expected) {
            if (IsEmpty() || Peek() != expected)
                return false;
            _pos++;
            return true;
        }

        void _SkipIgnored() {
            while (!IsEmpty() && Array.IndexOf(_toSkip, _text[_pos]) >= 0)
                _pos++;
        }

        private string _text;
        private char[] _toSkip;
        private int _pos;
    }
}
