/*
 * Signals that a command name could not be matched. CLI.GetCommandName throws it when no command
 * fits, keeping the lookup's failure as the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Alvovio.CCS.Common.CLI.Exceptions
{
    [Serializable]
    public class CommandNotFoundException : Exception
    {
        public CommandNotFoundException()
        { }

        public CommandNotFoundException(string message)
            : base(message)
        { }

        public CommandNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// The [Serializable] mark needs this constructor so a serialized exception can be rebuilt.
        /// </summary>
        protected CommandNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
