/*
 * Builds loggers on log4net. Each factory creates its own uniquely named repository with a single
 * appender on the root at level All. It then hands out one logger per log category from that
 * repository, wrapped in Log4netLogger. The constructor used picks the appender: a rolling file,
 * the console's error stream, or the debug output. Log4netLogger maps the framework's levels and
 * format calls onto log4net. It checks the level before formatting, and passes a call-stack
 * boundary type so log4net can find the caller.
 */
using System;
using System.Globalization;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Log4net
{
  /// <summary>
  /// Creates the loggers of all log categories in a log4net repository of its own: a (rolling) log file, the console or the debug output.
  /// </summary>
  public class LoggerFactory : Logging.ILoggerFactory
  {
    public enum LoggerType
    {
      Console = 0,
      File = 1,
      Debug = 2
    };

    /// <summary>
    /// Date, thread, padded level, logger name (the category) and the message.
    /// </summary>
    public const string DefaultPattern = "%date [%thread] %-5level %logger - %message%newline";

    /// <summary>
    /// Set by _Configure on every constructor path that doesn't throw; CreateLogger depends on it.
    /// </summary>
    private Hierarchy _repository;

    /// <summary>
    /// With no arguments, output goes to the debug output.
    /// </summary>
    public LoggerFactory()
      : this(LoggerType.Debug)
    {
    }

    /// <summary>
    /// Defaults: keep 5 old files, roll by size, and use normal locking.
    /// </summary>
    public LoggerFactory(string logfile)
      : this(logfile, 5, false, false)
    {
    }

    /// <param name="keep">number of old files kept</param>
    /// <param name="daily">a new file each day, else a new file at 10 MB</param>
    /// <param name="tail">the file stays open for readers (minimal lock)</param>
    public LoggerFactory(string logfile, int keep, bool daily, bool tail)
    {
      // StaticLogFileName keeps the current log under the given name, with older content going to
      // the backups when the file rolls.
      var appender = new RollingFileAppender
      {
        File = logfile,
        AppendToFile = true,
        MaxSizeRollBackups = keep,
        MaximumFileSize = "10MB",
        RollingStyle = daily ? RollingFileAppender.RollingMode.Date : RollingFileAppender.RollingMode.Size,
        StaticLogFileName = true
      };
      // MinimalLock opens the file only for each write, so other processes can read it between
      // writes, at some cost per message.
      if (tail)
        appender.LockingModel = new FileAppender.MinimalLock();
      _Configure(appender);
    }

    public LoggerFactory(LoggerType type)
    {
      switch (type)
      {
        case LoggerType.File:
          // A file logger needs a path, which this overload can't take, so it is rejected rather
          // than falling back to another target.
          throw new ArgumentException("A file logger needs its file name", "type");
        case LoggerType.Console:
          // Console output goes to standard error, not standard output.
          _Configure(new ConsoleAppender { Target = ConsoleAppender.ConsoleError });
          break;
        default:
          // Debug, and any undefined enum value, fall through to the debug appender.
          _Configure(new DebugAppender());
          break;
      }
    }

    public override ILog CreateLogger(Log.Category category)
    {
      // The category name becomes the logger name. Each category is therefore a separate log4net
      // logger that inherits the root's appender and level until SetLogLevel gives it its own.
      var logger = (Logger)_repository.GetLogger(category.ToString());
      return new Log4netLogger(logger);
    }

    private void _Configure(AppenderSkeleton appender)
    {
      var layout = new PatternLayout(DefaultPattern);
      // The layout and the appender each need ActivateOptions after their properties are set and
      // before they are used.
      layout.ActivateOptions();
      appender.Layout = layout;
      appender.ActivateOptions();

      // A fresh GUID-named repository per factory keeps its appender apart from log4net's default
      // repository and from other factories.
      _repository = (Hierarchy)log4net.LogManager.CreateRepository(Guid.NewGuid().ToString());
      _repository.Root.AddAppender(appender);
      // The root lets everything through, so filtering happens per logger through SetLogLevel.
      _repository.Root.Level = Level.All;
      // Marked configured by hand, since no configuration file is loaded for this repository.
      _repository.Configured = true;
    }
  }

  /// <summary>
  /// ILog over a log4net logger.
  /// </summary>
  internal class Log4netLogger : ILog
  {
    private Logger _logger;
    /// <summary>
    /// The type log4net treats as the edge of the logging code when it looks up the caller's
    /// location; it starts as this wrapper.
    /// </summary>
    private Type _boundary = typeof(Log4netLogger);

    public Log4netLogger(Logger logger)
    {
      _logger = logger;
    }

    public override void SetLoggerBoundary(Type callStackBoundary)
    {
      _boundary = callStackBoundary;
    }

    /// <summary>
    /// Accepted but has no effect here.
    /// </summary>
    public override void AddTypeToIgnore(Type typeToIgnore)
    {
    }

    /// <summary>
    /// Any level without its own case below maps to All.
    /// </summary>
    public override void SetLogLevel(Log.Level Threshold)
    {
      switch (Threshold)
      {
        case Log.Level.Off: _logger.Level = Level.Off; break;
        case Log.Level.Error: _logger.Level = Level.Error; break;
        case Log.Level.Warn: _logger.Level = Level.Warn; break;
        case Log.Level.Info: _logger.Level = Level.Info; break;
        case Log.Level.Debug: _logger.Level = Level.Debug; break;
        default: _logger.Level = Level.All; break;
      }
    }

    public override bool IsDebugEnabled { get { return _logger.IsEnabledFor(Level.Debug); } }
    public override bool IsInfoEnabled { get { return _logger.IsEnabledFor(Level.Info); } }
    public override bool IsWarnEnabled { get { return _logger.IsEnabledFor(Level.Warn); } }
    public override bool IsErrorEnabled { get { return _logger.IsEnabledFor(Level.Error); } }

    private void _Write(Level level, Exception exception, object message)
    {
      // The level is checked first, so disabled messages never reach log4net.
      if (_logger.IsEnabledFor(level))
        _logger.Log(_boundary, level, message, exception);
    }

    private void _WriteFormat(Level level, Exception exception, string format, params object[] args)
    {
      if (_logger.IsEnabledFor(level))
        _logger.Log(_boundary, level, string.Format(CultureInfo.InvariantCulture, format, args), exception);
    }

    public override void Debug(object message) { _Write(Level.Debug, null, message); }
    public override void Debug(Exception exception, object message) { _Write(Level.Debug, exception, message); }
    /// <summary>
    /// The fixed-arity overloads pass their arguments on to the params form of _WriteFormat.
    /// </summary>
    public override void DebugFormat(string format, object arg0) { _WriteFormat(Level.Debug, null, format, arg0); }
    public override void DebugFormat(string format, params object[] args) { _WriteFormat(Level.Debug, null, format, args); }
    public override void DebugFormat(string format, object arg0, object arg1) { _WriteFormat(Level.Debug, null, format, arg0, arg1); }
    public override void DebugFormat(string format, object arg0, object arg1, object arg2) { _WriteFormat(Level.Debug, null, format, arg0, arg1, arg2); }

    public override void Info(object message) { _Write(Level.Info, null, message); }
    public override void Info(Exception exception, object message) { _Write(Level.Info, exception, message); }
    public override void InfoFormat(string format, object arg0) { _WriteFormat(Level.Info, null, format, arg0); }
    public override void InfoFormat(string format, params object[] args) { _WriteFormat(Level.Info, null, format, args); }
    public override void InfoFormat(string format, object arg0, object arg1) { _WriteFormat(Level.Info, null, format, arg0, arg1); }
    public override void InfoFormat(string format, object arg0, object arg1, object arg2) { _WriteFormat(Level.Info, null, format, arg0, arg1, arg2); }

    public override void Warn(object message) { _Write(Level.Warn, null, message); }
    public override void Warn(Exception exception, object message) { _Write(Level.Warn, exception, message); }
    public override void WarnFormat(string format, object arg0) { _WriteFormat(Level.Warn, null, format, arg0); }
    public override void WarnFormat(string format, params object[] args) { _WriteFormat(Level.Warn, null, format, args); }
    public override void WarnFormat(Exception exception, string format, params object[] args) { _WriteFormat(Level.Warn, exception, format, args); }
    public override void WarnFormat(string format, object arg0, object arg1) { _WriteFormat(Level.Warn, null, format, arg0, arg1); }
    public override void WarnFormat(string format, object arg0, object arg1, object arg2) { _WriteFormat(Level.Warn, null, format, arg0, arg1, arg2); }

    public override void Error(object message) { _Write(Level.Error, null, message); }
    public override void Error(Exception exception, object message) { _Write(Level.Error, exception, message); }
    public override void ErrorFormat(string format, object arg0) { _WriteFormat(Level.Error, null, format, arg0); }
    public override void ErrorFormat(Exception exception, string format, object arg0) { _WriteFormat(Level.Error, exception, format, arg0); }
    public override void ErrorFormat(string format, params object[] args) { _WriteFormat(Level.Error, null, format, args); }
    public override void ErrorFormat(Exception exception, string format, params object[] args) { _WriteFormat(Level.Error, exception, format, args); }
    public override void ErrorFormat(string format, object arg0, object arg1) { _WriteFormat(Level.Error, null, format, arg0, arg1); }
    public override void ErrorFormat(Exception exception, string format, object arg0, object arg1) { _WriteFormat(Level.Error, exception, format, arg0, arg1); }
    public override void ErrorFormat(string format, object arg0, object arg1, object arg2) { _WriteFormat(Level.Error, null, format, arg0, arg1, arg2); }
    public override void ErrorFormat(Exception exception, string format, object arg0, object arg1, object arg2) { _WriteFormat(Level.Error, exception, format, arg0, arg1, arg2); }
  }
}
