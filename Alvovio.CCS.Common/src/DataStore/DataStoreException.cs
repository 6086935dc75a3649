namespace Alvovio.CCS.Common.DataStore
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception occuring within a datastore.
    /// </summary>
    [Serializable]
    public class DataStoreException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public DataStoreException()
            : base()
        {
        }

        /// <summary>
        /// Constructor with message.
        /// </summary>
        /// <param name="message">Informational text about the exception.</param>
        public DataStoreException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor takes message and an inner exception that led to this exception.
        /// </summary>
        /// <param name="message">Informational text about the exception.</param>
        /// <param name="innerException">Inner exception that led to this exception.</param>
        public DataStoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// <see cref="ISerializable"/> constructor.
        /// </summary>
        protected DataStoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
