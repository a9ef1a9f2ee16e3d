using System.Linq;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// A helper object for parsing text with tagged expressions.
    /// </summary>
    public interface ITaggedParseHelper {
        /// <summary>
        /// Returns the tag candidate from the current position in the parsed text.
        /// </summary>
        /// <param name="opening">Defines a custom opening tag</param>
        /// <param name="closing">Defines a custom closing tag</param>
        /// <returns>A tag candidate or an empty string when reaching end of the text.</returns>
        string TryReadTag(char opening = '[', char closing = ']');

        /// <summary>
        /// Process the tag candidates and returns the replacement.
        /// </summary>
        /// <param name="candidate">Tag candidate found in the text</param>
        /// <returns>Replacement for the tag candidate.</returns>
        string ProcessTagCandidate(string candidate);
    }
}
