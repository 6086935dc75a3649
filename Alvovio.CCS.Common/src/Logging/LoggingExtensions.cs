/*
 * Logs a block of text at verbose level between START and END banner lines that carry the block
 * name.
 */
using Alvovio.Logging;


namespace Alvovio.CCS.Common.Logging
{
    public static class LoggingExtensions
    {
        public static void
        VerboseTextBlock (this ILogger logger, string blockName, string text)
        {
            logger.Verbose(@"
============== START: {0} ===============
{1}
============== END: {0} ===============", blockName, text);
        }

    }
}
