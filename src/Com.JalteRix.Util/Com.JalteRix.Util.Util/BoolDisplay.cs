/*
 * Tri-state boolean (true, false or unset) parsed from loose text and rendered as yes/no, on/off
 * or 1/0. Create(string) trims the input and matches the word forms case-insensitively. Null or
 * unrecognized text yields the unset state, which renders as an empty string in every format.
 */
using System;

namespace Com.JalteRix.Util.Util
{
	public class BoolOption
	{
		bool? _val;
		BoolOption(bool? value)
		{
			_val = value;
		}

		public bool HasValue
		{
			get { return _val.HasValue; }
		}

		/// <summary>
		/// Careful, might throw exception if !HasValue!
		/// </summary>
		public bool Value
		{
			get { return _val.Value; }
		}

		public string YesNoValue
		{
			get
			{
				if (!_val.HasValue) { return None; }

				return _val.Value ? Yes : No;
			}
		}

		public string OnOffValue
		{
			get
			{
				if (!_val.HasValue) { return None; }

				return _val.Value ? On : Off;
			}
		}

		public string Value01
		{
			get
			{
				if (!_val.HasValue) { return string.Empty; }

				return _val.Value ? "1" : "0";
			}
		}

		public static string None { get { return ""; } }
		public static string Yes { get { return "yes"; } }
		public static string No { get { return "no"; } }
		public static string On { get { return "on"; } }
		public static string Off { get { return "off"; } }

		public static BoolOption Create(bool value)
		{
			return new BoolOption(value);
		}

		public static BoolOption Create(string value)
		{
			if (value == null)
			{
				return new BoolOption(null);
			}

			string v = value.Trim();
			var scomp = StringComparison.OrdinalIgnoreCase;
			// "1" and "0" are compared exactly, while the word forms ignore case, so " YES " and
			// "$True" both give true.
			if (v.Equals("true", scomp) || v.Equals("$true", scomp)
			    || v.Equals(On, scomp) || v.Equals(Yes, scomp) || v.Equals("1"))
			{
				return Create(true);
			}

			if (v.Equals("false", scomp) || v.Equals("$false", scomp)
			    || v.Equals(Off, scomp) || v.Equals(No, scomp) || v.Equals("0"))
			{
				return Create(false);
			}

			// Anything else, including an empty string, gives an unset option rather than an
			// error.
			return new BoolOption(null);
		}

		public static string ToYesNoValue(string value)
		{
			return Create(value).YesNoValue;
		}

		public static string ToOnOffValue(string value)
		{
			return Create(value).OnOffValue;
		}
	}
}
