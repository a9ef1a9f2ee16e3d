/*
 * Serves SelectionList queries by splitting the list's stored key and display strings on the
 * separator configured for the Keys property, then filtering them with the list's case and
 * key-matching options.
 */
using System.Threading;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.Queries
{
  internal class ListExecutor : IQueryExecutor
  {
    public ListExecutor() { }

    public override QueryResult GetQueryData(ISelection sel, int maxcount, string filter, ParamStringValues inputdata, QueryContext qc, CancellationToken cancelToken)
    {
      var lst = sel as SelectionList;
      var sep = ModelHelper.GetStrCollSeparator(SelectionList.SchemaProperties.Keys, "\n");      // The list stores multiple entries with this nonprintable char separator
      return _FilterFromStringProps(lst.Keys, lst.Displays, sep, maxcount, filter, lst.FilterWithCase, lst.FilterWithKeys);
    }
  }
}
