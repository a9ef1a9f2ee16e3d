/*
 * Declares a contract for being notified that a selection's query has changed, with an optional
 * force flag.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using System.Collections.Concurrent;

namespace Com.JalteRix.VSR.BE.Queries
{
    public interface ICacheRefresher
    {
        void NotifyQueryChanged(ISelection sel, bool force=false);
    }
}
