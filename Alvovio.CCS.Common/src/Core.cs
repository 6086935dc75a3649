using System;
using System.Reflection;
using Alvovio.Logging;

namespace Alvovio.CCS.Common
{
    /// <summary>
    /// Disposal helpers.
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Clears the reference, then disposes the object. A failure is logged, and rethrown only
        /// when allowThrow is set.
        /// </summary>
        public static void Dispose<T>(ref T obj, ILogger logger, string context, bool allowThrow = false)
            where T : class, IDisposable
        {
            T toDispose = obj;
            obj = null;
            if (toDispose == null)
            {
                return;
            }

            try
            {
                toDispose.Dispose();
            }
            catch (Exception e)
            {
                logger.Error("{0}: disposal failed: {1}", context, CoreUtilities.SkipTargetInvocationException(e).Message);
                if (allowThrow)
                {
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Exception helpers.
    /// </summary>
    public static class CoreUtilities
    {
        /// <summary>
        /// Unwraps nested TargetInvocationException layers, such as those from DynamicInvoke, and
        /// returns the innermost cause.
        /// </summary>
        public static Exception SkipTargetInvocationException(Exception e)
        {
            Exception ex = e;
            while (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }
    }
}
