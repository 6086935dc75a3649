/*
 * A factory that builds log messages from a level, category and arguments.
 */
using System;

namespace Alvovio.Logging
{
    public interface ILogMessageFactory
    {
        Type KeyType
        {
            get;
        }

        ILogMessage New( LogMessageLevels type, ILogMessageCategory category, params Object[] args );
    }
}
