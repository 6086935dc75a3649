/*
 * Replaces CLI.Instance.Output with a NullWriter when the Silent option is present and true,
 * unless the run is a help request.
 */
using System;
using Alvovio.CCS.Common.CLI.Attributes;
using Alvovio.CCS.Common.CommandLine;
using Alvovio.Logging;

namespace Alvovio.CCS.Common.CLI.Commands
{
    [Command("Silent")]
    [CommandType(CommandType.OptionalOption)]
    [Alias("s")]
    [Alias("quiet")]
    [DefaultValue("False")]
    [Order(1)]
    public class SilentOption : ICLICommand
    {
        public Alvovio.CCS.Common.CommandLine.CommandLine CmdLine { get; set; }

        public void Execute()
        {
            // A run counts as help either when the Command value equals 'Help' ignoring case, or
            // when a Help key is present.
            bool isHelp = StringComparer.InvariantCultureIgnoreCase.Compare(CommandLine.CommandLine.Instance["Command"].Value, "Help") == 0 ||
                          CommandLine.CommandLine.Instance.ContainsKey("Help");

            // ContainsKey is checked first, so a missing Silent key is never indexed.
            if (CommandLine.CommandLine.Instance.ContainsKey("Silent") && BooleanString.StringToBool(CommandLine.CommandLine.Instance["Silent"].Value) && !isHelp)
            {
                // Silence console output unless we are trying to display "help"
                CLI.Instance.Output = new NullWriter();
            }
        }
    }
}
