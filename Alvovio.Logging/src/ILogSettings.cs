namespace Alvovio.Logging
{
    /// <summary>
    /// writes to log can be changed through underlying
    /// app.config/web.config. Instances of loggers will
    /// receive this event. This event only need to be handled
    /// by log implementation in the case where it needs to perform
    /// action.
    /// </summary>
    public delegate void LogSettingsChangeHandler(ILogSettings log);

    /// <summary>
    /// Defines interface to log setting.
    /// </summary>
    public interface ILogSettings
    {
        /// <summary>
        /// Get log writer of file logger.
        /// </summary>
        FileLogger DefaultFileLogger
        {
            // Null when no file logger is registered under its type name.
            get;
        }

        /// <summary>
        /// Get log writer of event logger.
        /// </summary>
        EventLogger DefaultEventLogger
        {
            // Null when no event logger is registered under its type name.
            get;
        }

        /// <summary>
        /// Get log writer of trace logger.
        /// </summary>
        TraceLogger DefaultTraceLogger
        {
            // Null when no trace logger is registered under its type name.
            get;
        }

        /// <summary>
        /// Event is fired when settings are changed.
        /// </summary>
        event LogSettingsChangeHandler OnLogSettingsChange;
    }
}
