/*
 * Dictionary with helpers that fill and read it while skipping null keys and values that fail a
 * validity check. The default check accepts any non-null value, subclasses can override
 * _isValidValue, and the ...If variants take their own check. Every write ends in Set, which
 * overwrites an existing key, so later entries with the same key win.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.JalteRix.Util.Util
{
	public class ValuesDict<K, T> : Dictionary<K, T>
	{
		public delegate K NameExtractor(T value);
		public delegate bool ValueIsValid(T value);

		public ValuesDict()
			: base()
		{
		}

		public ValuesDict(ValuesDict<K, T> tocopy)
			: base(tocopy)
		{ }

		public ValuesDict(IEqualityComparer<K> comparer)
			: base(comparer)
		{ }

		public ValuesDict(ValuesDict<K, T> tocopy, IEqualityComparer<K> comparer)
			: base(tocopy, comparer)
		{ }

		public static ValuesDict<K, T> FromValues(IEnumerable<T> values,
												  NameExtractor getNameFunc)
		{
			var from = new ValuesDict<K, T>();
			from.FillFromValues(values, getNameFunc);
			return from;
		}

		public T ExtractByName(K name, T missingvalue = default(T))
		{
			if (name == null) { return missingvalue; }

			if (!ContainsKey(name))
			{
				return missingvalue;
			}
			return this[name];
		}

		/// <summary>
		/// Missing or null names are dropped, so the result can be shorter than the input; the
		/// overload with missingvalue keeps one entry per name instead.
		/// </summary>
		public T[] ExtractByNames(IEnumerable<K> names)
		{
			if (names == null) { return new T[] { }; }

			var found = new List<T>();
			foreach (var name in names)
			{
				if (name == null) { continue; }

				if (ContainsKey(name))
				{
					found.Add(this[name]);
				}
			}

			return found.ToArray();
		}

		public T[] ExtractByNames(IEnumerable<K> names, T missingvalue)
		{
			if (names == null) { return new T[] { }; }

			return names.Select(name => ExtractByName(name, missingvalue)).ToArray();
		}

		public void FillFromLists(IEnumerable<K> names, IEnumerable<T> values)
		{
			FillFromListsIf(names, values, _isValidValue);
		}

		public void FillFromListsIf(IEnumerable<K> names, IEnumerable<T> values,
									ValueIsValid validFunc)
		{
			// Names and values are paired by index and the count comes from names; a shorter
			// values list yields default(T), which the default check rejects for reference and
			// nullable types.
			int count = (names != null) ? names.Count() : 0;
			for (int i = 0; i < count; i++)
			{
				var name = names.ElementAtOrDefault(i);
				var val = values.ElementAtOrDefault(i);
				SetIf(name, val, validFunc);
			}
		}

		public void FillFromOther(ValuesDict<K, T> other)
		{
			FillFromOtherIf(other, _isValidValue);
		}

		public void FillFromOtherIf(ValuesDict<K, T> other, ValueIsValid validFunc)
		{
			var names = other.Keys;
			var values = names.Select(key => other[key]);
			FillFromListsIf(names, values, validFunc);
		}

		public void FillFromValues(IEnumerable<T> values, NameExtractor getNameFunc)
		{
			FillFromValuesIf(values, getNameFunc, _isValidValue);
		}

		public void FillFromValuesIf(IEnumerable<T> values, NameExtractor getNameFunc,
									 ValueIsValid validFunc)
		{
			int nameCount = (values != null) ? values.Count() : 0;
			for (int i = 0; i < nameCount; i++)
			{
				var val = values.ElementAtOrDefault(i);
				// The check runs before the name is extracted, so getNameFunc never sees a value
				// that fails it.
				if (validFunc(val))
				{
					var name = getNameFunc(val);
					Set(name, val);
				}
			}
		}

		public bool SetIfValid(K name, T value)
		{
			return SetIf(name, value, _isValidValue);
		}

		public bool SetIf(K name, T value, ValueIsValid validFunc)
		{
			if (!validFunc(value))
			{
				return false;
			}

			return Set(name, value);
		}

		public bool Set(K name, T value)
		{
			if (name == null)
			{
				return false;
			}

			this[name] = value;

			return true;
		}

		protected virtual bool _isValidValue(T value)
		{
			// For non-nullable value types this is always true, so nothing is filtered.
			return (value != null);
		}
	}
}
