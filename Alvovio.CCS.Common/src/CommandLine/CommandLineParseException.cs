/*
 * Exception thrown when CommandLine.Parse cannot read an argument; it keeps that argument and the
 * full argument list for the caller.
 */
using System;
using System.Runtime.Serialization;

namespace Alvovio.CCS.Common.CommandLine {
    [Serializable]
    public class CommandLineParseException : Exception
    {
        string[] _Args;
        string _Argument;

        public CommandLineParseException() : base() {}

        /// <summary>
        /// Only this constructor fills Args and Argument; the others, including the serialization
        /// one, leave both null.
        /// </summary>
        public CommandLineParseException(string message, string argument, string[] args, Exception innerException)
            : base(message, innerException) {
            _Args = args;
            _Argument = argument;
        }

        public CommandLineParseException(string message) : base(message) {}

        public CommandLineParseException(string message, Exception innerException)
            : base(message, innerException) {}

        protected CommandLineParseException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        public string[] Args { get { return _Args; } }

        public string Argument { get { return _Argument; } }
    }
}
