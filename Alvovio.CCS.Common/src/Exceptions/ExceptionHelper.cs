/*
 * Walks an exception chain: one helper joins its distinct messages into text, and the other logs
 * only the innermost exception.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Alvovio.Logging;

namespace Alvovio.CCS.Common.Exceptions {
    public static class ExceptionHelper {
        public static string GetReasonMessage(Exception ex) {
            List<string> messages = new List<string>();
            while (ex != null) {
                // Repeated messages are kept once: Load failed wrapping Load failed wrapping File
                // missing gives two lines, > Load failed and > File missing.
                if (!messages.Contains(ex.Message))
                    messages.Add(ex.Message);

                ex = ex.InnerException;
            }
            StringBuilder reason = new StringBuilder();
            foreach (string message in messages) {
                reason.Append("> ");
                reason.AppendLine(message);
            }

            return reason.ToString();
        }

        public static void LogException(ILogger logger, Exception ex, string format, params object[] args) {
            if (!logger.Enabled)
                return;
            // The caller's format is used only when the first exception has no inner one;
            // otherwise the logged message names the type of the wrapping exception.
            if (ex.InnerException == null)
                logger.Error(ex, string.Format(format, args));
            else
                LogException(logger, ex.InnerException, "InnerException of {0}", ex.GetType());
        }
    }
}
