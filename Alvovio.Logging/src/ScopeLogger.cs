/*
 * Marks entry to and exit from a code block, for use in a using statement. If the category is
 * enabled, construction logs Verbose "Entering Type.Method" and indents that category, and Dispose
 * outdents and logs "Leaving". An enabled, named category is also pushed onto the shared category
 * stack for the scope's lifetime, so scopes must be disposed in reverse order of creation. The
 * constructors without a category use the one currently in scope.
 */
using System;
using System.Diagnostics;

namespace Alvovio.Logging
{
    public class ScopeLogger : IDisposable
    {
        protected bool _Enabled = false;
        protected string _Scope;

        protected ILogMessageCategory _Category = null;
        protected ScopedLogMessageCategory _ScopeCategory = null;

        /// <summary>
        /// A null category leaves _Enabled false, which makes the whole scope a no-op. A category
        /// with an empty name is not pushed.
        /// </summary>
        protected void InitCategory(ILogMessageCategory category)
        {
            if (category != null)
            {
                _Category = category;
                _Enabled = (_Category != null) && LogSingleton.Instance.Category[_Category.Name].Enabled;
                if (_Enabled && _Category.Name.Length > 0)
                {
                    _ScopeCategory = new ScopedLogMessageCategory(_Category);
                }
            }
        }

        protected void Initialize(string Scope, ILogMessageCategory category, string format, params object[] args)
        {
            // When called from the frame-based overload with a null category, this keeps the
            // category, enabled flag and stack push already made, so nothing is pushed twice.
            InitCategory(category);
            this._Scope = Scope;

            if (_Enabled)
            {
                // For example, scope "Loader.Run" with format "id {0}" and argument 7 logs
                // "Entering Loader.Run: id 7".
                var message = LogMessage.FormatToString(format, args);
                if (message.Length > 0)
                {
                    LogSingleton.Instance.Category[_Category.Name].Verbose("Entering {0}: {1}", _Scope, message);
                }
                else
                {
                    LogSingleton.Instance.Category[_Category.Name].Verbose("Entering {0}", _Scope);
                }
                LogSingleton.Instance.Category[_Category.Name].Indent();
            }
        }

        protected void Initialize(int stackFrame, ILogMessageCategory category, string format, params object[] args)
        {
            InitCategory(category);

            if (_Enabled)
            {
                try
                {
                    // Frame 0 is this method and frame 1 is the ScopeLogger constructor, so the
                    // constructors pass 2 to reach the method that created the scope.
                    var callerFrame = (new StackTrace(true)).GetFrame(stackFrame);
                    if (callerFrame != null)
                    {
                        // Puts the type name first, then the method, both without namespace, as in
                        // "Loader.Run".
                        var CallerScopeName = string.Format("{1}.{0}", callerFrame.GetMethod().Name, callerFrame.GetMethod().DeclaringType.Name);
                        this.Initialize(CallerScopeName, null, format, args);
                    }
                    else
                    {
                        // _Scope stays null on this path, so the leaving line has an empty scope
                        // name.
                        LogSingleton.Instance.Category[_Category.Name].Error("Frame is null");
                        var message = LogMessage.FormatToString(format, args);
                        if (message.Length > 0)
                        {
                            LogSingleton.Instance.Category[_Category.Name].Verbose("{0}", message);
                        }
                        // Dispose outdents, so the indent is made here too.
                        LogSingleton.Instance.Category[_Category.Name].Indent();
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged and the indent still applied, so the outdent in
                    // Dispose stays balanced.
                    LogSingleton.Instance.Category[_Category.Name].Error(e);
                    LogSingleton.Instance.Category[_Category.Name].Indent();
                }
            }
        }

        public ScopeLogger()
        {
            this.Initialize(2, LogMessageCategory.New(), "");
        }

        public ScopeLogger(string format, params object[] args)
        {
            this.Initialize(2, LogMessageCategory.New(), format, args);
        }

        public ScopeLogger(ILogMessageCategory category, string format, params object[] args)
        {
            this.Initialize(2, category, format, args);
        }

        public ScopeLogger(ILogMessageCategory category)
        {
            this.Initialize(2, category, string.Empty);
        }

        public void Dispose()
        {
            if (_Enabled)
            {
                // Outdents first so "Leaving" appears at the same indent as "Entering".
                LogSingleton.Instance.Category[_Category.Name].Outdent();
                LogSingleton.Instance.Category[_Category.Name].Verbose("Leaving {0}", _Scope);

                // Nulling the field limits the stack pop to the first Dispose; the outdent and
                // leaving line are not guarded that way.
                if (_ScopeCategory != null)
                {
                    _ScopeCategory.Dispose();
                    _ScopeCategory = null;
                }
            }
        }
    }
}
