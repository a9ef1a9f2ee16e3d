/*
 * Runs one PowerShell job in its own host process and writes the outcome to an INI-style XML file
 * in the working directory. Main reads the command line and an optional options INI, starts
 * logging, and builds a PSJob from the input. It sizes a ScriptResult from report width and size
 * options, which the job can switch to their large values, then runs the job through PSRunner
 * while a ShutdownTrigger and a ProcessKiller watch it. GenerateResultReports turns the result
 * into job, per-host, local and out sections; any uncaught exception instead yields a single
 * main-error document and exit code 1. PSReport keeps output in separate pre, post, local, invoke
 * and per-host buckets, each capped in size and optionally wrapped to a fixed width.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Util.INI;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.PSOp.SRXPSHost {
    class SRXPSHost {
        /// <summary>
        /// Relative to the current directory; Main writes it on both the success path and the
        /// exception path.
        /// </summary>
        private const string Reportfile         = "report.log";
        /// <summary>
        /// Set by Main to the name of the working directory, and used in console and log messages,
        /// including KillerNotify.
        /// </summary>
        private static string Engine            = "";

        /// <summary>
        /// Defaults for the Report keys of the options file; the large values apply only when the
        /// job carries the matching PSJob option.
        /// </summary>
        private const int REPORT_WIDTH          = 120;
        private const int REPORT_WIDTH_LARGE    = 1000;
        private const int REPORT_SIZE           = 50000;
        private const int REPORT_SIZE_LARGE     = 1000000;

        // options file  this or this
        static string optionsfile0              = @"..\options.ini";
        /// <summary>
        /// _GetOptions checks this name in the current directory first, then optionsfile0 in the
        /// parent directory.
        /// </summary>
        static string optionsfile1              = @"options.ini";

        //------------------------------------------------------------
        // private static XML helpers  Sections

        private const string XML_JOBSECTION    = "job";
        /// <summary>
        /// Host sections get a running number appended, so they are named result0, result1 and so
        /// on.
        /// </summary>
        private const string XML_RESULTSECTION = "result";
        private const string XML_LOCALSECTION  = "local";
        private const string XML_INVOKESECTION = "invoke";
        private const string XML_OUTSECTION    = "out";

        //------------------------------------------------------------
        // private static XML helpers  Keys

        // results
        private const string XML_TARGET = "target";
        private const string XML_ELAPSED = "elapsed";
        private const string XML_REPORT = "report";
        private const string XML_ERRORS = "errors";
        private const string XML_ERRORREPS = "errorreport";

        // job
        private const string XML_ID = "id";
        private const string XML_TITLE = "title";
        private const string XML_LOCAL = "local";
        private const string XML_INVOKE = "invoke";
        private const string XML_RESULTS = "results";
        private const string XML_MESSAGE = "message";
        private const string XML_RESULTEMAIL = "resultemail";
        private const string XML_REPORTEMAIL = "reportemail";
        private const string XML_RESULTHTML = "resulthtml";
        private const string XML_OUTS = "outs";
        private const string XML_OUTJSON = "outjson";
        // out
        private const string XML_COUNT = "count";
        private const string XML_OUTENTRY = "outentry";
        private const string XML_OUTENTRY2 = "outentry2";

        // Killer
        internal static void KillerNotify() {
            Console.WriteLine("*** SRX Forced shutdown: Killing SRXPSHost process (Engine {0}) ...", Engine);
            Log.JobO.Warn("[Killer] *************************************");
            Log.JobO.Warn("[Killer] *************************************");
            Log.JobO.Warn("[Killer] *************************************");
        }

        // --------------------------------------------------------------------
        //
        static void Main(string[] args) {
            // exit error code - default is 0!
            int exiterror = 0;

            try {
                // A failure here is not fatal; the host keeps running with the default console
                // encoding.
                Console.OutputEncoding = System.Text.Encoding.UTF8;
            }
            catch (Exception e) {
                Log.JobO.WarnFormat(e, "Can't set Console.OutputEncoding to UTF-8."); // No logger available!
            }

            // 1. cmd line arguments
            INIXml results;
            CommandLine cmdline = new CommandLine();
            cmdline.DefineBoolParameter("-debug", "Optional: debug mode", false);
            // With no arguments the process prints usage and exits with -1 before logging starts
            // or any report file is written.
            if (args.Length == 0) {
                DisplayUsage();
                Console.WriteLine(cmdline.GetParameterDescription());
                Environment.Exit(-1);
            }
            cmdline.Load(args);
            bool debug = cmdline.GetBoolParameter("-debug");

            // 2. Options from INI options file
            DirectoryInfo di = new DirectoryInfo(Environment.CurrentDirectory);
            // The engine name is the last folder of the working directory, e.g. a working
            // directory ending in \Engine3 gives "Engine3".
            Engine = di.Name;

            IINI options = new IINI();
            string optionsfile = "";
            // A failing options read is not fatal: options stays an empty IINI, so every later Get
            // call returns its default, and optionsfile holds the exception text, which is logged
            // below as the options file line.
            try {
                options = _GetOptions(out optionsfile);
            }
            catch (Exception ex) {
                optionsfile = ILog.GetInnerExceptionsString(ex, "", "", true, true);
            }

            // 3. Logging
            string logfile = Path.Combine(di.FullName, "scr_psrunner.log");
            // Old logs kept defaults to 5 when the options have no Logging/KeepLogs entry.
            int keeplogs = (int)options.GetLong("Logging", "KeepLogs", 5);
            Log.InitializeLogging(new Com.JalteRix.Util.Log4net.LoggerFactory(logfile, keeplogs, false, false));
            // Without -debug only warnings and above reach the log, so the Info lines below are
            // written only in debug mode.
            if (debug) {
                Log.SetLogLevel(Log.Level.DEBUG);
            }
            else {
                Log.SetLogLevel(Log.Level.WARN);
            }

            // Logging, ...
            {
                // System
                Log.JobO.Info("------------------------------------------");
                Log.JobO.InfoFormat("SRXPSHost {0}", String.Join(" ", args));
                results = new INIXml("SRXPSHost");
                Version version = null;
                try {
                    version = WinHelper.GetVersion(true);
                    string identity;
                    identity = WinHelper.GetCurrentIdentityNameDbg();
                    Log.JobO.InfoFormat("ScriptRunner SRXPSHost v{0} (Engine {1} as '{2}', {3})",
                        version, Engine, identity, WinHelper.GetProcessBitness());
                    if (!String.IsNullOrEmpty(optionsfile)) {
                        Log.JobO.InfoFormat("   Running with Options file: {0}", optionsfile);
                    }
                    if (debug) {
                        Log.JobO.InfoFormat("   DEBUG on.");
                    }

                    Console.WriteLine("ScriptRunner PowerShell Host v{0} (Engine {1} as '{2}')", version, Engine, identity);
                    // The flag is set before the job input is read and executed, so the reading
                    // and running steps that follow see it.
                    bool fips = options.GetBool("General", "FIPS140", false);
                    if (fips) {
                        Log.ASR.Warn("Enforcing FIPS140 compliant crypto algorithms...");
                        CryptoFactory.FIPS140 = true;
                    }
                    //
                    bool decode;
                    // ReadInput also reports through decode whether the input must be decoded; the
                    // flag is passed on unchanged to psr.Execute.
                    PSJob job = new PSJob(ScriptTask.ReadInput(cmdline, debug, out decode));
                    int reportwidth = (int)options.GetLong("Report", "ReportWidth", REPORT_WIDTH);
                    int reportwidthlarge = (int)options.GetLong("Report", "ReportWidthLarge", REPORT_WIDTH_LARGE);
                    // Example: with no Report entries in the options, a job with the
                    // ReportWidthLarge option gets width 1000, any other job 120. Writing the
                    // chosen value back under ReportWidth lets PSRunner, which receives options,
                    // read the effective width under the normal key.
                    int reportwidthused = job.HasOption(PSJob.ReportWidthLarge) ? reportwidthlarge : reportwidth;
                    options.SetLong("Report", "ReportWidth", reportwidthused);
                    int reportsize = (int)options.GetLong("Report", "ReportSize", REPORT_SIZE);
                    int reportsizelarge = (int)options.GetLong("Report", "ReportSizeLarge", REPORT_SIZE_LARGE);
                    int reportsizeused = job.HasOption(PSJob.ReportSizeLarge) ? reportsizelarge : reportsize;
                    options.SetLong("Report", "ReportSize", reportsizeused);
                    // Both limits chosen above go into the result, so every report bucket of this
                    // run is capped and wrapped with them.
                    ScriptResult result = new ScriptResult(reportsizeused, reportwidthused);
                    result.Report.GetPreReport().AppendLine("ScriptRunner PowerShell Host v{0} (Engine {1}).", version, Engine);
                    // KillerNotify is the callback this killer reports through when it acts.
                    ProcessKiller pk = new ProcessKiller(KillerNotify, 30);
                    using (WorkerFactory wf = new WorkerFactory()) {
                        string rootdir = DirHelper.AsLocalAbsolutePath(@"");
                        PSRunner psr = new PSRunner(version, rootdir, options, debug);
                        // A job without a Task gets a timeout of 0.
                        long timeout = job.Task != null ? job.Task.srxSRXTimeoutSec : 0;
                        string cancelurl = "cancel.xml"; // any - we check for stop-file only!
                        // The trigger is started before Execute so it can react while the script
                        // runs; pk.Stop follows only once Execute has returned.
                        new ShutdownTrigger(psr, cancelurl, timeout).Start(wf, 1, pk);
                        psr.Execute(job, result, decode);
                        pk.Stop();
                    }
                    // On failure the text carries the error count, e.g. "Failed with 3 errors."
                    string success = result.Success ? "Successful." : string.Format("Failed with {0} errors.", result.Errors.GetCount());
                    Log.JobO.InfoFormat("ScriptRunner PowerShell Host in Engine {0} leaving with report: {1}", Engine, success);
                    Console.WriteLine("ScriptRunner PowerShell Host in Engine {0} leaving with report: {1}", Engine, success);

                    // 4. Result messages or report for VSR/SRX in XMLINI
                    results = GenerateResultReports(result, job);
                }
                catch (Exception e) {
                    // Any exception from reading the job, running it or building the reports ends
                    // up here; the results are replaced by a main-error document holding the inner
                    // exception messages and stack trace, and the exit code becomes 1.
                    Log.JobO.ErrorFormat(e, "Uncaught PSHost exception in {0}", e.Source);
                    string errmsg = ILog.GetInnerExceptionsString(e, "", "", true, false);
                    errmsg += Environment.NewLine;
                    errmsg += e.StackTrace;
                    Console.WriteLine("*** SRX Emergency shutdown in Engine {0} with uncaught exception:", Engine);
                    Console.WriteLine(errmsg);
                    results = SetMainError(String.Format("ScriptRunner PowerShell Host in Engine {0} failed to execute!", Engine) + Environment.NewLine + Environment.NewLine +
                        "Reason:" + Environment.NewLine +
                        errmsg + Environment.NewLine);

                    exiterror++;
                }
            }

            // 4. Result messages or report for VSR/SRX in XMLINI
            results.WriteToFile(Reportfile);

            // 5. Status files for PowerShellClient cancel and exit
            ShutdownTrigger.WriteProcessStatus();

            //
            Log.JobO.Info("------------------------------------------");
            Console.WriteLine("SRX: Exit({0}) at {1}", exiterror, DateTime.Now);
            // The exit code is 0 after a normal run and 1 after a caught exception.
            Environment.Exit(exiterror);
        }

        // -------------------------------------------------------
        private static IINI _GetOptions(out string optionsfile) {
            // When neither file exists, an empty IINI and an empty name come back, and Main then
            // skips the options-file log line; exceptions from CreateINIFromFile reach Main's
            // catch.
            IINI options;
            if (File.Exists(optionsfile1)) {
                options = WinHelper.CreateINIFromFile(optionsfile1);
                optionsfile = optionsfile1;
            }
            else if (File.Exists(optionsfile0)) {
                options = WinHelper.CreateINIFromFile(optionsfile0);
                optionsfile = optionsfile0;
            }
            else {
                options = new IINI();
                optionsfile = string.Empty;
            }
            return options;
        }

        // -------------------------------------------------------
        public static INIXml SetMainError(string error) {
            // The error document has only a total section, with mainerror set to 1 and the full
            // text under mainreport; it serves both crashes and invalid results.
            INIXml xresults = new INIXml("ErrorXML");
            xresults.SetLong("total", "mainerror", 1);
            xresults.SetString("total", "mainreport", error);
            return xresults;
        }

        /// <summary>
        /// Builds the result document: a job section with totals and optional out texts, one
        /// numbered section per host with report and errors, an optional local section, and an out
        /// section on success.
        /// </summary>
        public static INIXml GenerateResultReports(ScriptResult res, PSJob job) {

            var prep = res.Report;
            var perr = res.Errors;

            // The pre, invoke and post texts are rendered once here and reused in every host
            // section.
            string preout = res.GetReport(prep.GetPreReport());
            string invout = res.GetReport(perr.GetInvokeReport());
            string postout = res.GetReport(prep.GetPostReport());

            // An invalid result gets no job or host sections, just one main error made of the pre,
            // invoke and post texts joined in that order.
            if (!res.IsValid) {
                return SetMainError(preout + invout + postout);
            }

            // VSR/VSR XMLINI with sections [results] for each remote job
            INIXml xresults = new INIXml("ResultsXML");

            // report
            string OutMessage = res.OutMessage.Trim();
            string OutResultEmail = res.OutResultEmail.Trim();
            string OutReportEmail = res.OutReportEmail.Trim();
            string OutResultHtml = res.OutResultHtml.Trim();
            string OutObjectJSON = res.OutObjectJSON.Trim();

            //
            xresults.SetString(XML_JOBSECTION,      XML_ID,       job.Task.jobID.ToString());
            xresults.SetString(XML_JOBSECTION,      XML_TITLE,    job.Task.jobTitle);
            xresults.SetTimeSpan(XML_JOBSECTION,    XML_ELAPSED,  res.ElapsedTime);
            xresults.SetLong(XML_JOBSECTION,        XML_RESULTS,  prep.GetHosts().Count);
            // A successful result always reports 0 errors here, even when error entries were
            // recorded.
            xresults.SetLong(XML_JOBSECTION,        XML_ERRORS,   res.Success ? 0 : perr.GetCount());
            xresults.SetLong(XML_JOBSECTION,        XML_INVOKE,   0);
            xresults.SetLong(XML_JOBSECTION,        XML_LOCAL,    0);
            // Optional out texts are written only when they are not empty after trimming, so
            // readers must treat the keys as possibly absent.
            if (!String.IsNullOrEmpty(OutMessage))      { xresults.SetString(XML_JOBSECTION, XML_MESSAGE, OutMessage); }
            if (!String.IsNullOrEmpty(OutResultEmail))  { xresults.SetString(XML_JOBSECTION, XML_RESULTEMAIL, OutResultEmail); }
            if (!String.IsNullOrEmpty(OutReportEmail))  { xresults.SetString(XML_JOBSECTION, XML_REPORTEMAIL, OutReportEmail); }
            if (!String.IsNullOrEmpty(OutResultHtml))   { xresults.SetString(XML_JOBSECTION, XML_RESULTHTML, OutResultHtml); }
            if (!String.IsNullOrEmpty(OutObjectJSON))   { xresults.SetString(XML_JOBSECTION, XML_OUTJSON, OutObjectJSON); }

            // Sections are numbered in the order GetHosts enumerates, e.g. two hosts give result0
            // and result1, matching the results count set above.
            int resnum = 0;
            foreach (string targethost in prep.GetHosts()) {
                // Result section
                string section = string.Format("{0}{1}", XML_RESULTSECTION, resnum++);

                // target
                xresults.SetString(section, XML_TARGET, targethost);
                xresults.SetTimeSpan(section, XML_ELAPSED, res.ElapsedTime);
                // Only hosts with an entry in OutMessages get a message key.
                if (res.OutMessages.ContainsKey(targethost)) {
                    string msg = res.OutMessages[targethost].ToFormatted().Trim();
                    xresults.SetString(section, XML_MESSAGE, msg);
                }

                // report
                StringBuilder reportsb = new StringBuilder();
                reportsb.AppendLine(preout);
                res.AddReport(reportsb, prep.GetHostReport(targethost));
                if (perr.GetInvokeReport().GetCount() > 0) {
                    reportsb.AppendLine(invout);
                }
                reportsb.AppendLine();
                reportsb.Append(postout);
                xresults.SetString(section, XML_REPORT, reportsb.ToString());

                // errors
                StringBuilder errorsb = new StringBuilder();
                // Looking up the host in the error report creates an empty bucket for it there
                // when none exists, since GetHostReport adds unknown hosts.
                res.AddReport(errorsb, perr.GetHostReport(targethost), true);
                // Invoke errors are added even on success, e.g. a successful run with 2 invoke
                // entries reports 2 errors for every host.
                long numerr = res.Success ? 0 : perr.GetHostReport(targethost).GetCount();
                if (perr.GetInvokeReport().GetCount() > 0) {
                    errorsb.AppendLine(invout);
                    numerr += perr.GetInvokeReport().GetCount();
                }
                xresults.SetString(section, XML_ERRORREPS, errorsb.ToString());
                xresults.SetLong(section, XML_ERRORS, numerr);
            }

            // Local section
            if (prep.GetLocalReport().GetCount() > 0 || perr.GetLocalReport().GetCount() > 0) {
                xresults.SetLong(XML_JOBSECTION, XML_LOCAL, 1);
                xresults.SetTimeSpan(XML_LOCALSECTION, XML_ELAPSED, res.ElapsedTime);
                if (!String.IsNullOrEmpty(OutMessage)) { xresults.SetString(XML_LOCALSECTION, XML_MESSAGE, OutMessage); }

                // Local section report
                StringBuilder reportsb = new StringBuilder();
                reportsb.AppendLine(preout);
                res.AddReport(reportsb, prep.GetLocalReport());
                reportsb.AppendLine();
                reportsb.Append(postout);
                xresults.SetString(XML_LOCALSECTION, XML_REPORT, reportsb.ToString());

                // Local section errors
                xresults.SetLong(XML_LOCALSECTION, XML_ERRORS, res.Success ? 0 : perr.GetLocalReport().GetCount()); 
                xresults.SetString(XML_LOCALSECTION, XML_ERRORREPS, res.GetReport(perr.GetLocalReport(), true)); 
            }

            // out
            if (res.Success) {
                int outs = res.OutStrings.Count;
                xresults.SetLong(XML_JOBSECTION, XML_OUTS, outs);
                if (outs > 0) {
                    xresults.SetLong(XML_OUTSECTION, XML_COUNT, outs);
                    string outentry = StrHelper.CollToString(res.OutStrings, '\n', true, '\n', ' ');
                    xresults.SetString(XML_OUTSECTION, XML_OUTENTRY, outentry);
                    if (res.OutStrings2.Count > 0) {
                        string outentry2 = StrHelper.CollToString(res.OutStrings2, '\n', true, '\n', ' ');
                        xresults.SetString(XML_OUTSECTION, XML_OUTENTRY2, outentry2);
                    }
                }
            }

            return xresults;
        }

        // -------------------------------------------------------
        private static void DisplayUsage() {
            Console.WriteLine("USAGE: SRXPSHost.exe <job> [-debug]");
            Console.WriteLine("       Run ScriptRunner PowerShell host.");
        }
    }         

    /// <summary>
    /// Holds the named output buckets of one run; every bucket is created through _CreateReport
    /// with the same size cap and width.
    /// </summary>
    class PSReport {
        /// <summary>
        /// A Report that cuts over-long texts and hard-wraps long single-line texts at a fixed
        /// width.
        /// </summary>
        public class WidthReport : Report {
            protected int width;

            public WidthReport(int limit = 0, int width = 0) : base(limit) {
                this.width = width;
            }

            /// <summary>
            /// A single text longer than limit yields a notice line and then its first limit
            /// characters ending a line. Example: limit 50000 and 60000 characters give the cutting
            /// notice, then 50000 characters.
            /// </summary>
            protected override void _CheckAppend(string text, bool eol = false) {
                if (text.Length > limit) {
                    base._CheckAppend(LimitMessage(text.Length, limit), true);
                    text = text.Substring(0, limit);
                    eol = true;
                }
                base._CheckAppend(text, eol);
            }

            /// <summary>
            /// Wrapping is skipped when width is 0 or less, when the text fits, or when it already
            /// has line breaks. Otherwise count and size are updated here once for the whole text,
            /// and chunks go straight to data. Example: width 120 and 300 characters give two full
            /// lines of 120 and a last chunk of 60 that ends a line only when eol is set.
            /// </summary>
            protected override void _DoAppend(string text, bool eol = false) {
                int len = text.Length;
                // wrap at width?
                if ((width <= 0) || (len <= width) || text.Contains(Environment.NewLine)) {
                    base._DoAppend(text, eol);
                    return;
                }
                // word-wrap the string
                count++;
                size += len;
                int p = 0;
                while (p < len) {
                    if ((p + width) < len) {
                        var t = text.Substring(p, width);
                        data.AppendLine(t);
                    }
                    else {
                        var t = text.Substring(p);
                        if (eol) {
                            data.AppendLine(t);
                        }
                        else {
                            data.Append(t);
                        }
                    }
                    p += width;
                }
            }
        }

        /// <summary>
        /// Line-based variant of WidthReport with the same cutting rule and a different way of
        /// wrapping.
        /// </summary>
        public class WidthLineReport : LineReport {
            protected int width;
            public WidthLineReport(int limit = 0, int width = 0) : base(limit) {
                this.width = width;
            }

            protected override void _CheckAppend(string text, bool eol = false) {
                if (text.Length > limit) {
                    base._CheckAppend(LimitMessage(text.Length, limit), true);
                    text = text.Substring(0, limit);
                    eol = true;
                }
                base._CheckAppend(text, eol);
            }

            /// <summary>
            /// Unlike WidthReport, texts containing line breaks are wrapped too, and each chunk
            /// goes through base._DoAppend, so the base class counts every chunk: 300 characters at
            /// width 120 are three appends, the first two ending a line.
            /// </summary>
            protected override void _DoAppend(string text, bool eol = false) {
                int len = text.Length;
                // wrap at width?
                if ((width <= 0) || (len <= width)) {
                    base._DoAppend(text, eol);
                    return;
                }
                // word-wrap the string
                int p = 0;
                while (p < len) {
                    if ((p + width) < len) {
                        string t = text.Substring(p, width);
                        base._DoAppend(t, true);
                    }
                    else {
                        string t = text.Substring(p);
                        base._DoAppend(t, eol);
                    }
                    p += width;
                }
            }
        }


        /// <summary>
        /// Filled lazily by GetHostReport; a key exists for every host that was ever asked for.
        /// </summary>
        private IDictionary<string, IReport> _Reports; // per host
        private IReport _Pre;  // Embedded in script
        private IReport _Post; // after script completed
        private IReport _Local; // used by tasks
        private IReport _Invoke; // Command-report
        private bool _byLine;
        private int _maxSize;
        private int _maxWidth;

        /// <summary>
        /// Example: LimitMessage(60000, 50000) says 60000 characters were cut to 50000.
        /// </summary>
        public static string LimitMessage(int len, int limit) {
            return string.Format("!!!Cutting enormous {0} character output to {1} characters!!!", len, limit);
        }

        /// <summary>
        /// byLine decides once, for all buckets, whether WidthLineReport or WidthReport is used.
        /// </summary>
        public PSReport(int maxSize, int maxWidth, bool byLine) {
            _Reports = new Dictionary<string, IReport>();
            _byLine = byLine;
            _maxSize = maxSize;
            _maxWidth = maxWidth;
            _Pre = _CreateReport();
            _Post = _CreateReport();
            _Local = _CreateReport();
            _Invoke = _CreateReport();
        }

        private IReport _CreateReport() {
            return _byLine ? (IReport)new WidthLineReport(_maxSize, _maxWidth) : new WidthReport(_maxSize, _maxWidth);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this is only called after TryGetValue has
        /// missed.
        /// </summary>
        private IReport _AddHost(string host) {
            IReport report = _CreateReport();
            _Reports.Add(host, report);
            return report;
        }

        /// <summary>
        /// Returns the dictionary's live key collection, so hosts added later show up in it too.
        /// </summary>
        public ICollection<string> GetHosts() {
            return _Reports.Keys;
        }

        /// <summary>
        /// A null, empty or whitespace host maps to the local bucket; an unknown host gets a new
        /// bucket, so this call never returns null.
        /// </summary>
        public IReport GetHostReport(string host=null) {
            if (string.IsNullOrWhiteSpace(host)) {
                return GetLocalReport();
            }
            IReport _report;
            if (_Reports.TryGetValue(host, out _report)) {
                return _report;
            }
            return _AddHost(host);
        }

        public IReport GetPreReport() {
            return _Pre;
        }

        public IReport GetPostReport() {
            return _Post;
        }

        public IReport GetLocalReport() {
            return _Local;
        }

        public IReport GetInvokeReport() {
            return _Invoke;
        }

        public override string ToString() {
            return ToStringDbg(false);
        }

        private string _dbgHeadline(string key, IReport rep) {
            return string.Format("[{0}({1})]:", key, rep.GetCount()) + Environment.NewLine;
        }

        /// <summary>
        /// Order is invoke, pre, each host, local, post; in debug mode each part is preceded by a
        /// headline with its count, such as "[PRE(3)]:".
        /// </summary>
        public string ToStringDbg(bool dbg=true) {
            string ret = "";
            if (dbg) ret += _dbgHeadline("INVOKE", GetInvokeReport());
            ret += GetInvokeReport();
            if (dbg) ret += _dbgHeadline("PRE", GetPreReport());
            ret += GetPreReport();
            foreach (string key in _Reports.Keys) {
                IReport rep = _Reports[key];
                if (dbg) ret += _dbgHeadline(key, rep);
                ret += rep;
            }
            if (dbg) ret += _dbgHeadline("LOCAL", GetLocalReport());
            ret += GetLocalReport();
            if (dbg) ret += _dbgHeadline("POST", GetPostReport());
            ret += GetPostReport();
            return ret;
        }

        /// <summary>
        /// Sums the counts of all buckets: pre, every host, local, invoke and post.
        /// </summary>
        public int GetCount() {
            int count = GetPreReport().GetCount();
            foreach (string key in _Reports.Keys) {
                count += _Reports[key].GetCount();
            }
            count += GetLocalReport().GetCount();
            count += GetInvokeReport().GetCount();
            count += GetPostReport().GetCount();
            return count;
        }

        /// <summary>
        /// Counts only the invoke bucket, the one GenerateResultReports checks before adding invoke
        /// text to host sections.
        /// </summary>
        public int GetInvokeCount() {
            return GetInvokeReport().GetCount();
        }
    }
}
