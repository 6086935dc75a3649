/*
 * Wraps another ILogger so that every line it forwards starts with a prefix: a fixed name or the
 * short type name of an instance, optionally followed by text from a PrefixCreator delegate, then
 * " - ". Each level method first checks the level, then formats the caller's text itself. It hands
 * the wrapped logger the pattern "{0}{1}" with the prefix and that text, so the finished text
 * arrives as an argument rather than as a format string. The level methods check through
 * LogSingleton, Write asks the wrapped logger's IsEnabled, and Attach, Indent, Outdent and Assert
 * look only at its Enabled flag. CreateScopeLogger builds ClassScopeLogger objects tied to this
 * wrapper.
 */
using System;
using System.Collections;
using System.Text;

namespace Alvovio.Logging.Utility
{
    public class ClassLogger : ILogger
    {
        public ClassLogger( ILogger logger, string name )
        {
            // The given name becomes the first part of the prefix as is.
            _logger = logger;
            _loggerName = name;
        }

        public ClassLogger( ILogger logger, Object instance )
        {
            _logger = logger;
            // For example, an object of type Ns.OrderService gives the name OrderService.
            SetNameFromInstance( instance );
        }

        public ClassLogger( ILogger logger, string name, PrefixCreator creator )
            : this( logger, name )
        {
            // The creator runs for every logged line, so its text can differ from line to line.
            _creator = creator;
        }

        public ClassLogger( ILogger logger, Object instance, PrefixCreator creator )
            : this( logger, instance )
        {
            _creator = creator;
        }

        // support for scope
        public ClassScopeLogger CreateScopeLogger( string format, params Object[] args )
        {
            // The scope helpers default to the Verbose level.
            return CreateScopeLogger( LogMessageLevels.Verbose, format, args );
        }

        public ClassScopeLogger CreateScopeLogger( string format )
        {
            return CreateScopeLogger( LogMessageLevels.Verbose, format, null );
        }

        public ClassScopeLogger CreateScopeLogger()
        {
            return CreateScopeLogger( LogMessageLevels.Verbose, null, null );
        }

        public ClassScopeLogger CreateScopeLogger( LogMessageLevels logLevel, string format )
        {
            return CreateScopeLogger( logLevel, format, null );
        }

        public ClassScopeLogger CreateScopeLogger( LogMessageLevels logLevel )
        {
            return CreateScopeLogger( logLevel, null, null );
        }

        public ClassScopeLogger CreateScopeLogger( LogMessageLevels logLevel, string format, params Object[] args )
        {
            string formattedArgs = null;
            if (format != null)
            {
                // The description is formatted once here; a null format leaves it null and args go
                // unused.
                formattedArgs = LogMessage.FormatToString( format, args );
            }
            return new ClassScopeLogger( logLevel, this, formattedArgs );
        }

        public virtual bool IsEnabled( LogMessageLevels logLevel )
        {
            // Every level method relies on this check, and the decision is left to LogSingleton
            // given the wrapped logger.
            return LogSingleton.Instance.IsEnabled( _logger, logLevel );
        }

