/*
 * Abstract logger contract with shared helpers. Concrete loggers implement the level checks and
 * the Debug, Info, Warn and Error families, while this class supplies assertion reporting and
 * static routines that flatten an exception and its inner-exception chain into one string.
 * DbgAssert logs through the abstract Error, then passes the message to the per-instance assert
 * writer, or to Log.DefaultAssertWriter when none is set. The message helpers build on each other:
 * GetExceptionMessage formats one exception, GetExceptionMessages walks the InnerException chain,
 * and GetInnerExceptionsString combines them, sending aggregate exceptions to
 * GetAggregateExceptionString, which recurses back for each child.
 */
using System;
using System.Collections.Generic;

namespace Com.JalteRix.Util.Logging
{
  public abstract class ILog
  {
    public interface IAssertWriter
    {
      // must only do asynchronous writing operation!
      void WriteAssertError(string message);
    }

    /// <summary>
    /// Per-instance assert target set by SetAssertWriter. When it is null, DbgAssert falls back to
    /// the process-wide Log.DefaultAssertWriter, and when both are null only the Error log entry is
    /// written.
    /// </summary>
    private IAssertWriter _AssertWriter = null;

    public abstract void SetLoggerBoundary(Type callStackBoundary);
    public abstract void AddTypeToIgnore(Type typeToIgnore);
    abstract public void SetLogLevel(Log.Level Threshold);
    abstract public bool IsDebugEnabled { get; }
    abstract public bool IsInfoEnabled { get; }
    abstract public bool IsWarnEnabled { get; }
    abstract public bool IsErrorEnabled { get; }

    abstract public void Debug(object message);
    abstract public void Debug(Exception exception, object message);

    abstract public void DebugFormat(string format, object arg0);
    abstract public void DebugFormat(string format, params object[] args);
    abstract public void DebugFormat(string format, object arg0, object arg1);
    abstract public void DebugFormat(string format, object arg0, object arg1, object arg2);

    abstract public void Info(object message);
    abstract public void Info(Exception exception, object message);

    abstract public void InfoFormat(string format, object arg0);
    abstract public void InfoFormat(string format, params object[] args);
    abstract public void InfoFormat(string format, object arg0, object arg1);
    abstract public void InfoFormat(string format, object arg0, object arg1, object arg2);

    abstract public void Warn(object message);
    abstract public void Warn(Exception exception, object message);

    abstract public void WarnFormat(string format, object arg0);
    abstract public void WarnFormat(string format, params object[] args);
    abstract public void WarnFormat(Exception exception, string format, params object[] args);
    abstract public void WarnFormat(string format, object arg0, object arg1);
    abstract public void WarnFormat(string format, object arg0, object arg1, object arg2);

    abstract public void Error(object message);
    abstract public void Error(Exception exception, object message);

    abstract public void ErrorFormat(string format, object arg0);
    abstract public void ErrorFormat(Exception exception, string format, object arg0);
    abstract public void ErrorFormat(string format, params object[] args);
    abstract public void ErrorFormat(Exception exception, string format, params object[] args);
    abstract public void ErrorFormat(string format, object arg0, object arg1);
    abstract public void ErrorFormat(Exception exception, string format, object arg0, object arg1);
    abstract public void ErrorFormat(string format, object arg0, object arg1, object arg2);
    abstract public void ErrorFormat(Exception exception, string format, object arg0, object arg1, object arg2);
  
    public void SetAssertWriter(IAssertWriter writer) { _AssertWriter = writer; }

    /// <summary>
    /// Returns cond unchanged so the call can sit inside an if; only a false condition logs and
    /// notifies a writer.
    /// </summary>
    public virtual bool DbgAssert(bool cond, string message)
    {
      if (!cond)
      {
        Error("!!!ASSERT: " + message);
        if (_AssertWriter != null)
          _AssertWriter.WriteAssertError(message);
        else if (Log.DefaultAssertWriter != null)
          Log.DefaultAssertWriter.WriteAssertError(message);
      }
      return cond;
    }

    public virtual bool DbgAssertFormat(bool cond, string message, params object[] args)
    {
      if (cond)  // fast check
        return true;
      return DbgAssert(false, string.Format(message, args));
    }

    // slow version
    public virtual bool DbgAssertFormat(string message, params object[] args)
    {
      // Has no condition: it always formats, reports and returns false, for use on a path already
      // known to be wrong.
      return DbgAssert(false, string.Format(message, args));
    }
    
    public static string GetExceptionMessage(Exception ex, bool withType = false, bool keepLines = false)
    {
      string msg = string.Empty;
      if (withType)
        msg += ex.GetType().Name + ": ";
      if (ex.Message != null)
          msg += ex.Message;
      // Unless keepLines is set, Environment.NewLine sequences become spaces; e.g. an
      // InvalidOperationException with message "a" + NewLine + "b" and withType set gives
      // "InvalidOperationException: a b".
      return keepLines ? msg : msg.Replace(Environment.NewLine, " ");
    }

    public static string[] GetExceptionMessages(Exception ex, bool withType = false, bool keepLines = false)
    {
      var msgs = new List<string>();
      // Starts with ex itself and follows InnerException; a null ex yields an empty array, which
      // callers rely on for exceptions without inner ones.
      for ( ; ex != null; ex = ex.InnerException)
      {
        msgs.Add(GetExceptionMessage(ex, withType, keepLines));
      }
      return msgs.ToArray();
    }

    public static string FirstExMessage(string prefix, Exception ex, object message, bool withType = false, bool keepLines = false)
    {
      var msg = message.ToString();
      var exmsg = GetExceptionMessage(ex, withType, keepLines);
      // With no prefix and an empty message only the exception text is returned. Otherwise prefix
      // "!!!Exception: ", message "load" and exception text "bad" give "!!!Exception: load: bad".
      if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(msg))
        return exmsg;
      return string.Format("{0}{1}: {2}", prefix, msg, exmsg);
    }

    protected static string NextExMessage(string message)
    {
      return string.Format("... {0}", message);
    }

    public static string GetInnerExceptionsString(Exception ex, string msg = "", string prefix = "", bool withType = false, bool keepLines = false)
    {
      // System.AggregateException is somewhat special!
      if (ex is AggregateException)
        return GetAggregateExceptionString(ex as AggregateException, msg, prefix, withType, keepLines);

      var result = FirstExMessage(prefix, ex, msg, withType, keepLines);

      // Inner messages follow after " - ", joined by "... ". So an outer "A" with inner "B" and
      // innermost "C" and no message renders as "A - B... C".
      var innermsg = GetExceptionMessages(ex.InnerException, withType, keepLines);
      if (innermsg.Length > 0)
        result += " - " + string.Join("... ", innermsg);
      return result;
    }

    public static string GetAggregateExceptionString(AggregateException ex, string msg = "", string prefix = "", bool withType = false, bool keepLines = false)
    {
      var results = new List<string>();
      foreach (var iex in ex.InnerExceptions)
      {
        // Each child is rendered with its own inner chain and without msg or prefix, recursing for
        // nested aggregates; the aggregate's own Message is not part of the result.
        var result = GetInnerExceptionsString(iex, "", "", withType, keepLines);
        results.Add(result);
      }
      var srslt = string.Join("; ", results);
      return string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(msg)
             ? srslt
             : string.Format("{0}{1}: {2}", prefix, msg, srslt);
    }
  }
}
