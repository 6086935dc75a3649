/*
 * Logs the entry, progress and exit of a code region, each line tagged with a sequence number so
 * lines from interleaved scopes can be matched. The constructor settles all state: if the logger
 * rejects the chosen level, no logger is kept and Log and Dispose then write nothing. Dispose
 * writes the exit line, with the elapsed time for timed scopes, so a using block marks the end of
 * the scope.
 */
using System;
using System.Threading;

namespace Alvovio.Logging.Utility
{
    public class CountedScopeLogger : IDisposable
    {
        // For thread utilization, number all created tracers
        private static int _count;
        /// <summary>
        /// This scope's number from the shared static counter; Interlocked.Increment wraps it to
        /// negative after int.MaxValue scopes.
        /// </summary>
        private int _thisCount;
        private bool _timedScope;
        private System.Diagnostics.Stopwatch _timer;
        private string _context;
        private LogMessageLevels _severity = LogMessageLevels.None;
        private ILogger _logger;

        public CountedScopeLogger( ILogger logger, LogMessageLevels severity, bool timedScope, string format, params object[] args )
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

                // Only scopes that pass the level check take a number.
                _thisCount = Interlocked.Increment( ref _count );

                _context = LogMessage.FormatToString( format, args );
                // Example: the twelfth numbered scope with context Load writes ">>>>(12): Load".
                _logger.Write( _severity, ">>>>({0}): {1}", _thisCount, _context );

                if (timedScope)
                {
                    // Starting after the entry line keeps that write out of the measured time.
                    _timer.Start();
                }
            }   
        }

        public CountedScopeLogger( ILogger logger, string format, params object[] args )
            : this( logger, LogMessageLevels.Verbose, false, format, args )
        { }

        public CountedScopeLogger( ILogger logger, bool timedScope, string format, params object[] args )
            : this( logger, LogMessageLevels.Verbose, timedScope, format, args )
        { }

        public bool Enabled
        {
            // False when the level check failed at construction.
            get { return _logger != null; }
        }

        public void Log( string format, params object[] args )
        {
            if (_logger != null)
            {
                // Example: "----(12): Load - step 2".
                _logger.Write( _severity, "----({0}): {1} - {2}", _thisCount, _context, LogMessage.FormatToString( format, args ) );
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
                    // Elapsed prints as a TimeSpan, for example "; Time: 00:00:01.5000000", while
                    // an untimed scope adds nothing after the context.
                    e = String.Format( "; Time: {0}", _timer.Elapsed );
                }
                else
                {
                    e = String.Empty;
                }

                _logger.Write( _severity, "<<<<({0}): {1}{2}", _thisCount, _context, e );
            }
        }
    }
}
