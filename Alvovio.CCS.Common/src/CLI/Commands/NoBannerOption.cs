using System;
using Alvovio.CCS.Common.CLI.Attributes;
using Alvovio.CCS.Common.CommandLine;
using Alvovio.Logging;

namespace Alvovio.CCS.Common.CLI.Commands
{
    [Command("NoBanner")]
    [CommandType(CommandType.OptionalOption)]
    [Alias("nb")]
    [Alias("nologo")]
    [Alias("nl")]
    [DefaultValue("false")]
    public class NoBannerOption : ICLICommand
    {
        public Alvovio.CCS.Common.CommandLine.CommandLine CmdLine { get; set; }

        public void Execute()
        {
            // Reads CommandLine.Instance under the lowercase key nobanner rather than using
            // CmdLine.
            if (BooleanString.StringToBool(CommandLine.CommandLine.Instance["nobanner"].Value))
            {
                // Do nothing.  We don't display a banner
            }
            else
            {
                string banner = string.Format("{0} {1}", CLI.Instance.AppInfo.Title, CLI.Instance.AppInfo.Version);
                CLI.Instance.WriteLine();
                CLI.Instance.WriteLine(banner);
                // The underline matches the banner's length; for example, 'Tool 1.0' gets 8
                // dashes.
                CLI.Instance.WriteLine(new string('-', banner.Length));
                CLI.Instance.WriteLine(CLI.Instance.AppInfo.Copyright);
                CLI.Instance.WriteLine();
            }
        }
    }
}
