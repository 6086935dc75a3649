/*
 * Writes each message that passes the severity check to the console as one line in three colored
 * parts: the timestamp and indentation, then the message text, then the app name, thread name and
 * category. Colors come from a per-level table built at construction. The console's foreground
 * color at that moment is the default and is restored after each line. When the process is not
 * interactive, the constructor sets Severity to None.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Alvovio.Logging.Listeners
{
    public class ConsoleColorLogger : LogWriterImpl
    {
        public ConsoleColorLogger()
        {
            // Runs first so the default color is captured before this writer changes any console
            // color.
            Configure();

            if (Environment.UserInteractive != true)
            {
                Severity = LogMessageLevels.None;
            }
        }

        public override void Instance_OnMessage( object sender, ILogMessage ea )
        {
            #region chew following on to LogMessageLevels (-1 = none)
            // The level's number is compared with _Severity; with _Severity 2, a Warning (2) or
            // Error (3) is printed and Information (1) is not. A null message is ignored.
            if (null != ea && (int)ea.MessageType >= _Severity)
            {
                StringBuilder sb = new StringBuilder();
                // Three spaces per indent level, so IndentLevel 2 puts six spaces between the
                // timestamp and the message.
                sb.Append( ' ', ea.IndentLevel * 3 );

                SetDetailColor( ea.MessageType );
                // The quoted separators print literally, so the date always shows slashes and
                // colons whatever the culture's separators are.
                Console.Write( "{0:MM'/'dd'/'yyyy' 'HH':'mm':'ss.fff} {1} ", ea.Time, sb.ToString() );
                SetMessageColor( ea.MessageType );

                Console.Write( ea.Message );

                SetDetailColor( ea.MessageType );

                // append who we are
                Console.WriteLine( " {0} {1}{2}",
                    ea.AppName,
                    ea.ThreadName,
                    (String.IsNullOrEmpty( ea.Category.Name )) ? String.Empty : $" [{ea.Category.Name}]" );

                // reset color (may not be necessary, but it was causing issues)
                if (_useColors)
                {
                    Console.ForegroundColor = _defaultColor;
                }
            }
            #endregion
        }

        #region Private
        private void SetDetailColor( LogMessageLevels l )
        {
            if (_useColors)
            {
                Console.ForegroundColor = this.GetColorSet( l )._Details;
            }
        }

        private void SetMessageColor( LogMessageLevels l )
        {
            if (_useColors)
            {
                Console.ForegroundColor = this.GetColorSet( l )._Message;
            }
        }

        private ColorSet GetColorSet( LogMessageLevels l )
        {
            ColorSet cs;
            // Levels missing from the table, such as VerboseData and VerboseSummary, get the
            // default color for both parts.
            if (this._levelColors.TryGetValue( l, out cs ))
            {
                return cs;
            }
            else
            {
                return new ColorSet( this._defaultColor, this._defaultColor );
            }
        }

        private void Configure()
        {
            // Captured once here; every line from this writer resets to this value even if other
            // code changes the console color later.
            _defaultColor = Console.ForegroundColor;

            _levelColors[LogMessageLevels.None] = new ColorSet( ConsoleColor.DarkGray, ConsoleColor.DarkYellow );
            _levelColors[LogMessageLevels.Verbose] = new ColorSet( ConsoleColor.DarkGray, ConsoleColor.DarkYellow );
            _levelColors[LogMessageLevels.Information] = new ColorSet( ConsoleColor.White, ConsoleColor.Cyan );
            _levelColors[LogMessageLevels.Warning] = new ColorSet( ConsoleColor.Yellow, ConsoleColor.Green );
            _levelColors[LogMessageLevels.Error] = new ColorSet( ConsoleColor.Red, ConsoleColor.Yellow );
            _levelColors[LogMessageLevels.Critical] = new ColorSet( ConsoleColor.Red, ConsoleColor.Red );
        }

        /// <summary>
        /// The first color is used for the timestamp and trailing details, the second for the
        /// message text; Error, for example, frames yellow text in red.
        /// </summary>
        private struct ColorSet
        {
            public ColorSet( ConsoleColor details, ConsoleColor message )
            {
                _Details = details;
                _Message = message;
            }

            public ConsoleColor _Details;
            public ConsoleColor _Message;
        }

        private Dictionary<LogMessageLevels, ColorSet> _levelColors = new Dictionary<LogMessageLevels, ColorSet>();
        private bool _useColors = true;
        private ConsoleColor _defaultColor;
        #endregion Private

        public override void SetupLogConfiguration(ILogConfiguration logConfiguration)
        {
            base.SetupLogConfiguration(logConfiguration);
        }


        /// <summary>
        /// Only prints a stop notice and leaves the console color as it is.
        /// </summary>
        public void Dispose() { Console.WriteLine( "Console color logger stopped" ); }
    }
}
