namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Text reader that finds tags, e.g. "[Name]"; derived classes decide what a tag candidate stands for.
    /// </summary>
    public class TaggedStringParser : StringParseHelper, ITaggedParseHelper {
        public TaggedStringParser(string input, char[] toSkip = null)
            : base(input, toSkip) { }

        public string TryReadTag(char opening = '[', char closing = ']') {
            // Text before the opening char is discarded. Without an opening char, all text is
            // consumed and "" comes back; an unclosed tag consumes its candidate and also gives
            // "". Null comes only from ProcessTagCandidate.
            ReadUntil(opening);
            if (!Read(opening))
                return string.Empty;
            string candidate = ReadUntil(closing);
            if (!Read(closing))
                return string.Empty;
            return ProcessTagCandidate(candidate);
        }

        /// <summary>The tag for the candidate, or null when the candidate is no tag.</summary>
        public virtual string ProcessTagCandidate(string candidate) {
            return candidate;
        }
    }
}
