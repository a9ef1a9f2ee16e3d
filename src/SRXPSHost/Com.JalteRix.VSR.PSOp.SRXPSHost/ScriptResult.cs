/*
 * Collects what one script run produces: two size-limited reports for output and errors, result
 * strings, string lists and named reports. Every string and every collection starts empty, so
 * readers need no null checks unless a caller sets a property to null. AddReport writes a report's
 * text and, when the report kept only part of its lines, adds a note of how much was left out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.VSR.PSOp.SRXPSHost {
    /// <summary>
    /// What a script run leaves for report.log: output and error reports, result values and strings.
    /// </summary>
    class ScriptResult {
        public ScriptResult(int reportSize, int reportWidth) {
            Report = new PSReport(reportSize, reportWidth, true);
            Errors = new PSReport(reportSize, reportWidth, false);
            OutMessage = "";
            OutResultEmail = "";
            OutReportEmail = "";
            OutResultHtml = "";
            OutObjectJSON = "";
            // Report names are matched ignoring case.
            OutMessages = new Dictionary<string, Report>(StringComparer.OrdinalIgnoreCase);
            OutStrings = new List<string>();
            OutStrings2 = new List<string>();
        }

        public PSReport Report { get; private set; }
        public PSReport Errors { get; private set; }

        public bool Success { get; set; }
        public bool IsValid { get; set; }
        public TimeSpan ElapsedTime { get; set; }

        public string OutMessage { get; set; }
        public string OutResultEmail { get; set; }
        public string OutReportEmail { get; set; }
        public string OutResultHtml { get; set; }
        public string OutObjectJSON { get; set; }
        public IDictionary<string, Report> OutMessages { get; private set; }
        public List<string> OutStrings { get; private set; }
        public List<string> OutStrings2 { get; private set; }
        public int Outs { get; set; }

        public string GetReport(IReport report, bool errors = false) {
            StringBuilder sb = new StringBuilder();
            AddReport(sb, report, errors);
            return sb.ToString();
        }

        // the report's text, and what its size limit left out
        public void AddReport(StringBuilder sb, IReport report, bool errors = false) {
            report.AddToFormatted(sb);
            ILimitedReport limited = report as ILimitedReport;
            // For example, with 12 lines skipped totalling 3400 characters, it appends !!!12 more
            // lines (3400 characters) left out!!!, with errors in place of lines when errors is
            // true; reports that are not ILimitedReport get no note.
            if (limited != null && limited.GetSkipped() > 0) {
                sb.AppendFormat("!!!{0} more {1} ({2} characters) left out!!!", limited.GetSkipped(), errors ? "errors" : "lines", limited.GetSkippedSize());
                sb.AppendLine();
            }
        }
    }
}
