/*
 * When the Debug option is present and true, prints the process id and waits for a key, so a
 * debugger can be attached before the run continues.
 */
using System;
using System.Diagnostics;
using Alvovio.CCS.Common.CLI.Attributes;
using Alvovio.CCS.Common.CommandLine;
using Alvovio.Logging;

namespace Alvovio.CCS.Common.CLI.Commands
{
    [Command("Debug")]
    [Order(0)]
    [CommandType(CommandType.OptionalOption)]
    [DefaultValue("False")]
    public class DebugOption : ICLICommand
    {
        public CommandLine.CommandLine CmdLine { get; set; }

        /// <summary>
        /// Reads CommandLine.Instance, not CmdLine. ContainsKey is checked first, so a missing
        /// Debug key yields false without being indexed.
        /// </summary>
        public void Execute()
        {
            // we should break if we are explicitly told to
            bool doBreak = CommandLine.CommandLine.Instance.ContainsKey("Debug") &&
                           BooleanString.StringToBool(CommandLine.CommandLine.Instance["Debug"].Value);

            if (doBreak)
            {
                Console.WriteLine("Attach debugger to process: {0}\r\nPress any key when breakpoints are set and you are ready to continue.", Process.GetCurrentProcess().Id);
                // Waits for one key press and does not echo it.
                Console.ReadKey(true);
            }
        }
    }
}
