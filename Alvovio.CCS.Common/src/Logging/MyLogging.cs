/*
 * Gives this library's code one shared logger, fetched from the logging singleton under the
 * "CCS.Common" category on each access.
 */
using Scm = Alvovio.Logging;
using Sci = Alvovio.CCS.Common.IO;

namespace Alvovio.CCS.Common.Logging
{
    internal sealed class MyLogging
    {
        internal const string Category = "CCS.Common";

        internal static Scm.ILogger Log
        {
            get
            {
                return Scm.LogSingleton.Instance[Category];
            }
        }
    }
}
