/*
 * Static facade that hands out one ILog per Category. InitializeLogging asks the supplied
 * ILoggerFactory for a logger for every Category value and stores the loggers in a dictionary.
 * Each public property then looks up its category through _getLogger, which returns one shared
 * DefaultLogger writing to System.Diagnostics.Debug whenever no factory has been set or a category
 * is absent. SetLogLevel pushes one threshold to every category's logger, the default assert
 * writer feeds ILog.DbgAssert, and a few static string helpers shorten or flatten messages.
 * LogExtensions exposes the exception formatter as an extension method.
 */
using System.Collections.Generic;
using System;

namespace Com.JalteRix.Util.Logging
{
  public sealed class Log 
  {
    // Categories of logging enum we are going to use in the project. 
    public enum Category
    {
      Util,    // Com.JalteRix.Util
      JobO,    // Com.JalteRix.Jobs.Orch 
      SrcM,    // Com.JalteRix Caching / Source Monitor
      WAPI,    // ASR WebAPI Plugin 
      ASR_,    // Orchestrator / CSharp 
      ODta,    // OData Workers / Dynamics
      FRMK,    // Common Framework Code
      TBox     // TestBox
    };
    /// <summary>
    /// Ordered so that higher values log more: a logger at Warn (2) passes the Error (1) and Warn
    /// checks but not Info (3) or Debug (4). The upper-case members are aliases with the same
    /// values.
    /// </summary>
    public enum Level : long
    {
      Off   = 0L,
      Error = 1L,
      Warn  = 2L,
      Info  = 3L,
      Debug = 4L,
      All   = 5L,
      WARN  = Warn,
      INFO  = Info,
      DEBUG = Debug
    };

    /// <summary>
    /// Used only by InitializeLogging to test for null and to create loggers; null means the
    /// loggers are not set up.
    /// </summary>
    private static ILoggerFactory _LoggerManager = null;
    /// <summary>
    /// Dictionary containing instances of all the available loggers.
    /// </summary>
    static private IDictionary<Category, ILog> Loggers;
    /// <summary>
    /// The single fallback instance, returned for every category while Loggers is null or lacks an
    /// entry, so before initialization all categories share one level setting.
    /// </summary>
    static private ILog _defaultDotNetLogger = new DefaultLogger();

    #region Public API
    /// <summary>
    /// Default logger instance.
    /// </summary>    
    public static ILog Util { get { return _getLogger(Category.Util); } }
    /// <summary>
    /// Jobs / Orchestration logger instance.
    /// </summary>    
    public static ILog JobO { get { return _getLogger(Category.JobO); } }
    /// <summary>
    /// Source Monitoring logger instance.
    /// </summary>    
    public static ILog SrcM { get { return _getLogger(Category.SrcM); } }
    /// <summary>
    /// WebAPI / Plugin logger instance.
    /// </summary>    
    public static ILog WebAPI { get { return _getLogger(Category.WAPI); } }
    /// <summary>
    /// AccountSyncRunner logger instance.
    /// </summary>    
    public static ILog ASR { get { return _getLogger(Category.ASR_); } }
    /// <summary>
    /// VaultSearchRunner logger instance.
    /// </summary>    
    public static ILog VSR { get { return _getLogger(Category.ASR_); } }
    /// <summary>
    /// OData workers logger instance.
    /// </summary>    
    public static ILog OData { get { return _getLogger(Category.ODta); } }
    /// <summary>
    /// Framework logger instance.
    /// </summary>    
    public static ILog FrmWrk { get { return _getLogger(Category.FRMK); } }
    /// <summary>
    /// TestBox logger instance.
    /// </summary>    
    public static ILog TBX { get { return _getLogger(Category.TBox); } }

