/*
 * Answers a choice selection by reading its values and displays through the ChoiceHandler on every
 * call, then filtering them by count, text and case.
 */
namespace Com.JalteRix.VSR.BE.Queries
{
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.Util.Util;
    using Com.JalteRix.VSR.Base.ModelData;
    using Com.JalteRix.VSR.Base.Services;
    using Com.JalteRix.VSR.Base.Settings;
    using System.Collections.Generic;

    internal class ChoiceExecutor : IQueryExecutor
    {
        private ChoiceHandler _choices;

        public ChoiceExecutor( ChoiceHandler handler )
        {
            _choices = handler;
        }

        public override QueryResult GetQueryData( ISelection sel, int maxcount, string filter, ParamStringValues inputdata, QueryContext qc, System.Threading.CancellationToken cancelToken = default( System.Threading.CancellationToken ) )
        {
            SelectionChoice choice = sel as SelectionChoice;
            IEnumerable<string> choices;
            IEnumerable<string> displays;
            // File problems raised by the handler, such as a missing or oversized choice file,
            // propagate from here as exceptions.
            _choices.GetChoice( choice, out choices, out displays );
            return _FilterValues( choices, displays, maxcount, filter, choice.FilterWithCase );
        }
    }
}
