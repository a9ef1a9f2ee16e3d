/*
 * Routes event messages of one source to the Windows Application event log. Each write goes first
 * to the ASR logger and then, unless the writer is silent, to the event log; derived classes use
 * the protected Info, Warning and Error methods for this. The static methods register or remove
 * the source and report failures through Log.Util instead of throwing.
 */
using System;
using System.Diagnostics;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Util
{
    /// <summary>
    /// Writes events of a source to the Windows Application event log; a silent writer only logs them.
    /// </summary>
    public class EventlogWriter
    {
        public const string LOGNAME = "Application";

        private readonly string _source;
        private readonly bool _silent;

        public EventlogWriter(string source, bool silent)
        {
            _source = source;
            // A null or empty source forces silent mode, so events then reach only the ASR logger.
            _silent = silent || string.IsNullOrEmpty(source);
        }

        /// <summary>
        /// Returns true only when the source was created by this call; an existing source or a
        /// failure gives false, and a failure's exception is logged.
        /// </summary>
        public static bool RegisterEventSource(string source)
        {
            try
            {
                if (EventLog.SourceExists(source))
                    return false;
                EventLog.CreateEventSource(source, LOGNAME);
                return true;
            }
            catch (Exception ex)
            {
                Log.Util.Error(ex, "Failed to register event source " + source);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when an existing source was deleted; a missing source or a failure
        /// gives false.
        /// </summary>
        public static bool UnregisterEventSource(string source)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                    return false;
                EventLog.DeleteEventSource(source);
                return true;
            }
            catch (Exception ex)
            {
                Log.Util.Error(ex, "Failed to unregister event source " + source);
                return false;
            }
        }

        protected void WriteEventLogInfo(int id, string fmt, params object[] args)
        {
            _Write(EventLogEntryType.Information, id, fmt, args);
        }

        protected void WriteEventLogWarning(int id, string fmt, params object[] args)
        {
            _Write(EventLogEntryType.Warning, id, fmt, args);
        }

        protected void WriteEventLogError(int id, string fmt, params object[] args)
        {
            _Write(EventLogEntryType.Error, id, fmt, args);
        }

        void _Write(EventLogEntryType type, int id, string fmt, object[] args)
        {
            // Formatting runs before the try, so a format string that does not fit args throws to
            // the caller.
            string message = string.Format(fmt, args);
            Log.ASR.InfoFormat("Event {0} {1}: {2}", id, type, message);
            if (_silent)
                return;
            // A failing write is logged as a warning and not passed on.
            try
            {
                EventLog.WriteEntry(_source, message, type, id);
            }
            catch (Exception ex)
            {
                Log.ASR.Warn(ex, "Failed to write event " + id + " of " + _source);
            }
        }
    }
}
