/*
 * Logs the start and end of a code region at a chosen level, optionally with the time spent
 * between them, and lets the caller add progress lines in between. All state is fixed in the
 * constructor. When the logger rejects the level, no logger is kept and later calls write nothing.
 * Unlike CountedScopeLogger, lines carry no sequence number.
 */
using System;

namespace Alvovio.Logging.Utility
{
    public class TimedScopeLogger : IDisposable
    {
        private bool _timedScope;

        private System.Diagnostics.Stopwatch _timer;

        private string _context;

        private ILogger _logger;

        private LogMessageLevels _severity = LogMessageLevels.None;

        public TimedScopeLogger( ILogger logger, LogMessageLevels severity, bool timedScope, string format, params object[] args )
        {
            if (logger.IsEnabled( severity ))
            {
                _logger = logger;

                _severity = severity;

                if (timedScope)
                {
                    _timedScope = true;
                    _timer = new System.Diagnostics.Stopwatch();
                }

                _context = LogMessage.FormatToString( format, args );
                // The entry line is ">" plus the context, for example ">Load".
                _logger.Write( _severity, ">{0}", _context );

                if (timedScope)
                {
                    // Started after the entry line is written, so that write is left out of the
                    // measured time.
                    _timer.Start();
                }
            }
        }

        public TimedScopeLogger( ILogger logger, string format, params object[] args )
            : this( logger, LogMessageLevels.Verbose, false, format, args )
        { }

        public TimedScopeLogger( ILogger logger, bool timedScope, string format, params object[] args )
            : this( logger, LogMessageLevels.Verbose, timedScope, format, args )
        { }

        public void Log( string format, params object[] args )
        {
            if (_logger != null)
            {
                // Example: "Load - step 2".
                _logger.Write( _severity, "{0} - {1}", _context, LogMessage.FormatToString( format, args ) );
            }
        }

        public void Dispose()
        {
            if (_logger != null)
            {
                string e;

                if (_timedScope)
                {
                    _timer.Stop();
                    e = String.Format( "; Time: {0}", _timer.Elapsed );
                }
                else
                {
                    e = String.Empty;
                }

                // Exit line, for example "<Load; Time: 00:00:00.2500000" for a timed scope or just
                // "<Load" otherwise.
                _logger.Write( _severity, "<{0}{1}", _context, e );
            }
        }
    }
}