    /// <summary>
    /// Initializes the logger with specific log manager.
    /// </summary>
    static public void InitializeLogging(ILoggerFactory logManager)
    {
      _LoggerManager = logManager;
      // Passing null clears the dictionary, which sends every category back to the default logger.
      if (_LoggerManager == null)
      {
        Loggers = null;
        return;
      }
      // Built in a local and assigned only after every category has a logger; if the factory
      // throws midway, Loggers keeps its previous value.
      var loggers = new Dictionary<Category, ILog>();

      // Initialize all the loggers and store it in our Loggers dictionary.
      foreach (Category logCategory in Enum.GetValues(typeof(Category)))
      {
        loggers.Add(logCategory, _LoggerManager.CreateLogger(logCategory));
      }
      Loggers = loggers;
    }

    /// <summary>
    /// Sets the threshold to specific value and enables logging to appropriate targets.
    /// </summary>
    static public void SetLogLevel(Level Threshold)
    {
      foreach (Category logCategory in Enum.GetValues(typeof(Category)))
      {
        // Goes through _getLogger, so before initialization the same default logger is set once
        // per category. The VSR and ASR properties share the ASR_ entry and therefore one level.
        _getLogger(logCategory).SetLogLevel(Threshold);
      }
    }
    static public void DisableLogging()
    {
      // For the default logger this turns every Is...Enabled check false, because Off (0) is below
      // Error (1).
      SetLogLevel(Level.Off);
    }

    /// <summary>
    /// Process-wide assert target, used by ILog.DbgAssert only when a logger has no writer of its
    /// own.
    /// </summary>
    public static ILog.IAssertWriter DefaultAssertWriter { get; private set; }
    static public void SetDefaultAssertWriter(ILog.IAssertWriter writer)
    {
      DefaultAssertWriter = writer;
    }

    /// <summary>
    /// Remove Line breaks
    /// </summary>
    public static string RemoveLinebreaks(string message)
    {
      // Each CR and each LF becomes '#' on its own, so a Windows line break "\r\n" turns into
      // "##".
      return message.Replace('\r', '#').Replace('\n', '#');
    }

