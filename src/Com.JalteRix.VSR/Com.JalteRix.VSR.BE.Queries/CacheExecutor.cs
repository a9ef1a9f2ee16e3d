/*
 * Serves a selection's results from key and display strings cached on the selection itself, and
 * stores, clears or marks those cached values. All RT_ cache reads and writes here run under one
 * lock per executor instance, so a reader sees keys and displays from the same store call as long
 * as writers use this instance. GetQueryData only takes the strings under the lock; splitting and
 * filtering run after it is released.
 */
namespace Com.JalteRix.VSR.BE.Queries
{
    using System;
    using System.Threading;
    using Com.JalteRix.Util.DirectoryServices;
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.Util.Util;
    using Com.JalteRix.Util.Windows;
    using Com.JalteRix.VSR.Base.ModelData;
    using Log = Com.JalteRix.Util.Logging.Log;

    internal class CacheExecutor : IQueryExecutor
    {
        private readonly object _lock = new object();

        public CacheExecutor()
        {
        }

        public override QueryResult GetQueryData( ISelection sel, int maxcount, string filter, ParamStringValues inputdata, QueryContext qc, CancellationToken cancelToken = default( CancellationToken ) )
        {
            // The selection is expected to be marked cached; a debug assertion logs when it is
            // not.
            Log.ASR.DbgAssertFormat( sel.RT_Cached, "CacheExecutor: {0} is not cached?!", sel.ToStringD() );
            string sep = ModelHelper.GetStrCollSeparator( ISelection.SchemaProperties.RT_CachedKeySet );
            string cached_keys, cached_disps;
            lock ( _lock )
            {
                // An error is returned only when a last error message exists and nothing is
                // cached. With cached entries, the old sets are served despite the error.
                if ( !string.IsNullOrEmpty( sel.RT_LastErrorMsg ) && sel.RT_CachedCount == 0 )
                    return QueryResult.CreateWithError( sel.RT_LastErrorMsg );
                cached_keys = sel.RT_CachedKeySet;
                cached_disps = sel.RT_CachedDisplaySet;
            }
            return _FilterFromStringProps( cached_keys, cached_disps, sep, maxcount, filter, sel.FilterWithCase, sel.FilterWithKeys );
        }

        public void Cache_Store( ISelection sel, QueryResult outdata )
        {
            lock ( _lock )
            {
                sel.RT_CacheRefreshed = DateTime.UtcNow;
                // The properties are written in order under the lock, so no reader sees a
                // half-written set.
                sel.RT_CacheDirty = false;  // Cached Keys are now clean, assuming all went well
                // This line smells... Clear both:
                sel.RT_CachedKeySet = "";
                sel.RT_CachedDisplaySet = "";
                sel.RT_CachedDisplaySet = outdata.DisplaySet;
                sel.RT_CachedKeySet = outdata.KeySet;
                sel.RT_CachedCount = outdata.Count;
                sel.RT_Cached = true;
            }
        }

        /// <summary>
        /// Caches keys without displays and takes the count from the caller, not from the keys.
        /// </summary>
        public void Cache_StoreDirect( SelectionChoice sel, string keys, int count )
        {
            lock ( _lock )
            {
                sel.RT_CacheRefreshed = DateTime.UtcNow;
                sel.RT_CacheDirty = false;  // Cached Keys are now clean, assuming all went well
                sel.RT_CachedDisplaySet = "";
                sel.RT_CachedKeySet = keys;
                sel.RT_CachedCount = count;
                sel.RT_Cached = true;
            }
        }

        public void Cache_Clear( ISelection sel )
        {
            lock ( _lock )
            {
                sel.RT_Cached = false;
                sel.RT_CachedCount = 0;
                sel.RT_CachedKeySet = "";
                sel.RT_CachedDisplaySet = "";
                sel.RT_CacheDirty = false;
                sel.RT_CacheRefreshed = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Marks the cache as fresh and clean but leaves the previous key and display sets and the
        /// count untouched, so later reads keep serving them.
        /// </summary>
        public void Cache_StoreUnsuccessful( ISelection sel )
        {
            lock ( _lock )
            {
                sel.RT_Cached = true;
                sel.RT_CacheDirty = false;  // Cached Keys are now clean, assuming all went well
                sel.RT_CacheRefreshed = DateTime.UtcNow;
            }
        }
    }
}
