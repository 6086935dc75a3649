/*
 * Wraps a ClassLogger so that each message carries the name of the method that called it.
 * Construction does this only when the logger is enabled at the chosen level. It walks the stack
 * past ClassScopeLogger and ClassLogger frames to find the calling method, writes an entry line
 * and indents. Dispose outdents and writes the matching exit line. Each level method checks
 * enablement through LogSingleton, formats the caller's text with LogMessage.FormatToString, and
 * forwards it as "{0}{1}" with a "method - " prefix. Attach, Indent, Outdent and Assert check only
 * _logger.Enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Alvovio.Logging.Utility
{
    /// <summary>
    /// Prefixes every message with the calling method name and brackets the scope with indented
    /// entry/exit lines at the given level.
    /// </summary>
    public class ClassScopeLogger : ILogger, IDisposable
    {
        /// <summary>
        /// Used as the scope name when the stack walk throws, and returned by Scope while _scope is
        /// still empty.
        /// </summary>
        protected const string UnknownMethod = "<unknown>";
        protected ClassLogger _logger;
        protected string _scope;
        protected string _context;
        /// <summary>
        /// One level serves both the entry and exit lines, so Dispose checks the same level the
        /// constructor checked.
        /// </summary>
        protected LogMessageLevels _logLevel = LogMessageLevels.None;

        /// <summary>
        /// Static and shared by every instance; TypesToSkipOnStackFrame builds it once.
        /// </summary>
        protected static List<Type> _typesToSkipOnStackFrame = null;

        /// <summary>
        /// Blocks construction without a logger; the only other constructor always sets _logger.
        /// </summary>
        private ClassScopeLogger()
        {
        }

        // NOTE: This is ONLY called by CLassLogger via ClassLogger.WithClassScope
        // so all the internal logging calls are skipped when checking the stack frame
        internal ClassScopeLogger(LogMessageLevels logLevel, ClassLogger logger, string context)
        {
            _logger = logger;
            _logLevel = logLevel;
            // When the level is disabled, no scope is computed, nothing is written and nothing is
            // indented.
            if (_logger.IsEnabled(_logLevel))
            {
                SetupScope();
                var entering = new StringBuilder();
                // For example, caller method "Load" with context "id=5" gives "Entering Load;
                // (id=5)".
                entering.AppendFormat("Entering {0}", this.Scope);
                if (!string.IsNullOrEmpty(context))
                {
                    entering.AppendFormat("; ({0})", context);
                }
                // The text goes in as an argument to "{0}", so braces in a method name or context
                // are not read as format items.
                _logger.Write(_logLevel, "{0}", entering);
                // The indent comes after the entry line, so that line stays at the outer level and
                // later messages sit one level deeper.
                _logger.Indent();
            }
        }

        /// <summary>
        /// The method name comes from the first frame whose type is neither ClassScopeLogger nor
        /// ClassLogger. If none is found the null frame throws, and the name becomes
        /// "&lt;unknown&gt;".
        /// </summary>
        protected void SetupScope()
        {
            try
            {
                var frame = GetCaller();
                _scope = frame.GetMethod().Name;
            }
            catch (Exception e)
            {
                _scope = UnknownMethod;
                // Written straight to the wrapped logger, so this error line carries no scope
                // prefix.
                _logger.Error(e, "ClassScopeLogger - failed to calculate method name");
            }
        }

        protected static List<Type> TypesToSkipOnStackFrame
        {
            get
            {
                if (_typesToSkipOnStackFrame == null)
                {
                    // The second null check inside the lock stops two threads from both building
                    // the list.
                    lock (typeof(ClassScopeLogger))
                    {
                        if (_typesToSkipOnStackFrame == null)
                        {
                            // Filled before it is published, so no thread sees a part-built list.
                            List<Type> types = new List<Type>();
                            types.Add(typeof(ClassScopeLogger));
                            types.Add(typeof(ClassLogger));
                            _typesToSkipOnStackFrame = types;
                        }
                    }
                }
                return _typesToSkipOnStackFrame;
            }
        }

        /// <summary>
        /// Returns null when every frame belongs to a skipped type.
        /// </summary>
        protected StackFrame GetCaller()
        {
            StackTrace trace = new StackTrace(true);
            for (int i = 0; i < trace.FrameCount; i++)
            {
                var frame = trace.GetFrame(i);
                // Types are matched exactly by declaring type, so methods declared in a class
                // derived from ClassScopeLogger are not skipped. Frame 0 is this method itself and
                // is always skipped.
                if (!TypesToSkipOnStackFrame.Contains(frame.GetMethod().DeclaringType))
                {
                    return frame;
                }
            }
            return null;
        }

        /// <summary>
        /// Enablement is rechecked here; if the level's state changed since construction, the
        /// indent is not balanced.
        /// </summary>
        public void Dispose()
        {
            if (_logger.IsEnabled(_logLevel))
            {
                _logger.Outdent();
                _logger.Write(_logLevel, "Leaving {0}", this.Scope);
            }
        }

        #region ILogger Members

        public virtual bool IsEnabled(LogMessageLevels logLevel)
        {
            // Asks LogSingleton about this instance rather than delegating to _logger.IsEnabled as
            // the constructor and Dispose do.
            return LogSingleton.Instance.IsEnabled(this, logLevel);
        }

        public void Attach(string fileName, bool takePossession)
        {
            if (_logger.Enabled)
            {
                _logger.Attach(fileName, takePossession);
            }
        }

        public void Message(string format, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Information;
            if (IsEnabled(logLevel))
            {
                // The text is formatted here and passed as an argument, so braces in the result
                // are not parsed again. For example, Message("x={0}", 3) called from Load logs
                // "Load - x=3".
                _logger.Message("{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        public void Verbose(string format, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Verbose;
            if (IsEnabled(logLevel))
            {
                _logger.Verbose("{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        public void Warning(string format, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Warning;
            if (IsEnabled(logLevel))
            {
                _logger.Warning("{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        public void Warning(Exception e, string format, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Warning;
            if (IsEnabled(logLevel))
            {
                _logger.Warning(e, "{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        public void Error(string format, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Error;
            if (IsEnabled(logLevel))
            {
                _logger.Error("{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        public void Error(Exception e, string format, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Error;
            if (IsEnabled(logLevel))
            {
                _logger.Error(e, "{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        public void Critical(string format, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Critical;
            if (IsEnabled(logLevel))
            {
                _logger.Critical("{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        public void Critical(Exception e, string format, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Critical;
            if (IsEnabled(logLevel))
            {
                _logger.Critical(e, "{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        public bool Enabled
        {
            get
            {
                return _logger.Enabled;
            }
            set
            {
                _logger.Enabled = value;
            }
        }

        /// <summary>
        /// The first argument is the format and the rest its arguments; a first argument that is
        /// not a string becomes a null format.
        /// </summary>
        public void Error(Exception e, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Error;
            if (IsEnabled(logLevel))
            {
                if (args.Length == 0)
                {
                    _logger.Error(e, "{0}", Prefix);
                }
                else
                {
                    // Copies args and drops the first entry, so the remaining values become the
                    // format arguments. For example, {"id {0}", 7} gives "Load - id 7".
                    var remainder = new System.Collections.ArrayList(args);
                    remainder.RemoveAt(0);
                    // If the first argument is not a string and there are no others,
                    // FormatToString returns the null format unchanged, and only the prefix is
                    // logged.
                    _logger.Error(e, "{0}{1}", Prefix, LogMessage.FormatToString(args[0] as string, remainder.ToArray()));
                }
            }
        }

        public void Critical(Exception e, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Critical;
            if (IsEnabled(logLevel))
            {
                if (args.Length == 0)
                {
                    _logger.Critical(e, "{0}", Prefix);
                }
                else
                {
                    // Splits args into format and arguments the same way as Error(Exception,
                    // params object[]).
                    var remainder = new System.Collections.ArrayList(args);
                    remainder.RemoveAt(0);
                    _logger.Critical(e, "{0}{1}", Prefix, LogMessage.FormatToString(args[0] as string, remainder.ToArray()));
                }
            }
        }

        public void Warning(Exception e, params object[] args)
        {
            LogMessageLevels logLevel = LogMessageLevels.Warning;
            if (IsEnabled(logLevel))
            {
                if (args.Length == 0)
                {
                    _logger.Warning(e, "{0}", Prefix);
                }
                else
                {
                    // Splits args into format and arguments the same way as Error(Exception,
                    // params object[]).
                    var remainder = new System.Collections.ArrayList(args);
                    remainder.RemoveAt(0);
                    _logger.Warning(e, "{0}{1}", Prefix, LogMessage.FormatToString(args[0] as string, remainder.ToArray()));
                }
            }
        }

        public void Indent()
        {
            // Gated on the logger's overall Enabled flag, not on any level.
            if (_logger.Enabled)
            {
                _logger.Indent();
            }
        }

        public void Outdent()
        {
            if (_logger.Enabled)
            {
                _logger.Outdent();
            }
        }

        public void Write(LogMessageLevels logLevel, string format, params object[] args)
        {
            if (IsEnabled(logLevel))
            {
                _logger.Write(logLevel, "{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        public void Assert(bool condition, string format, params object[] args)
        {
            if (_logger.Enabled)
            {
                // The message is formatted whenever the logger is enabled, even when condition is
                // true; the wrapped logger decides what to do with the result.
                _logger.Assert(condition, "{0}{1}", Prefix, LogMessage.FormatToString(format, args));
            }
        }

        protected string Prefix
        {
            get
            {
                // Rebuilt on each call. For example, Scope "Load" gives "Load - ".
                return string.Format("{0} - ", Scope);
            }
        }

        /// <summary>
        /// Computed lazily on first use and retried while still empty.
        /// </summary>
        protected string Scope
        {
            get
            {
                if (string.IsNullOrEmpty(_scope))
                {
                    // If the constructor's level was disabled, _scope is first filled here. The
                    // name is then taken from the stack at this point: the first frame outside the
                    // two skipped types, usually the method making this logging call.
                    SetupScope();
                }
                if (!string.IsNullOrEmpty(_scope))
                {
                    return _scope;
                }
                else
                {
                    // Reached only when SetupScope left _scope empty, for example when the method
                    // name itself was empty.
                    return UnknownMethod;
                }
            }
        }

        #endregion
    }
}
