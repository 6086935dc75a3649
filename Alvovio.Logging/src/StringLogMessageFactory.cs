/*
 * Builds messages whose first argument is a string: that string is the format and the remaining
 * arguments fill it, so ("{0} rows", 4) gives "4 rows". With no arguments the message text is
 * empty.
 */
using System.Collections;

namespace Alvovio.Logging
{
    public class StringLogMessageFactory : ILogMessageFactory
    {
        public System.Type KeyType
        {

            get { return typeof(string); }
        }

        public ILogMessage New(LogMessageLevels type, ILogMessageCategory category, params object[] args)
        {
            if (args.Length != 0)
            {
                var remainder = new ArrayList(args);
                remainder.RemoveAt(0);
                return new LogMessage(type, category, args[0] as string, remainder.ToArray());
            }

            return new LogMessage(type, category);
        }
    }
}