        public void Attach( string fileName, bool takePossession )
        {
            if (_logger.Enabled)
            {
                _logger.Attach( fileName, takePossession );
            }
        }
        public void Message( string format, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Information;
            if (IsEnabled( lmt ))
            {
                // Example: with name OrderService and no creator, Message("id={0}", 7) forwards
                // "OrderService - " and "id=7", which print as "OrderService - id=7".
                _logger.Message( "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        public void Verbose( string format, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Verbose;
            if (IsEnabled( lmt ))
            {
                _logger.Verbose( "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        public void Warning( string format, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Warning;
            if (IsEnabled( lmt ))
            {
                _logger.Warning( "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        /// <summary>
        /// When a string follows the exception, this overload is chosen over the params-only one
        /// because string is the more specific parameter type.
        /// </summary>
        public void Warning( Exception e, string format, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Warning;
            if (IsEnabled( lmt ))
            {
                _logger.Warning( e, "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        public void Error( string format, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Error;
            if (IsEnabled( lmt ))
            {
                _logger.Error( "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        public void Error( Exception e, string format, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Error;
            if (IsEnabled( lmt ))
            {
                _logger.Error( e, "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        public void Critical( string format, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Critical;
            if (IsEnabled( lmt ))
            {
                _logger.Critical( "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        public void Critical( Exception e, string format, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Critical;
            if (IsEnabled( lmt ))
            {
                _logger.Critical( e, "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        public bool Enabled
        {
            get
            { return _logger.Enabled; }

            // Changes the wrapped logger's own flag, not just this wrapper's.
            set
            { _logger.Enabled = value; }
        }

        public void Error( Exception e, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Error;
            if (IsEnabled( lmt ))
            {
                // Calls through ILogger reach this shape, where args[0] is the format and the rest
                // are its arguments. For example, args {"x={0}", 5} gives "x=5", and empty args
                // log just the prefix.
                if (args.Length == 0)
                    _logger.Error( e, Prefix() );
                else
                {
                    // Dropping the first element lines the remaining values up with placeholders
                    // {0}, {1} and so on.
                    ArrayList lst = new ArrayList( args );
                    lst.RemoveAt( 0 );
                    // A first element that is not a string becomes a null format through the as
                    // cast.
                    _logger.Error( e, "{0}{1}", Prefix(), LogMessage.FormatToString( args[0] as string, lst.ToArray() ) );
                }
            }
        }

        public void Critical( Exception e, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Critical;
            if (IsEnabled( lmt ))
            {
                // The arguments are split the same way as in the exception-only Error overload.
                if (args.Length == 0)
                    _logger.Critical( e, Prefix() );
                else
                {
                    ArrayList lst = new ArrayList( args );
                    lst.RemoveAt( 0 );
                    _logger.Critical( e, "{0}{1}", Prefix(), LogMessage.FormatToString( args[0] as string, lst.ToArray() ) );
                }
            }
        }

        public void Warning( Exception e, params Object[] args )
        {
            LogMessageLevels lmt = LogMessageLevels.Warning;
            if (IsEnabled( lmt ))
            {
                // The arguments are split the same way as in the exception-only Error overload.
                if (args.Length == 0)
                    _logger.Warning( e, Prefix() );
                else
                {
                    ArrayList lst = new ArrayList( args );
                    lst.RemoveAt( 0 );
                    _logger.Warning( e, "{0}{1}", Prefix(), LogMessage.FormatToString( args[0] as string, lst.ToArray() ) );
                }
            }
        }

        public void Indent()
        { if (_logger.Enabled) _logger.Indent(); }
        public void Outdent()
        { if (_logger.Enabled) _logger.Outdent(); }

        public void Write( LogMessageLevels type, string format, params Object[] args )
        {
            // Checks the level on the wrapped logger directly rather than through LogSingleton.
            if (_logger.IsEnabled( type ))
            {
                _logger.Write( type, "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        public void Assert( bool condition, string format, params object[] args )
        {
            if (_logger.Enabled)
            {
                // The condition passes through untouched; only the message gets the prefix.
                _logger.Assert( condition, "{0}{1}", Prefix(), LogMessage.FormatToString( format, args ) );
            }
        }

        /// <summary>
        /// Returns the text after the last dot of the type name, for example "Alvovio.Logging.Foo"
        /// gives "Foo". A null object gives an empty string and any failure gives
        /// "&lt;Unknown&gt;".
        /// </summary>
        public static string ShortTypeName( Object o )
        {
            if (null != o)
            {
                try
                {
                    String name;
                    // A Type argument names itself, whereas GetType on it would name the
                    // reflection runtime type instead.
                    if (o is Type)
                        name = o.ToString();
                    else
                        name = o.GetType().ToString();

                    // A generic type's arguments are left out of the search, so the last dot is
                    // the one before the class name.
                    int args = name.IndexOf( '[' );
                    // Example: System.Collections.Generic.List`1[System.String] is searched only
                    // before '[', so the result is List`1[System.String].
                    int i = (args < 0) ? name.LastIndexOf( '.' ) : name.LastIndexOf( '.', args );
                    // A nested type keeps its outer type, as in Ns.Outer+Inner giving Outer+Inner;
                    // a name without a dot is returned whole.
                    if (i >= 0)
                        return name.Substring( i + 1 );
                    else
                        return name;
                }
                catch (Exception)
                { }
                return "<Unknown>";
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// Supplies extra prefix text per line; a null, empty or throwing result adds nothing.
        /// </summary>
        public delegate String PrefixCreator();

        private void SetNameFromInstance( Object o )
        {
            _loggerName = ShortTypeName( o );
        }

        private string Prefix()
        {
            // Example: name Foo and a creator returning "req 7" give "Foo req 7 - "; without a
            // creator the prefix is "Foo - ".
            StringBuilder sb = new StringBuilder();
            sb.Append( _loggerName );

            if (null != _creator)
            {
                try
                {
                    //call the creator factory method and insert the output if it is not null/empty string
                    String s = _creator();
                    if (!String.IsNullOrEmpty( s ))
                    {
                        sb.Append( ' ' );
                        sb.Append( s );
                    }
                }
                catch (Exception)
                {
                    // this should not happen unless the creator fails, in which case do not log that piece
                }
            }

            // the hyphen provides visual control over where columns start and whether there is a prefix or not
            sb.Append( " - " );

            return sb.ToString();
        }

        /// <summary>
        /// Null when a constructor without a creator was used.
        /// </summary>
        private PrefixCreator _creator;
        /// <summary>
        /// Appending a null name adds nothing, so the prefix would then start directly with the
        /// creator text or " - ".
        /// </summary>
        private String _loggerName;
        private ILogger _logger;
    }
}
