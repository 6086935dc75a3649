/*
 * Echoes log messages to the CLI's output. Creating an instance subscribes to LogSingleton's write
 * event, and Dispose unsubscribes. CLI.Execute creates one after parsing and disposes it in its
 * finally block, so only messages logged in between are shown.
 */
using System;
using System.Linq;
using System.Text;
using Alvovio.Logging;
using Alvovio.CCS.Common.Text;

namespace Alvovio.CCS.Common.CLI
{
    public class Logger : IDisposable
    {
        public Logger()
        {
            Alvovio.Logging.LogSingleton.Instance.OnLogWriteEvent += new OnLogWriteHandler(Instance_OnLogWriteEvent);
        }
        public void Dispose()
        {
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in the constructor.
            Alvovio.Logging.LogSingleton.Instance.OnLogWriteEvent -= new OnLogWriteHandler(Instance_OnLogWriteEvent);
        }


#pragma warning disable CS0169, IDE0060
        /// <summary>
        /// Null events and null messages are dropped before any formatting.
        /// </summary>
        private void Instance_OnLogWriteEvent(object sender, ILogMessage ea)
        {
            if (null == ea)
            {
                return;
            }
            if (null == ea.Message)
            {
                return;
            }

            StringBuilder text = new StringBuilder();
            // append the message text, this may be a lie if we have a single word message that is greater
            //   than the width of the console.
            switch (ea.MessageType)
            {
                case LogMessageLevels.Warning:
                    text.Append("Warning: ");
                    break;

                case LogMessageLevels.VerboseSummary:
                case LogMessageLevels.Verbose:
                case LogMessageLevels.VerboseData:
                    // All verbose levels are returned early and never reach the console.
                    return;
                default:
                    break;
            }
            text.Append(ea.Message);
            // The indent is two columns per level, so IndentLevel 3 gives 6. Text is wrapped to
            // the console buffer width.
            CLI.Instance.Output.WriteLine(TextHelper.FormatTextForConsole(text.ToString(), System.Console.BufferWidth, ea.IndentLevel * 2));
        }
#pragma warning restore CS0169, IDE0060
    }
}
