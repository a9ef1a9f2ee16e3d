/*
 * Splits a format string such as "a [x] b [y]" into literal pieces and tag names, then rebuilds
 * text by putting a value after each literal piece. Parsing walks the string from one closing
 * bracket to the next and takes the text after the last opening bracket as a tag candidate.
 * Rejected candidates stay in the literal text. For that input the pieces are "a " and " b " and
 * the tags are x and y, so Combine with 1 and 2 gives "a 1 b 2".
 */
using Com.JalteRix.Util.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Com.JalteRix.Util.Util
{
	public class CustomFormatCombiner
	{
		public string FormatString { get; private set; }
		public string[] Tags { get; private set; }
		char _O;
		char _C;

		List<string> _tags = new List<string>();
		List<string> _combs = new List<string>();

		public static CustomFormatCombiner ParseFormatString(string formatstring, char opening = '[', char closing = ']')
		{
			var parsed = new CustomFormatCombiner(formatstring, opening, closing);

			// Without any closing bracket, a string with no space or tab becomes one tag after an
			// empty piece, and anything else becomes pure literal text.
			if (formatstring.IndexOf(closing) < 0)
			{
				if (formatstring.IndexOfAny(new char[] { ' ', '\t' }) < 0)
				{
					if (!string.IsNullOrEmpty(formatstring))
					{
						parsed._tags.Add(formatstring);
					}
					parsed._combs.Add(string.Empty);
				}
				else
				{
					parsed._combs.Add(formatstring);
				}
			}
			else
			{
				parsed._Parse();
			}

			parsed.Tags = parsed._tags.ToArray();
			return parsed;
		}

		CustomFormatCombiner(string formatstring, char opening = '[', char closing = ']')
		{
			FormatString = formatstring;
			_O = opening;
			_C = closing;
		}

		void _Parse()
		{
			var parser = new TagParser(FormatString, new char[0]);
			string preRead = string.Empty;

			while (!string.IsNullOrEmpty(preRead) || !parser.IsEmpty())
			{
				try
				{
					preRead = _ParseNextTag(parser, preRead);
				}
				catch (Exception ex)
				{
					string preStr = preRead + parser.Read(0);
					_combs.Add(preStr);

					string logmsg = string.Format("Error parsing format string '{0}' (preRead={1})",
												  preStr, preRead);
					Log.Util.Error(ex, logmsg);
				}
			}
		}

		string _ParseNextTag(TagParser parser, string preRead)
		{
			string preStr = parser.ReadUntil(_C);

			// no close bracket ever -> add rest to current combiner and finish
			if (parser.IsEmpty())
			{
				_combs.Add(preRead + preStr);
				return string.Empty;
			}

			char c = parser.Read();
			int start = preStr.LastIndexOf(_O);
			string tagName = _GetTagOrNull(parser, preStr, start);
			if (tagName == null)
			{
				// Not a tag: the text and the closing bracket are carried over in preRead so they
				// end up in the next literal piece.
				preRead = preRead + preStr + c.ToString();
				return preRead;
			}

			if (start > 0)
			{
				preRead += preStr.Substring(0, start);
			}

			// so far ok -> add preRead to current combiner and close it
			_combs.Add(preRead);

			_tags.Add(tagName);

			// prepare start of next combiner
			return string.Empty;
		}

		static string _GetTagOrNull(TagParser parser, string data, int pos)
		{
			if (pos < 0) { return null; }

			string tagcandidate = data.Substring(pos + 1);
			return parser.ProcessTagCandidate(tagcandidate);
		}

		public string Combine(IEnumerable<string> values = null)
		{
			var sb = new StringBuilder();

			var safevalues = (values == null) ? new string[] { } : values.ToArray();

			for (int i = 0; i < _combs.Count; i++)
			{
				string comb = _combs[i];
				sb.Append(comb);

				// Pieces after the last tag get no value, and null or empty values leave their
				// slot empty.
				if ((i < Tags.Length) && (values != null) && (i < safevalues.Length) && !string.IsNullOrEmpty(safevalues[i]))
				{
					sb.Append(safevalues[i]);
				}
			}

			return sb.ToString();
		}

		class TagParser : TaggedStringParser
		{
			public TagParser(string input, char[] toSkip = null)
				: base(input, toSkip)
			{ }

			public override string ProcessTagCandidate(string candidate)
			{
				// A candidate is rejected when it is empty or contains a space or tab after its
				// first character.
				if (string.IsNullOrEmpty(candidate)
					|| candidate.IndexOfAny(new char[] { ' ', '\t' }) > 0)
				{
					return null;
				}

				return candidate;
			}
		}
	}
}