    public static string[] SplitAtLinebreaks(string message)
    {
      var chars = new char[] { '\r', '\n' };
      // Empty entries are dropped, so "a\r\n\r\nb" yields just "a" and "b", and blank lines
      // vanish.
      return message.Split(chars, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// The result never exceeds maxlen. "abcdefgh" with maxlen 5 gives "ab..."; with maxlen 3 or
    /// less only dots remain, e.g. "..." for 3; zero or a negative maxlen gives an empty string.
    /// </summary>
    public static string LimitLength(string message, int maxlen)
    {
      if (maxlen <= 0)
        return string.Empty;
      if (message.Length <= maxlen)
        return message;
      if (maxlen <= 3)
        return new string('.', maxlen);
      return message.Substring(0, maxlen - 3) + "...";
    }

    public static string GetInnerExceptionsString(Exception ex, string msg = "")
    {
      // Uses the base formatter with no prefix, no type names and line breaks replaced.
      return ILog.GetInnerExceptionsString(ex, msg);
    }

    /// <summary>
    /// Like LimitLength, but marks truncation with a single '*': "abcdefgh" with maxlen 5 gives
    /// "abcd*", and maxlen 1 gives "*".
    /// </summary>
    public static string LimitLengthA(string message, int maxlen)
    {
      if (maxlen <= 0)
        return string.Empty;
      if (message.Length <= maxlen)
        return message;
      if (maxlen <= 1)
        return "*";
      return message.Substring(0, maxlen-1) + "*";
    }
    #endregion

    /// <summary>
    /// Returns a logger of specified type.
    /// </summary>
    /// <param name="LogCategory">Category of logging.</param>
    /// <returns>Instance of a logger. If the specific category is not found, then DotNet Logger is used to log the messages.</returns>
    static private ILog _getLogger(Category LogCategory)
    {
      // Stays unused when the lookup fails, because the fallback return takes over in that case.
      ILog loggerRequired = null;

      // If the Loggers dictionary is missing or lacks the category, fall back to the default logger.
      if ((null == Loggers) || !Loggers.TryGetValue(LogCategory, out loggerRequired))
        return _defaultDotNetLogger;

      // Return the instance of requested logger
      return loggerRequired;
    }
  }

  /// <summary>
  /// Lets callers write ex.GetInnerExceptionsString(...) with the full set of options of ILog's
  /// formatter.
  /// </summary>
  public static class LogExtensions
  {
    public static string GetInnerExceptionsString(this Exception ex, string msg = "", string prefix = "", bool withType = false, bool keepLines = false)
    {
      return ILog.GetInnerExceptionsString(ex, msg, prefix, withType, keepLines);
    }
  }

  /// <summary>
  /// Fallback logger that needs no setup. It keeps only a level, ignores the call-stack boundary
  /// and ignore-type settings, and prefixes every line with "[ASR]: ".
  /// </summary>
  internal class DefaultLogger : ILog
  {
    public override void SetLogLevel(Log.Level Threshold)
    {
      _level = Threshold;
    }
    public override void SetLoggerBoundary(Type callStackBoundary) 
    {
    }
    public override void AddTypeToIgnore(Type typeToIgnore)
    {
    }

    public override bool IsDebugEnabled
    {
      get { return _level >= Log.Level.Debug; }
    }

    public override bool IsInfoEnabled
    {
      get { return _level >= Log.Level.Info; }
    }

    public override bool IsWarnEnabled
    {
      get { return _level >= Log.Level.Warn; }
    }

    public override bool IsErrorEnabled
    {
      get { return _level >= Log.Level.Error; }
    }

    /// <summary>
    /// Starts at All (5), so every level is enabled until SetLogLevel lowers it.
    /// </summary>
    private Log.Level _level = Log.Level.All;

    #region IDefaultLogger Logging
    private void _WriteMessageObj(Object message)
    {
      // Debug.WriteLine carries Conditional("DEBUG"), so output reaches trace listeners only when
      // this assembly was compiled with DEBUG defined.
      System.Diagnostics.Debug.WriteLine("[ASR]: " + message.ToString());
    }

    private void _WriteMessage(string format, params object[] args)
    {
      _WriteMessageObj(string.Format(format, args));
    }

    private void _WriteMessage(string prefix, Exception exception, Object message)
    {
      // The first line holds the prefix, the message and the outer exception with its type name;
      // each inner exception then gets its own line starting with "... ".
      _WriteMessageObj(ILog.FirstExMessage(prefix, exception, message, true));
      var exerrs = ILog.GetExceptionMessages(exception.InnerException, true);
      foreach (var ex in exerrs)
        _WriteMessageObj(ILog.NextExMessage(ex));
    }
    
    public override void Debug(Object message)
    {
      if (IsDebugEnabled)
      {
        _WriteMessageObj(message);
      }
    }
    public override void Debug(Exception exception, Object message)
    {
      if (IsDebugEnabled)
      {
        // A null exception falls back to a plain message line, without the exception formatting.
        if (exception == null)
          _WriteMessageObj(message);
        else
          _WriteMessage("", exception, message);
      }
    }
    public override void DebugFormat(string format, object arg0)
    {
      if (IsDebugEnabled)
      {
        // With one argument this resolves to the params overload, because an object argument does
        // not convert to Exception and so cannot match the prefix overload.
        _WriteMessage(format, arg0);
      }
    }
    public override void DebugFormat(string format, params object[] args)
    {
      if (IsDebugEnabled)
      {
        _WriteMessage(format, args);
      }
    }
    public override void DebugFormat(string format, object arg0, object arg1)
    {
      if (IsDebugEnabled)
      {
        _WriteMessage(format, arg0, arg1);
      }
    }
    public override void DebugFormat(string format, object arg0, object arg1, object arg2)
    {
      if (IsDebugEnabled)
      {
        _WriteMessage(format, arg0, arg1, arg2);
      }
    }

    public override void Error(Object message)
    {
      if (IsErrorEnabled)
      {
        _WriteMessageObj(message);
      }
    }
    /// <summary>
    /// Error and Warn mark exception entries with "!!!Exception: " or "!!!Warning: ", while Debug
    /// and Info add no prefix.
    /// </summary>
    public override void Error(Exception exception, Object message)
    {
      if (IsErrorEnabled)
      {
        if (exception == null)
          _WriteMessageObj(message);
        else
          _WriteMessage("!!!Exception: ", exception, message);
      }
    }
    public override void ErrorFormat(string format, object arg0)
    {
      if (IsErrorEnabled)
      {
        _WriteMessage(format, arg0);
      }
    }
    public override void ErrorFormat(Exception exception, string format, object arg0)
    {
      // Formats the message before the level is checked; Error then decides whether to write it.
      Error(exception, string.Format(format, arg0));
    }
    public override void ErrorFormat(string format, params object[] args)
    {
      if (IsErrorEnabled)
      {
        _WriteMessage(format, args);
      }
    }
    public override void ErrorFormat(Exception exception, string format, params object[] args)
    {
      Error(exception, string.Format(format, args));
    }
    public override void ErrorFormat(string format, object arg0, object arg1)
    {
      if (IsErrorEnabled)
      {
        _WriteMessage(format, arg0, arg1);
      }
    }
    public override void ErrorFormat(Exception exception, string format, object arg0, object arg1)
    {
      Error(exception, string.Format(format, arg0, arg1));
    }
    public override void ErrorFormat(string format, object arg0, object arg1, object arg2)
    {
      if (IsErrorEnabled)
      {
        _WriteMessage(format, arg0, arg1, arg2);
      }
    }
    public override void ErrorFormat(Exception exception, string format, object arg0, object arg1, object arg2)
    {
      Error(exception, string.Format(format, arg0, arg1, arg2));
    }

    public override void Info(Object message)
    {
      if (IsInfoEnabled)
      {
        _WriteMessageObj(message);
      }
    }
    public override void Info(Exception exception, Object message)
    {
      if (IsInfoEnabled)
      {
        if (exception == null)
          _WriteMessageObj(message);
        else
          _WriteMessage("", exception, message);
      }
    }
    public override void InfoFormat(string format, object arg0)
    {
      if (IsInfoEnabled)
      {
        _WriteMessage(format, arg0);
      }
    }
    public override void InfoFormat(string format, params object[] args)
    {
      if (IsInfoEnabled)
      {
        _WriteMessage(format, args);
      }
    }
    public override void InfoFormat(string format, object arg0, object arg1)
    {
      if (IsInfoEnabled)
      {
        _WriteMessage(format, arg0, arg1);
      }
    }
    public override void InfoFormat(string format, object arg0, object arg1, object arg2)
    {
      if (IsInfoEnabled)
      {
        _WriteMessage(format, arg0, arg1, arg2);
      }
    }

    public override void Warn(Object message)
    {
      if (IsWarnEnabled)
      {
        _WriteMessageObj(message);
      }
    }
    public override void Warn(Exception exception, Object message)
    {
      if (IsWarnEnabled)
      {
        if (exception == null)
          _WriteMessageObj(message);
        else
          _WriteMessage("!!!Warning: ", exception, message);
      }
    }
    public override void WarnFormat(string format, object arg0)
    {
      if (IsWarnEnabled)
      {
        _WriteMessage(format, arg0);
      }
    }
    public override void WarnFormat(Exception exception, string format, params object[] args)
    {
      Warn(exception, string.Format(format, args));
    }
    public override void WarnFormat(string format, params object[] args)
    {
      if (IsWarnEnabled)
      {
        _WriteMessage(format, args);
      }
    }
    public override void WarnFormat(string format, object arg0, object arg1)
    {
      if (IsWarnEnabled)
      {
        _WriteMessage(format, arg0, arg1);
      }
    }
    public override void WarnFormat(string format, object arg0, object arg1, object arg2)
    {
      if (IsWarnEnabled)
      {
        _WriteMessage(format, arg0, arg1, arg2);
      }
    }
    #endregion
  }
}
