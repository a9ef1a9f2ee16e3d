/*
 * Collects report text in memory, with an optional size limit. The formatted Append and AppendLine
 * overloads run string.Format and pass the result to the plain-string versions. ReportBase sends
 * those through _CheckAppend: once the limit is exceeded, text is only counted in skipped and
 * skippedSize; otherwise _DoAppend stores it. Report keeps everything in one StringBuilder.
 * LineReport keeps a list of lines and sends each one through the FormatLine hook on output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Com.JalteRix.Util.Util {
    public abstract class IReport {
        public override string ToString() {
            return ToFormatted();
        }

        public abstract string ToFormatted();
        public abstract void AddToFormatted(StringBuilder result);

        public abstract int GetCount();
        public abstract int GetSize();

        public abstract IReport Append(string text);
        public abstract IReport AppendLine();
        public abstract IReport AppendLine(string text);

        /// <summary>
        /// Formats first, then delegates to Append(string), so the limit checks there also apply; a
        /// format error throws before anything is added.
        /// </summary>
        public virtual IReport Append(string format, object arg0) {
            return Append(string.Format(format, arg0));
        }

        public virtual IReport Append(string format, object arg0, object arg1) {
            return Append(string.Format(format, arg0, arg1));
        }

        public virtual IReport Append(string format, object arg0, object arg1, object arg2) {
            return Append(string.Format(format, arg0, arg1, arg2));
        }

        public virtual IReport Append(string format, params object[] args) {
            return Append(string.Format(format, args));
        }

        public virtual IReport AppendLine(string format, object arg0) {
            string str = string.Format(format, arg0);
            return AppendLine(str);
        }

        public virtual IReport AppendLine(string format, object arg0, object arg1) {
            string str = string.Format(format, arg0, arg1);
            return AppendLine(str);
        }

        public virtual IReport AppendLine(string format, object arg0, object arg1, object arg2) {
            string str = string.Format(format, arg0, arg1, arg2);
            return AppendLine(str);
        }

        public virtual IReport AppendLine(string format, params object[] args) {
            string str = string.Format(format, args);
            return AppendLine(str);
        }
    }

    public abstract class ILimitedReport : IReport {
        protected abstract bool IsOffLimits();
        public abstract int GetSkipped();
        public abstract int GetSkippedSize();
    }

    public abstract class ReportBase : ILimitedReport {
        /// <summary>
        /// A limit of 0 or less means no limit; otherwise the limit is compared with size, the
        /// number of appended characters.
        /// </summary>
        public ReportBase(int limit = 0) {
            count = 0; size = 0; this.limit = limit;
            skipped = 0; skippedSize = 0;
        }

        protected int count;
        protected int size;
        protected int limit;
        protected int skipped;
        protected int skippedSize;

        protected abstract void _DoAppend(string text, bool eol = false);
        protected abstract void _CheckAppend(string text, bool eol = false);

        /// <summary>
        /// The check runs before each append, so the append that crosses the limit is still kept
        /// and only later ones are skipped. With limit 10 and size 8, a 5-character append passes
        /// (10 &lt; 8 is false) and raises size to 13; after that every append is skipped.
        /// </summary>
        protected override bool IsOffLimits() {
            return (limit > 0) && (limit < size);
        }

        public override int GetSkipped() {
            return skipped;
        }

        public override int GetSkippedSize() {
            return skippedSize;
        }

        public override string ToFormatted() {
            StringBuilder sb = new StringBuilder();
            AddToFormatted(sb);
            return sb.ToString();
        }

        public override int GetCount() {
            return count;
        }

        public override int GetSize() {
            return size;
        }

        public override IReport Append(string text) {
            _CheckAppend(text, false);
            return this;
        }

        public override IReport AppendLine() {
            _CheckAppend("", true);
            return this;
        }

        public override IReport AppendLine(string text) {
            _CheckAppend(text, true);
            return this;
        }
    }

    public class Report : ReportBase {
        public Report(int limit = 0) : base(limit) {
            data = new StringBuilder();
        }

        protected StringBuilder data;

        protected override void _DoAppend(string text, bool eol = false) {
            if (eol)
                data.AppendLine(text);
            else
                data.Append(text);
            // count grows once per accepted call and size only by the text length, so the line
            // break added by AppendLine is not counted in size.
            count++;
            size += text.Length;
        }

        /// <summary>
        /// A skipped call adds 1 to skipped and its whole length to skippedSize.
        /// </summary>
        protected override void _CheckAppend(string text, bool eol = false) {
            if (IsOffLimits()) {
                skipped++;
                skippedSize += text.Length;
            } else {
                _DoAppend(text, eol);
            }
        }


        public override void AddToFormatted(StringBuilder result) {
            result.Append(data.ToString());
        }

        public override string ToFormatted() {
            return data.ToString();
        }
    }

    /// <summary>
    /// data holds one entry per line; the last entry is the line still being written, and an empty
    /// last entry means the previous line was just terminated.
    /// </summary>
    public class LineReport : ReportBase {
        private static string[] SEP = new string[] { Environment.NewLine };

        public LineReport(int limit = 0) : base(limit) {
            data = new List<string>();
        }

        protected List<string> data;

        /// <summary>
        /// Returns the index of the open line, adding an empty one first if the list is empty.
        /// </summary>
        private int _GetCurrentLine() {
            int size = data.Count;
            if (size == 0) {
                data.Add("");
                ++size;
            }
            return size-1;
        }

        /// <summary>
        /// count is not touched here; LineReport derives it from data in GetCount.
        /// </summary>
        protected override void _DoAppend(string text, bool eol = false) {
            if (!string.IsNullOrEmpty(text)) {
                int ln = _GetCurrentLine();
                data[ln] = data[ln] + text;
                size += text.Length;
            }

            if (eol && !text.EndsWith(Environment.NewLine, StringComparison.Ordinal))
                data.Add("");
        }

        /// <summary>
        /// After StrHelper.NormalizeLinebreaks, the text is split at '\n' and the limit is checked
        /// per line, so skipped counts lines. Each piece but the last becomes a finished line, and
        /// the last piece takes the caller's eol flag unless it is empty. For example,
        /// AppendLine("a\n") gives the pieces "a" and "": it terminates "a" and drops the empty
        /// piece, so no blank line is added.
        /// </summary>
        protected override void _CheckAppend(string text, bool eol = false) {
            text = StrHelper.NormalizeLinebreaks(text);
            string [] lines = text.Split('\n');
            int linecount = lines.Length;

            for (int i = 0; i < linecount; ++i) {
                string line = lines[i];

                if (IsOffLimits()) {
                    skipped++;
                    skippedSize += line.Length;
                } else if (i < linecount -1) {
                    _DoAppend(line, true /* eol */);
                } else {
                    if (!string.IsNullOrEmpty(line))
                        _DoAppend(line, eol);
                    else
                        break;      // skip empty last line
                }
            }
        }

        /// <summary>
        /// Hook for subclasses to decorate each line on output; the default returns the line
        /// unchanged.
        /// </summary>
        protected virtual string FormatLine(string content) {
            return content;
        }


        public override void AddToFormatted(StringBuilder result) {
            int size = GetCount();
            for (int i = 0; i < size; ++i) {
                string line = data[i];
                if (i == size - 1 && string.IsNullOrEmpty(line))
                    break;
                result.AppendLine(FormatLine(line));
            }
        }

        /// <summary>
        /// Counts lines, leaving out an empty trailing entry. After AppendLine("a"), data is ["a",
        /// ""] and the count is 1; after a further Append("b"), data is ["a", "b"] and the count is
        /// 2.
        /// </summary>
        public override int GetCount() {
            int size = data.Count;
            if (size > 0) {
                if (string.IsNullOrEmpty(data[size - 1]))
                    return size -1;
                else
                    return size;
            } else
                return 0;
        }
    }
}
