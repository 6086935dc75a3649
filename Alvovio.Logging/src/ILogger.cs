using System;

namespace Alvovio.Logging
{
    /// <summary>
    /// Defines an interface for log
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Verifies that the logger will log messages to a log.
        /// </summary>
        bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether the logger is taking logLevel level
        /// messages or not.
        /// </summary>
        bool IsEnabled( LogMessageLevels logLevel );

        /// <summary>
        /// For exception overloads the first argument is the format and the rest are its values.
        /// </summary>
        void Critical( Exception e, params Object[] args );

        void Critical( string format, params Object[] args );

        void Error( Exception e, params Object[] args );

        void Error( string format, params Object[] args );

        void Warning( Exception e, params Object[] args );

        void Warning( string format, params Object[] args );

        void Message( string format, params Object[] args );

        /// <summary>
        /// Attach whole file
        /// </summary>
        void Attach( string fileName, bool takePossession );

        void Verbose( string format, params Object[] args );

        void Indent();

        void Outdent();

        /// <summary>
        /// Writes at the given level with no fixed wrapper.
        /// </summary>
        void Write( LogMessageLevels type, string format, params Object[] args );

        void Assert( bool condition, string format, params object[] args );
    }
}
