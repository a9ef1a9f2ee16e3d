/*
 * Stores named string tags per instance in a dictionary, with overloads for bool and long that
 * convert values to strings on write and back on read. Typed reads look up the string with the
 * default already converted, so a missing tag returns the default. Subclasses can override the
 * storage and both conversions.
 */
using System;
using System.Collections.Generic;

using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Entities.Framework
{
public class TaggedClass
{
	// Tag values for bools are stored as numerals
	static readonly string _BOOL_TRUE = "1";
	static readonly string _BOOL_FALSE = "0";

	IDictionary<string, string> _DynTags;
	string _DisplayName;

	public TaggedClass(string displayname)
	{
		_DisplayName = displayname;
		_DynTags = new Dictionary<string, string>();
	}


	/// <summary>
	/// Replaces any existing value and returns this, so calls can be chained.
	/// </summary>
	public virtual TaggedClass SetTag(string name, string value)
	{
		_DynTags[name] = value;
		return this;
	}

	public virtual string GetTag(string name, string defaultval = "")
	{
		return _DynTags.ContainsKey(name) ? _DynTags[name] : defaultval;
	}

	public virtual bool HasTag(string name)
	{
		return _DynTags.ContainsKey(name);
	}

	public TaggedClass SetTag(string name)
	{
		return SetTag(name, true);
	}

	public TaggedClass SetTag(string name, bool value)
	{
		return SetTag(name, _ConvertTo(value));
	}

	public bool GetTag(string name, bool defaultval)
	{
		var val = GetTag(name, _ConvertTo(defaultval));
		return _ConvertFrom(name, defaultval, val);
	}

	protected virtual string _ConvertTo(bool val)
	{
		return val ? _BOOL_TRUE : _BOOL_FALSE;
	}

	protected virtual bool _ConvertFrom(string name, bool defaultval, string val)
	{
		if (String.IsNullOrEmpty(val)) return defaultval;

		if (String.Equals(val, _BOOL_TRUE, StringComparison.Ordinal)) return true;
		if (String.Equals(val, _BOOL_FALSE, StringComparison.Ordinal)) return false;

		// Any other value, such as "yes", is logged as a warning and read as true.
		Log.FrmWrk.WarnFormat("Unexpected tag value: {0}-Tag '{1}' has non-bool value '{2}'", _DisplayName, name, val);
		return true;
	}

	public TaggedClass SetTag(string name, long value)
	{
		return SetTag(name, _ConvertTo(value));
	}

	public long GetTag(string name, long defaultval)
	{
		var val = GetTag(name, _ConvertTo(defaultval));
		return _ConvertFrom(name, defaultval, val);
	}

	protected virtual string _ConvertTo(long val)
	{
		return Convert.ToString(val);
	}

	protected virtual long _ConvertFrom(string name, long defaultval, string val)
	{
		// Convert.ToInt64 throws for text like "abc" or for values beyond the long range; both
		// cases fall through to the assertion and return the default.
		try
		{
			return Convert.ToInt64(val);
		}
		catch(Exception) {}

		Log.FrmWrk.DbgAssertFormat(false, "Unexpected tag value: {0}-Tag '{1}' has non-number value '{2}'", _DisplayName, name, val);
		return defaultval;
	}
}
}
