/*
 * Measures how long a using block takes, from construction to Dispose, and logs it then. A run at
 * or above the threshold in milliseconds is logged as info; a shorter one is logged as debug only
 * when withDuration is set, otherwise nothing is logged.
 */
using System;
using System.Diagnostics;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Times a block (using) and logs its runtime on Dispose: as info when it took the threshold or longer, else as debug.
    /// </summary>
    public class RuntimeLogger : IDisposable {
        public const int DEFAULT_TRESHOLD_MS = 1000;

        private ILog _log;
        private Stopwatch _watch = Stopwatch.StartNew();
        private bool _withDuration;
        private int _treshold;

        public RuntimeLogger(ILog log, string blockName, bool logattempt = false, bool withDuration = false, int defaultTreshold = DEFAULT_TRESHOLD_MS) {
            // A null log falls back to Log.Util.
            _log = log ?? Log.Util;
            BlockName = blockName;
            _withDuration = withDuration;
            _treshold = defaultTreshold;
            if (logattempt)
                _log.DebugFormat("{0}: started.", BlockName);
        }

        /// <summary>
        /// The format overloads build the block name once and use DEFAULT_TRESHOLD_MS without
        /// duration logging.
        /// </summary>
        public RuntimeLogger(ILog log, string format, object arg0)
            : this(log, string.Format(format, arg0)) { }

        public RuntimeLogger(ILog log, string format, object arg0, object arg1, bool logattempt)
            : this(log, string.Format(format, arg0, arg1), logattempt) { }

        public RuntimeLogger(string blockName, bool logattempt, int defaultTreshold = DEFAULT_TRESHOLD_MS)
            : this(Log.Util, blockName, logattempt, false, defaultTreshold) { }

        public string BlockName { get; private set; }

        /// <summary>The time since the start.</summary>
        public TimeSpan Elapsed {
            get { return _watch.Elapsed; }
        }

        public void Dispose() {
            // A stopped watch marks an earlier Dispose, so a second call logs nothing.
            if (!_watch.IsRunning)
                return;
            _watch.Stop();
            // With the default 1000, a block of 1000 ms is logged as info, one of 999 ms as debug
            // or not at all.
            if (_watch.ElapsedMilliseconds >= _treshold)
                _log.InfoFormat("{0}: took {1}.", BlockName, Elapsed);
            else if (_withDuration)
                _log.DebugFormat("{0}: took {1}.", BlockName, Elapsed);
        }
    }
}
