/*
 * Sets the current thread's culture and UI culture from the Culture option, whose default is
 * en-US.
 */
using System.Globalization;
using System.Threading;
using Alvovio.CCS.Common.CLI.Attributes;

namespace Alvovio.CCS.Common.CLI.Commands
{
    [Command("Culture")]
    [CommandType(CommandType.OptionalOption)]
    [DefaultValue("en-US")]
    [Order(2)]
    public class CultureOption : ICLICommand
    {
        /// <summary>
        /// Has no initial value, so it must be assigned before Execute reads the option through it.
        /// </summary>
        public Alvovio.CCS.Common.CommandLine.CommandLine CmdLine { get; set; }

        public void Execute()
        {
            string culture = CmdLine["culture"].Value;

            // CreateSpecificCulture turns a neutral name into a specific culture; for example,
            // 'fr' gives fr-FR.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(culture);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(culture);
        }
    }
}
