/*
 * Declares the Step option, with default False, through attributes only; its Execute does nothing.
 */
using Alvovio.CCS.Common.CLI.Attributes;
using Alvovio.CCS.Common.CommandLine;

namespace Alvovio.CCS.Common.CLI.Commands
{
    [Command("Step")]
    [CommandType(CommandType.OptionalOption)]
    [DefaultValue("False")]
    public class StepOption : ICLICommand
    {
        public Alvovio.CCS.Common.CommandLine.CommandLine CmdLine { get; set; }

        public void Execute()
        {
        }
    }
}
