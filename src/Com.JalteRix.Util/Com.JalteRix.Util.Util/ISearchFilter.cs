/*
 * Base for filters that keep the elements whose search text, supplied by the subclass, contains
 * the filter string, or matches it as a space-separated multi-pattern when UseMultiSearch is set.
 * A null or empty filter returns the input unchanged.
 */
using Com.JalteRix.Util.Logging;

using System.Collections.Generic;
using System.Linq;
namespace Com.JalteRix.Util.Util
{
	public abstract class ISearchFilter<T>
	{
		protected abstract string GetStringToSearch(T element);

		protected bool UseMultiSearch { get; set; }

		string preparedfilter;

		/// <summary>
		/// Return all elements which match the filter
		/// </summary>
		public IEnumerable<T> FilterElements(IEnumerable<T> elements,
											 string filter, bool ignoreCase)
		{
			if (string.IsNullOrEmpty(filter))
			{
				return elements;
			}

			preparedfilter = filter;
			if (UseMultiSearch)
			{
				string multiFilter = preparedfilter;
				// Filtering is deferred, so each lambda restores its own filter into the shared
				// field before matching; otherwise a later FilterElements call would change the
				// results of an earlier query that has not been enumerated yet.
				return elements.Where(e => { preparedfilter = multiFilter; return _MatchMulti(e, ignoreCase); });
			}
			else
			{
				if (ignoreCase)
				{
					preparedfilter = filter.ToLowerInvariant();
				}

				string singleFilter = preparedfilter;
				return elements.Where(e => { preparedfilter = singleFilter; return _Match(e, ignoreCase); });
			}
		}

		bool _Match(T element, bool ignoreCase)
		{
			string s = GetStringToSearch(element);
			if (string.IsNullOrEmpty(s)) return false;

			if (UseMultiSearch)
			{
				return StrHelper.MatchesMultiPattern(s, preparedfilter,
													  !ignoreCase, ' ');
			}

			if (ignoreCase)
			{
				s = s.ToLowerInvariant();
			}
			return s.Contains(preparedfilter);
		}

		bool _MatchMulti(T element, bool ignoreCase)
		{
			return StrHelper.MatchesMultiPattern(
							   GetStringToSearch(element),
							   preparedfilter, !ignoreCase, ' ');
		}
	}
}
