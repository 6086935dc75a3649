/*
 * Exception for component load and initialization failures, with message, inner-exception and
 * serialization constructors.
 */
namespace Alvovio.CCS.Common.ComponentInitialization
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ComponentInitializationException : Exception
    {
        public ComponentInitializationException() { }
        public ComponentInitializationException(string message) : base(message) { }

        public ComponentInitializationException(string message, Exception inner)
            : base(message, inner) { }

        /// <summary>
        /// Used when a serialized instance of this exception is rebuilt.
        /// </summary>
        protected ComponentInitializationException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
