namespace Alvovio.Logging
{
    /// <summary>
    /// Defines log message type.
    /// </summary>
    public enum LogMessageLevels
    {
        /// <summary>
        /// Detailed data below the verbose level.
        /// </summary>
        VerboseData = -2,

        /// <summary>
        /// Verbose summary, below the verbose level.
        /// </summary>
        VerboseSummary = -1,

        /// <summary>
        /// Verbose type of message.
        /// </summary>
        Verbose = 0,

        /// <summary>
        /// Informational type of message.
        /// </summary>
        Information = 1,

        /// <summary>
        /// Warning type of message.
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Error type of message.
        /// </summary>
        Error = 3,

        /// <summary>
        /// Critical type of message.
        /// </summary>
        Critical = 4,

        /// <summary>
        /// None type of message.
        /// </summary>
        None = 5
    }

}
