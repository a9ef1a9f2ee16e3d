/*
 * Growable list of booleans, built only through the static Create overloads because both
 * constructors are private. Text is read one character at a time, and StrHelper.StringToBool turns
 * each character into a bool with false as fallback. ToString writes the values back through
 * StrHelper.BoolToString. Set grows the list on demand, and Get and Set report bad positions
 * through a debug assert instead of throwing.
 */
using Com.JalteRix.Util.Logging;

using System.Collections.Generic;
using System.Text;

namespace Com.JalteRix.Util.Util
{
	public class BList
	{
		List<bool> _vals;

		BList()
		{
			_vals = new List<bool>();
		}

		BList(IEnumerable<bool> values)
		{
			_vals = new List<bool>(values);
		}

		void _AddFromString(string blist)
		{
			if (blist == null) { return; }

			blist = blist.Trim();
			// The shortened copy is used only in the per-character log message; the full trimmed
			// string is what gets parsed.
			string shortblist = StrHelper.Truncate(blist, 15, "...", 3);
			foreach (char bc in blist)
			{
				string bs = new string(bc, 1);
				string logmsg = $"BList '{shortblist}' at char '{bs}'";

				bool bv = StrHelper.StringToBool(bs, false, logmsg);
				_vals.Add(bv);
			}
		}

		public override string ToString()
		{
			if (_vals.Count == 0) { return string.Empty; }

			var b = new StringBuilder(_vals.Count + 5);
			foreach (var v in _vals)
			{
				b.Append(StrHelper.BoolToString(v));
			}
			return b.ToString();
		}

		public int Count
		{
			get { return _vals.Count; }
		}

		public int SetCount
		{
			get
			{
				int count = 0;
				foreach (var v in _vals)
				{
					if (v) { count++; }
				}
				return count;
			}
		}

		public int Add(bool value)
		{
			_vals.Add(value);
			return _vals.Count;
		}

		/// <summary>
		/// Hands out the internal list itself, not a copy, so later Add or Set calls show through
		/// it.
		/// </summary>
		public IEnumerable<bool> ToArray()
		{
			return _vals;
		}

		public void Set(int pos, bool value, bool defaults = false)
		{
			if (pos < 0)
			{
				Log.Util.DbgAssertFormat("Invalid pos '{0}' in BList.Set, ignored.", pos);
			}
			else if (pos >= _vals.Count)
			{
				// Positions past the end are filled with defaults up to pos: with 2 entries,
				// Set(5, true) adds three defaults at 2 to 4 and then true at 5.
				int initsize = pos - _vals.Count;
				for (int i = 0; i < initsize; i++)
				{
					_vals.Add(defaults);
				}
				_vals.Add(value);
			}
			else
			{
				_vals[pos] = value;
			}
		}

		public bool Get(int pos)
		{
			if (pos < 0)
			{
				Log.Util.DbgAssertFormat("Invalid pos '{0}' in BList.Get, returning FALSE.", pos);
			}
			else if (pos >= _vals.Count)
			{
				Log.Util.DbgAssertFormat("Invalid pos '{0}' in BList.Get length {1}, returning FALSE.",
										 pos, _vals.Count);
			}
			else
			{
				return _vals[pos];
			}

			return false;
		}

		public static BList Create()
		{
			return new BList();
		}

		public static BList Create(IEnumerable<bool> bools)
		{
			return new BList(bools);
		}

		public static BList Create(bool value)
		{
			var list = new BList();
			list.Add(value);
			return list;
		}

		public static BList Create(string blist)
		{
			var list = new BList();
			list._AddFromString(blist);
			return list;
		}

		public static IEnumerable<bool> ToArray(string blist)
		{
			return Create(blist).ToArray();
		}
	}
}
