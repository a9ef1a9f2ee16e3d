/*
 * Routes error, success and info messages to one set of callbacks installed with
 * SetEventCallbacks. Each event method checks that the matching callback is set, then invokes it
 * while holding _lockobj, so callbacks from different threads run one at a time. LogCallbacks
 * writes each message to an ILog and forwards it to an optional second RuntimeCallbacks.
 * RuntimeLogSwitcher swaps the logger of an installed LogCallbacks for the span of a using block
 * and restores the earlier logger on leave.
 */
using System;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Event Callbacks
    /// </summary>
    public static class RuntimeFeedback {
        private static RuntimeCallbacks _callbacks = null;

        private static readonly object _lockobj = new object();
        public static readonly object _LOCKOBJ_ = new object();



        /// <summary>
        /// Passing null removes all callbacks, which turns every event method into a no-op.
        /// </summary>
        public static void SetEventCallbacks(RuntimeCallbacks callbacks = null) {
            _callbacks = callbacks;
        }



        /// <summary>
        /// Works only when the installed callbacks are a LogCallbacks; otherwise nothing changes
        /// and null is returned. On success it returns the logger that was replaced.
        /// </summary>
        internal static ILog SwitchLog(ILog toLog) {
            var log = _callbacks as LogCallbacks;
            if (log == null)
                return null;
            lock(_lockobj) {
                return log.SetLogger(toLog);
            }
        }



        public static void ErrorEvent(string errmsg) {
            if (_callbacks != null && _callbacks.ErrorCallback != null) {
                lock(_lockobj) {
                    _callbacks.ErrorCallback(errmsg);
                }
            }
        }

        /// <summary>
        /// The message is formatted only when a callback will receive it.
        /// </summary>
        public static void ErrorEvent(string format, params object[] args) {
            if (_callbacks != null && _callbacks.ErrorCallback != null) {
                lock(_lockobj) {
                    _callbacks.ErrorCallback(string.Format(format, args));
                }
            }
        }



        public static void SuccessEvent(string succmsg) {
            if (_callbacks != null && _callbacks.SuccessCallback != null) {
                lock(_lockobj) {
                    _callbacks.SuccessCallback(succmsg);
                }
            }
        }

        public static void SuccessEvent(string format, params object[] args) {
            if (_callbacks != null && _callbacks.SuccessCallback != null) {
                lock(_lockobj) {
                    _callbacks.SuccessCallback(string.Format(format, args));
                }
            }
        }



        public static void InfoEvent(string infomsg) {
            if (_callbacks != null && _callbacks.InfoCallback != null) {
                lock(_lockobj) {
                    _callbacks.InfoCallback(infomsg);
                }
            }
        }

        public static void InfoEvent(string format, params object[] args) {
            if (_callbacks != null && _callbacks.InfoCallback != null) {
                lock(_lockobj) {
                    _callbacks.InfoCallback(string.Format(format, args));
                }
            }
        }
    }

    public class RuntimeCallbacks {
        public Action<string> ErrorCallback { get; set; }
        public Action<string> SuccessCallback { get; set; }
        public Action<string> InfoCallback { get; set; }

        public static RuntimeCallbacks CreateCallbacks(Action<string> err, Action<string> succ, Action<string> info) {
            return new RuntimeCallbacks { ErrorCallback = err, SuccessCallback = succ, InfoCallback = info };
        }
    }

    public class LogCallbacks : RuntimeCallbacks {
        private ILog _logger;
        private RuntimeCallbacks _delegate;

        public static RuntimeCallbacks CreateLogCallbacks(ILog logger, RuntimeCallbacks delegateTo = null) {
            return new LogCallbacks(logger, delegateTo);
        }

        /// <summary>
        /// Each callback is bound to a method that logs first and then forwards to the delegate's
        /// matching callback, if one is set.
        /// </summary>
        public LogCallbacks(ILog logger, RuntimeCallbacks delegateTo = null) {
            SetLogger(logger);
            _delegate = delegateTo;
            ErrorCallback   = _errLog;
            SuccessCallback = _succLog;
            InfoCallback    = _infoLog;
        }

        /// <summary>
        /// A null logger leaves the current one in place and returns null. Both types are passed to
        /// AddTypeToIgnore on the new logger before it is installed.
        /// </summary>
        internal ILog SetLogger(ILog toLog) {
            if (toLog == null)
                return null;
            toLog.AddTypeToIgnore(typeof(LogCallbacks));
            toLog.AddTypeToIgnore(typeof(RuntimeFeedback));
            var swap = _logger;
            _logger = toLog;
            return swap;
        }

        private void _errLog(string x) { 
            _logger.Error(x);
            if (_delegate != null && _delegate.ErrorCallback != null)
                _delegate.ErrorCallback(x);
        }

        /// <summary>
        /// Success messages go to the Info level, the same as info messages.
        /// </summary>
        private void _succLog(string x) {
			_logger.Info (x);
            if (_delegate != null && _delegate.SuccessCallback != null)
                _delegate.SuccessCallback(x);
        }

        private void _infoLog(string x) { 
            _logger.Info (x); 
            if (_delegate != null && _delegate.InfoCallback != null)
                _delegate.InfoCallback(x);
        }
    }



    public class RuntimeLogSwitcher : SectionGuard {
        private ILog _fromLog;

        /// <summary>
        /// Stores the replaced logger. Null means nothing was switched, for example when the
        /// installed callbacks are not a LogCallbacks.
        /// </summary>
        public RuntimeLogSwitcher(ILog toLog) {
            _fromLog = RuntimeFeedback.SwitchLog(toLog);
        }

        /// <summary>
        /// Nested switchers restore correctly only when disposed in reverse order, as nested using
        /// blocks are: the inner one puts back the outer one's logger first.
        /// </summary>
        protected override void LeaveNotify(TimeSpan duration) {
            if (_fromLog != null)
                RuntimeFeedback.SwitchLog(_fromLog);
        }
    }
}
