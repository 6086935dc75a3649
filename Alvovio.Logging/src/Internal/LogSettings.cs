/*
 * Acts as the logging configuration source. It reads values from the application settings,
 * preferring the logging section, and hands itself to LogSingleton so writers can pull their
 * settings through the string indexer. Construction loads the configuration once without raising
 * an event and then subscribes to application setting changes. A change in the logging section, or
 * to any value whose name contains "log" in any letter case, reloads the configuration under a
 * lock and raises OnLogSettingsChange.
 */
using System;
using System.Diagnostics;
using Alvovio.Core.Settings;

namespace Alvovio.Logging.Internal
{
    internal sealed class LogSettings : ILogSettings, ILogConfiguration
    {
        public event LogSettingsChangeHandler OnLogSettingsChange;

        public LogSettings()
        {
            // No notification on the first load, since no handler can be attached before the
            // constructor returns.
            ReadConfig( false );

            CoreSettings.AppSettings.OnAppSettingChange += new AppSettingChangeHandler(AppSettings_OnAppSettingChange);
        }

        public FileLogger DefaultFileLogger
        {
            // The as cast gives null if the writer found under this name is not a FileLogger.
            get { return LogSingleton.Instance.GetLogWriter( typeof( FileLogger ).Name ) as FileLogger; }
        }

        public EventLogger DefaultEventLogger
        {
            get { return LogSingleton.Instance.GetLogWriter( typeof( EventLogger ).Name ) as EventLogger; }
        }

        public TraceLogger DefaultTraceLogger
        {
            get { return LogSingleton.Instance.GetLogWriter( typeof( TraceLogger ).Name ) as TraceLogger; }
        }

        private void AppSettings_OnAppSettingChange( string sectionName, string valueName, string oldValue, string newValue )
        {
            // The value name match ignores case; for example, a value named EventLogLevel triggers
            // a reload. The section name must equal "logging" exactly.
            if (sectionName == _logging_sec 
                || valueName.ToLower().IndexOf("log") >= 0)
            {
                ReadConfig( true );
            }
        }

        private void ReadConfig( bool bNotify )
        {
            lock(_cs)
            {
                try
                {
                    // The lock serializes reloads started from different threads, and the catch
                    // keeps a bad setting from escaping into the settings change callback.
                    LogSingleton.Instance.SetupLogConfiguration(this);
                    

                    // Handlers run inside the lock, so a reload started on another thread waits
                    // until they return.
                    if (bNotify && null != OnLogSettingsChange)
                    {
                        OnLogSettingsChange( this );
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine( ex ); // ok to trace here
                }
            }
        }

        public string this[string key]
        {
            get
            {
                // Unset keys read as an empty string rather than null.
                return ReadConfig( key, "" );
            }
        }

        internal static readonly string _logging_sec = "logging";

        private static string ReadConfig( string name, string defaultVal )
        {
            string s = null;

            try
            {
                // Looks in the logging section first, then under the bare name; for example, key
                // Severity reads logging/Severity and, if that is empty, Severity. Empty in both
                // places, or any exception, yields defaultVal.
                s = CoreSettings.AppSettings.GetValue( _logging_sec, name, "" );

                if (String.IsNullOrEmpty( s ))
                {
                    s = CoreSettings.AppSettings.GetValue( name, "" );
                }
            }
            catch
            {
                s = null;
            }

            if (String.IsNullOrEmpty( s ))
            {
                s = defaultVal;
            }

            return s;
        }

        private static LogMessageLevels ParseLogLevel( string val )
        {
            switch (val.ToLower())
            {
                case "none": return LogMessageLevels.None;
                case "verbose": return LogMessageLevels.Verbose;
                case "information": return LogMessageLevels.Information;
                case "warning":
                case "warnings": return LogMessageLevels.Warning;
                case "error":
                case "errors": return LogMessageLevels.Error;
                default: return LogMessageLevels.Error;
            }
        }

        private object _cs = new object();
    }
}
