/*
 * Small JSON toolkit: string escaping, writers that emit an array of objects to a TextWriter piece
 * by piece, and ParsedJSON, a reader for a flat top-level object or array of objects. The writers
 * are called in this order: array start, object start, properties separated by WriteJsonNext,
 * object end, WriteJsonNext between objects, array end. ParsedJSON turns each object into a
 * string-to-string dictionary. Quoted values are unescaped, and anything else is kept as trimmed
 * raw text.
 */
using Com.JalteRix.Util.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Com.JalteRix.Util.Util
{
	public static class JsonHelper
	{
		public static string EscapeString(string value)
		{
			// Backslashes are doubled first so the backslashes added by the later replacements are
			// not doubled again.
			value = value.Replace("\\", "\\\\");
			value = value.Replace("\"", "\\\"");
			value = value.Replace("/", "\\/");
			value = value.Replace("\n", "\\n");
			value = value.Replace("\r", "\\r");
			value = value.Replace("\t", "\\t");
			return value;
		}
		public static string DeEscapeString(string value)
		{
			if (!value.Contains("\\")) return value;

			var sb = new StringBuilder(value.Length);
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (c == '\\' && i + 1 < value.Length)
				{
					char n = value[++i];
					if (n == 'n') c = '\n';
					else if (n == 'r') c = '\r';
					else if (n == 't') c = '\t';
					else if (n == '"' || n == '/' || n == '\\') c = n;
					else { sb.Append('\\'); c = n; }
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		public static void WriteJsonInit(TextWriter writer)
		{
			writer.WriteLine('[');
		}

		public static void WriteJsonExit(TextWriter writer)
		{
			writer.WriteLine();
			writer.WriteLine(']');
		}

		public static void WriteJsonObjectInit(TextWriter writer)
		{
			writer.WriteLine('{');
		}

		public static void WriteJsonObjectExit(TextWriter writer)
		{
			writer.WriteLine();
			writer.Write('}');
		}

		public static void WriteJsonNext(TextWriter writer)
		{
			writer.WriteLine(',');
		}

		public static void WriteJsonProperty(TextWriter writer, string content)
		{
			writer.Write(content);
		}

		public static string JsonProperty(string name, string value)
		{
			// The value is put between quotes exactly as given; callers that need escaping apply
			// EscapeString first.
			return JsonRaw(name, $"\"{value}\"");
		}

		public static string JsonProperty(string name, long value)
		{
			return JsonRaw(name, value.ToString());
		}

		public static string JsonRaw(string name, string rawvalue)
		{
			return $"\"{name}\":{rawvalue}";
		}

		public static ParsedJSON ParseJSON(string json, IEqualityComparer<string> comparer = null)
		{
			var parsed = new ParsedJSON(json, comparer);
			parsed.Parse();
			return parsed;
		}

		/// <summary>
		///  As a new Q&D solution we extract JSON
		/// </summary>
		public class ParsedJSON
		{
			public enum State
			{
				Done = 0,
				readArray = 1,
				readObject = 2,
				readProperty = 3,
				readKey = 4,
				readValue = 5,
				Error = 6
			}

			/// <summary>
			/// Contains all objects from the JSON array in a list of dictionaries.
			/// </summary>
			public List<Dictionary<string, string>> Results { get; private set; }

			/// <summary>
			/// Might contain error message, see Parse()->bool.
			/// </summary>
			public string Error { get; private set; }

			public State ParseStatus { get; private set; }

			public string InitialJSON { get; private set; }
			public StringParseHelper Json { get; private set; }

			IEqualityComparer<string> _comparer;

			public ParsedJSON(string json, IEqualityComparer<string> comparer = null)
			{
				Results = new List<Dictionary<string, string>>();
				Error = string.Empty;

				InitialJSON = json;
				Json = new StringParseHelper(json, null);
				ParseStatus = State.Done;
				_comparer = comparer;
			}

			/// <summary>
			/// Parse the JSON.
			/// </summary>
			/// <returns>Returns FALSE if the parse was successful.</returns>
			public bool Parse()
			{
				try
				{
					_ParseJSON();
				}
				catch (Exception ex)
				{
					// The position is derived from how much shorter Json.Input is than the
					// original text at the moment of the error.
					int initlen = InitialJSON.Length;
					int currlen = Json.Input.Length;

					Error = string.Format("Error parsing JSON at position {0} of {1}: {2} ({3})",
										  initlen - currlen, initlen,
										  ILog.GetInnerExceptionsString(ex, "", "", false, false), ParseStatus);
				}

				// True means failure: either an exception was caught or parsing stopped before
				// reaching Done.
				return (ParseStatus != State.Done) || (!string.IsNullOrEmpty(Error));
			}

			Dictionary<string, string> _NextObject()
			{
				Dictionary<string, string> dict;
				// A comparer from the caller lets every result dictionary use, for example,
				// case-insensitive keys.
				if (_comparer != null)
				{
					dict = new Dictionary<string, string>(_comparer);
				}
				else
				{
					dict = new Dictionary<string, string>();
				}
				Results.Add(dict);
				return dict;
			}

			void _ThrowError(string error)
			{
				throw new Exception(error);
			}

			void _ParseJSON()
			{
				char c = Json.Peek();

				if (c == '{')
				{
					_ParseObject(_NextObject());
				}
				else if (c == '[')
				{
					_ParseArray();
				}
				else
				{
					_ThrowError("'[' or '{' expected");
				}

				c = Json.Peek();
				// Done is set only after the whole top-level value was read; trailing text still
				// raises an error.
				ParseStatus = State.Done;
				if (!Json.IsEmpty())
				{
					_ThrowError("unexpected characters left");
				}
			}

			void _ParseArray()
			{
				ParseStatus = State.readArray;

				Json.ReadNext('[');
				// An empty array is allowed because the loop starts only when an object follows;
				// objects are separated by commas.
				for (bool cont = (Json.Peek() == '{'); cont; cont = Json.TryReadNext(','))
				{
					_ParseObject(_NextObject());
					ParseStatus = State.readArray;
				}
				Json.ReadNext(']');
			}

			void _ParseObject(Dictionary<string, string> obj)
			{
				ParseStatus = State.readObject;

				Json.ReadNext('{');
				// The body always reads one property before checking for a comma, so an object
				// needs at least one property.
				for (bool cont = true; cont; cont = Json.TryReadNext(','))
				{
					_ParseProperty(obj);
					ParseStatus = State.readObject;
				}
				Json.ReadNext('}');
			}

			void _ParseProperty(Dictionary<string, string> obj)
			{
				ParseStatus = State.readProperty;

				var name = _ReadKey();
				ParseStatus = State.readProperty;

				Json.ReadNext(':');
				var value = _ReadValue();
				ParseStatus = State.readProperty;

				// Dictionary.Add throws on a repeated key, which Parse reports as a parse error.
				obj.Add(name, value);
			}

			string _ReadKey()
			{
				ParseStatus = State.readKey;
				Json.ReadNext('"');

				// Keys are taken verbatim up to the next quote; no escape handling applies inside
				// keys.
				int endindex = Json.IndexOf('"', 0);
				if (endindex < 0)
				{
					_ThrowError("end of key missing");
				}
				else if (endindex == 0)
				{
					_ThrowError("empty key");
				}
				string key = Json.Read(endindex);

				Json.ReadNext('"');

				return key;
			}

			string _ReadValue()
			{
				ParseStatus = State.readValue;
				string value;

				if (Json.Peek() == '\"')
				{
					value = _ReadStringValue();
				}
				else
				{
					value = _ReadRawValue();
				}

				return value;
			}

			string _ReadRawValue()
			{
				char[] endchars = { ',', '}' };
				// Unquoted values end at the next comma or closing brace and are stored as trimmed
				// text, so 42 and true arrive as the strings "42" and "true".
				int endindex = Json.IndexOfAny(endchars, 0);
				if (endindex < 0)
				{
					_ThrowError("end of number or symbol value missing");
				}
				else if (endindex == 0)
				{
					_ThrowError("empty number or symbol value");
				}

				return Json.Read(endindex).Trim();
			}

			string _ReadStringValue()
			{
				Json.ReadNext('\"');

				string value = string.Empty;

				// Reads until an unescaped quote; a backslash sends the next character through
				// _DeEscaped, so an escaped quote becomes part of the value instead of ending it.
				for (char c = Json.Read(); c != '\"'; c = Json.Read())
				{
					if (c == '\\')
					{
						c = Json.Read();
						c = _DeEscaped(c);
					}
					value += c.ToString();
				}

				return value;
			}

			char _DeEscaped(char c)
			{
				if (c == 'n') return '\n';
				if (c == 'r') return '\r';
				if (c == 't') return '\t';
				if (c == 'f') return '\f';
				if (c == 'b') return '\b';
				// Any other escaped character stands for itself, which covers quote, slash and
				// backslash.
				return c;
			}
		}
	}
}
