using System;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// A helper object for parsing text with expressions using left-to-right recognition with lookahead.
    /// </summary>
    public interface ITextParseHelper {
        /// <summary>
        /// Gets if the parser reached to the end of the text.
        /// </summary>
        /// <returns><b>true</b> if reached, <b>false</b> otherwise</returns>
        bool IsEmpty();

        /// <summary>
        /// Checks if the offset after read num more characters is outside the text.
        /// </summary>
        /// <param name="num">Number of characters to read</param>
        /// <returns><b>true</b> or <b>false</b></returns>
        bool HasLeft(int num);

        /// <summary>
        /// Gets the index of the first occurrence of a character.
        /// </summary>
        /// <param name="c">Characters to look</param>
        /// <param name="startIndex">Index to start the search. If is less than the current offset it will search from there.</param>
        /// <returns>The index (zero-based) or -1 if not found</returns>
        int IndexOf(char c, int startIndex = 0);

        /// <summary>
        /// Gets the index of the first occurrence of any character from a list.
        /// </summary>
        /// <param name="anyOf">List of characters to look</param>
        /// <param name="depth">Maximum number of characters to look ahead</param>
        /// <returns>The index (zero-based) or -1 if not found</returns>
        int IndexOfAny(char[] anyOf, int depth = 0);

        /// <summary>
        /// Gets the character at the current offset.
        /// </summary>
        /// <returns>A character</returns>
        char Peek();

        /// <summary>
        /// Gets the character at the current offset and increases the current position in the parsed text by one.
        /// </summary>
        /// <returns>A character</returns>
        char Read();

        /// <summary>
        /// Gets the character at the current offset and compares with the character.
        /// </summary>
        /// <param name="expected"><b>Character</b> to compare with the character at the current offset</param>
        /// <returns><b>true</b> or <b>false</b></returns>
        bool Read(char expected);

        /// <summary>
        /// Gets a substring of the parsed text and increases the current position in the parsed text by the num of characters returned.
        /// </summary>
        /// <param name="num">The number of characters to read</param>
        /// <returns>A new string</returns>
        string Read(int num);

        /// <summary>
        /// Read all characters until the expression parameter is match and increases the current position in the parsed text by the num of characters returned.
        /// </summary>
        /// <param name="expected">Character to match</param>
        /// <returns>The characters read</returns>
        string ReadUntil(char expected);

        /// <summary>
        /// Increases the current position in the parsed text by the number of characters specified.
        /// </summary>
        /// <param name="num">Number of characters to skip</param>
        bool Skip(int num = 1);

        /// <summary>
        /// Gets the character at the current offset plus 1 and increases the current position in the parsed text by one.
        /// </summary>
        /// <returns>A character</returns>
        char ReadNext();

        /// <summary>
        /// Gets the character at the current offset plus 1 and increases the current position in the parsed text by one.
        /// </summary>
        /// <param name="expected"><b>Character</b> to compare with the character at the current offset plus 1</param>
        /// <returns><b>true</b> or <b>false</b></returns>
        bool ReadNext(char expected);

        /// <summary>
        /// Declared next to ReadNext(char expected) with the same parameter and return type. The
        /// bool result is all a caller gets back, so check it before relying on the current
        /// position.
        /// </summary>
        bool TryReadNext(char expected);
    }
}
