/*
 * Adds logging overloads to ILogger that take their arguments as a delegate; each one checks
 * logger.Enabled and only then calls the delegate and the matching ILogger method.
 */
using Alvovio.Logging;
using System;
using System.Linq;


namespace Alvovio.CCS.Common.Logging
{
    /// <summary>
    /// The argument array is built only when the logger is enabled, which avoids formatting costs
    /// for disabled logging.
    /// </summary>
    public static class ILoggerExtensions
    {
        public static void Error (this ILogger logger, Exception e, string format, Func<object[]> args)
        {
            // The format goes in front of the delegate's values in one array, so format "x {0}"
            // with arguments [5] is passed on as ["x {0}", 5].
            if(logger.Enabled) logger.Error(e, new object[] { format }.Concat(args()).ToArray());
        }

        public static void Error (this ILogger logger, string format, Func<object[]> args)
        {
            if(logger.Enabled) logger.Error(format, args());
        }

        public static void Warning (this ILogger logger, string format, Func<object[]> args)
        {
            if(logger.Enabled) logger.Warning(format, args());
        }

        public static void Message (this ILogger logger, string format, Func<object[]> args)
        {
            if(logger.Enabled) logger.Message(format, args());
        }

        public static void Verbose (this ILogger logger, string format, Func<object[]> args)
        {
            if(logger.Enabled) logger.Verbose(format, args());
        }
    }
}
