// Stand-in of the Windows event log: sources are files under <VSR_WINDOWS_ROOT>/eventlog/sources, and each log
// is a text file <VSR_WINDOWS_ROOT>/eventlog/<log>.log with one line an entry: time, type, source, id, message.
using System;
using System.IO;
using VSR.Stubs.Windows;

namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4
    }

    public static class EventLog
    {
        private static readonly object _lock = new object();

        static string _SourceFile(string source)
        {
            return Path.Combine(WindowsRoot.Folder(Path.Combine("eventlog", "sources")), WindowsRoot.SafeName(source));
        }

        public static bool SourceExists(string source)
        {
            return File.Exists(_SourceFile(source));
        }

        public static void CreateEventSource(string source, string logName)
        {
            if (SourceExists(source))
                throw new ArgumentException("Source " + source + " already exists");
            File.WriteAllText(_SourceFile(source), logName);
        }

        public static void DeleteEventSource(string source)
        {
            if (!SourceExists(source))
                throw new ArgumentException("Source " + source + " is not registered");
            File.Delete(_SourceFile(source));
        }

        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID)
        {
            // An unregistered source throws here, whereas the Windows EventLog.WriteEntry
            // registers the source itself (in the Application log) and then writes.
            if (!SourceExists(source))
                throw new InvalidOperationException("Source " + source + " is not registered");
            var log = File.ReadAllText(_SourceFile(source));
            var line = string.Format("{0:o}\t{1}\t{2}\t{3}\t{4}{5}", DateTime.UtcNow, type, source, eventID,
                                     message.Replace("\r", "").Replace("\n", "\\n"), Environment.NewLine);
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(WindowsRoot.Folder("eventlog"), WindowsRoot.SafeName(log) + ".log"), line);
            }
        }
    }
}
