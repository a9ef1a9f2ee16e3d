/*
 * Base for query executors: subclasses implement GetQueryData, and all of them share static
 * helpers that turn key and display lists into a QueryResult capped at maxcount. Separator-joined
 * strings are split and trimmed first, then _FilterValues matches each entry against the filter
 * and sets the "more" flag when results were cut off. MakeQueryReason builds a log text from a
 * QueryContext, and FilterHelper maps typed elements to keys and display strings before handing
 * them to the same filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.BE.Queries
{
  internal abstract class IQueryExecutor
  {
    public abstract QueryResult GetQueryData(ISelection query, int maxcount, string filter, ParamStringValues inputdata, QueryContext qc, CancellationToken cancelToken);

    private static string[] _StringToColl(string str, string separator, bool trim = false, string repl = "")
    {
      var ret = str.Split(new string[] { separator }, StringSplitOptions.None);
      if (trim)
        ret = ret.Select(s => s.Trim()).Select(t => (string.IsNullOrEmpty(t)) ? repl : t).ToArray();

      return ret;
    }

    protected static QueryResult _FilterFromStringProps(string values, string displays, string separator, int maxcount, string filter, bool withCase, bool withKeys = false)
    {
      // Null or empty values give no keys, and displays are split only when there are keys to pair
      // them with.
      var keys = string.IsNullOrEmpty(values) ? new string[0] : _StringToColl(values, separator, trim: true).ToArray();
      var vals = new string[0];
      if ((keys.Length > 0) && !string.IsNullOrEmpty(displays))
        vals = _StringToColl(displays, separator, trim: true).ToArray();

      return _FilterValues(keys, vals, maxcount, filter, withCase, withKeys);
    }

    protected static QueryResult _FilterValues(IEnumerable<string> keys, IEnumerable<string> vals, int maxcount, string filter, bool withCase, bool withKeys = false)
    {
      var more = false;
      if (!string.IsNullOrEmpty(filter))
      {
        var fkeys = keys.ToArray();
        var fvals = vals.ToArray();
        // When the display count differs from the key count, displays are ignored, matching uses
        // keys only and every kept entry gets an empty display string.
        var hasValues = fkeys.Length == fvals.Length;      // ChoiceHandling does not provide values, key only
        var k = new List<string>();
        var v = new List<string>();
        for (var i = 0; i < fkeys.Length; i++)
        {
          var matched = true;
          var val = "";
          if (hasValues)
          {
            val = fvals[i];
            matched = StrHelper.MatchesMultiPattern(val, filter, withCase);
          }
          // Because this uses &=, with displays present and withKeys set, both the display and the
          // key must match the filter.
          if (!hasValues || withKeys)
            matched &= StrHelper.MatchesMultiPattern(fkeys[i], filter, withCase);

          if (matched)
          {
            // The cap is checked when a further match is found, so "more" means at least one extra
            // match exists; with maxcount 2 and three matches, the third sets more and stops the
            // loop.
            if (k.Count >= maxcount)
            {
              more = true;
              break;
            }

            k.Add(fkeys[i]);
            v.Add(val);
          }
        }

        keys = k;
        vals = v;
      }
      else if ((keys.Count() > maxcount) || (vals.Count() > maxcount))
      {
        keys = keys.Take(maxcount).ToList();
        vals = vals.Take(maxcount).ToList();
        more = true;
      }

      return QueryResult.Create(keys, vals, more);
    }

    protected static string MakeQueryReason(QueryContext qc)
    {
      if (qc.GetTest())
        return AppStrings.ReasonQueryTest;

      if (qc.GetInteractive())
      {
        var action = qc.GetOriginatingAction();
        // An interactive context is expected to carry a RequestInfo, since its ReqContext is read
        // here without a null check.
        var par = qc.GetRequestInfo().ReqContext;
        var ret = "Action";
        if (action != null)
          ret += " '" + action.DisplayName + "'";
        if (!string.IsNullOrEmpty(par))
          ret += " Parameter '" + par + "'";

        return ret;
      }

      return AppStrings.ReasonQuerySched;
    }

    internal abstract class FilterHelper<T>
    {
      /// <summary>
      /// Keys are trimmed, and elements with a null or blank key are dropped together with their
      /// display string, so both lists stay the same length.
      /// </summary>
      public QueryResult FilterT(IEnumerable<T> elems, int maxcount, string filter = "", bool withCase = false, bool withKeys = false)
      {
        var keys = new List<string>();
        var vals = new List<string>();
        foreach (var e in elems)
        {
          var k = getKey(e);
          if (k != null)
            k = k.Trim();

          if (string.IsNullOrEmpty(k))
            continue;

          keys.Add(k);
          vals.Add(getDisplayString(e));
        }

        return _FilterValues(keys, vals, maxcount, filter, withCase, withKeys);
      }
      public abstract string getKey(T elem);
      public abstract string getDisplayString(T elem);
      public abstract string[] getDisplayAttributes();
    }
  }
}
