/*
 * Builds the Help command's text in one StringBuilder and writes it with a single
 * CLI.Instance.WriteLine at the end of Execute. Execute picks one mode from the command-line keys.
 * Options lists the global options, Commands lists the commands, and All renders full help for
 * every command. Otherwise, the first command named on the command line gets full help, and if
 * none is named the short usage text is shown. Full help for a command is built from the
 * attributes on its class. Most displayed text passes through ReplaceVariables, and it is wrapped
 * with TextHelper.FormatTextForConsole using ConsoleWidth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvovio.CCS.Common.CLI.Attributes;
using Alvovio.CCS.Common.CommandLine;
using Alvovio.CCS.Common.Exceptions;
using Alvovio.CCS.Common.Reflection;
using Alvovio.CCS.Common.Text;
using Alvovio.Logging;

namespace Alvovio.CCS.Common.CLI.Commands
{
    /// <summary>
    /// Registers Help as a Normal command; the Summary below is the text shown for it in the
    /// commands list.
    /// </summary>
    [Command("Help")]
    [CommandType(CommandType.Normal)]
    [Summary(@"Displays help information")]
    public class HelpCommand : ICLICommand
    {
        /// <summary>
        /// Starts as the shared CommandLine.Instance; the mode keys and the requested command name
        /// are read through CmdLine.
        /// </summary>
        CommandLine.CommandLine _CommandLine = CommandLine.CommandLine.Instance;
        /// <summary>
        /// Collects all output. It is only ever appended to, so a second Execute on the same
        /// instance repeats the earlier text.
        /// </summary>
        StringBuilder _HelpText = new StringBuilder();

        /// <summary>
        /// Read once when the type is initialised; later console resizes do not change the wrapping
        /// width. Output redirected to a file or pipe has no buffer, and 0 makes the text helper
        /// use its default width.
        /// </summary>
        private static int ConsoleWidth = Console.IsOutputRedirected ? 0 : Console.BufferWidth;

        public Alvovio.CCS.Common.CommandLine.CommandLine CmdLine
        {
            get { return _CommandLine; }
            set { _CommandLine = value; }
        }

        public StringBuilder HelpText
        {
            get { return _HelpText; }
            set { _HelpText = value; }
        }


        /// <summary>
        /// Builds the four usage lines in a local builder, so the placeholder is replaced in one
        /// pass before the text is appended.
        /// </summary>
        private void GenerateBasicHelp()
        {
            StringBuilder helpText = new StringBuilder();

            helpText.AppendLine();

            helpText.AppendLine(@"%ProcessName% is CCS's command-line management tool.  Try:");
            helpText.AppendLine();
            helpText.AppendLine(@"   %ProcessName% help options            List all global options");
            helpText.AppendLine(@"   %ProcessName% help commands           List all commands");
            helpText.AppendLine(@"   %ProcessName% help [command]          Complete help on a single command");
            helpText.AppendLine(@"   %ProcessName% help all                Complete help on all commands");

            this.HelpText.AppendLine(ReplaceVariables(helpText.ToString()));
        }

        /// <summary>
        /// Lists the global options, each as /Name with its summary.
        /// </summary>
        private void GenerateOptionsHelp()
        {
            // Copied into a new List because GenerateSummaryList takes a List and walks it with
            // List.ForEach.
            GenerateSummaryList("%ProcessName% global options:", "/", new List<ICLICommandInfo>(CLI.Instance.Options));
        }

        /// <summary>
        /// Lists commands with no prefix, in the order GetSortedCommands(false) returns them; the
        /// other modes pass true.
        /// </summary>
        private void GenerateCommandsHelp()
        {
            GenerateSummaryList("%ProcessName% commands:", "", CLI.Instance.GetSortedCommands(false));
        }

        /// <summary>
        /// Writes the heading, then one line per entry: three spaces, the prefix and name padded to
        /// the widest entry, two spaces, and the summary. An empty list prints only a blank line
        /// and the heading.
        /// </summary>
        private void GenerateSummaryList(string heading, string prefix, List<ICLICommandInfo> sortedCommands)
        {
            this.HelpText.AppendLine();
            this.HelpText.AppendLine(ReplaceVariables(heading));

            // Width of the widest prefix plus name. For options Debug (5) and NoBanner (8) with
            // prefix '/', the width is 9. Debug then gets 9 - 1 - 5 = 3 pad spaces, and both
            // summaries start in the same column.
            int maxCommandWidth = 0;
            sortedCommands.ForEach(command => maxCommandWidth = Math.Max(maxCommandWidth, prefix.Length + command.Name.Length));

            sortedCommands.ForEach(command =>
            {
                // The command object is fetched only to read the SummaryAttribute on its runtime
                // type.
                var commandObject = command.GetCommandObject();
                HelpText.AppendFormat("   {0}{1}{2}  ", prefix, command.Name, new String(' ', (maxCommandWidth - prefix.Length - command.Name.Length)));

                var sumAttr = AttributeHelper.GetAttribute<SummaryAttribute>(commandObject.GetType());

                // An entry without a SummaryAttribute ends right after its padding.
                // maxCommandWidth + 5 (three leading spaces, the padded name, two spaces) is the
                // column where the summary starts, and it is passed as the indent.
                if (sumAttr != null)
                    HelpText.Append(TextHelper.FormatTextForConsole(ReplaceVariables(sumAttr.Summary), ConsoleWidth, maxCommandWidth + 5, 1, 0).TrimStart());

                HelpText.AppendLine();
            });
        }

        /// <summary>
        /// Replaces the single placeholder %ProcessName% with the running process name.
        /// string.Replace is ordinal and case-sensitive, so a spelling such as %processname% is
        /// left unchanged.
        /// </summary>
        static string ReplaceVariables(string text)
        {
            text = text.Replace("%ProcessName%", CLI.Instance.AppInfo.ProcessName);
            return text;
        }

        /// <summary>
        /// Renders full help for one command from the attributes on its runtime type. The output is
        /// a title with the summary, a syntax line, the description, each option with its examples,
        /// usage examples, and related commands.
        /// </summary>
        private void GenerateCommandHelp(ICLICommand commandObject)
        {
            // Missing summary and description attributes are replaced with empty ones; a missing
            // CommandAttribute is handled below.
            CommandAttribute cmdAttr = AttributeHelper.GetAttribute<CommandAttribute>(commandObject.GetType());
            SummaryAttribute sumAttr = AttributeHelper.GetAttribute<SummaryAttribute>(commandObject.GetType()) ?? new SummaryAttribute("");
            DescriptionAttribute descAttr = AttributeHelper.GetAttribute<DescriptionAttribute>(commandObject.GetType()) ?? new DescriptionAttribute("");

            // Required options are added to optionList before optional ones, so both the syntax
            // line and the option details show required options first.
            var requiredOptions = new List<RequiredOptionAttribute>(AttributeHelper.GetAttributes<RequiredOptionAttribute>(commandObject.GetType()));
            var optionalOptions = new List<OptionalOptionAttribute>(AttributeHelper.GetAttributes<OptionalOptionAttribute>(commandObject.GetType()));
            var examples = new List<ExampleAttribute>(AttributeHelper.GetAttributes<ExampleAttribute>(commandObject.GetType()));
            var relatedCommandList = new List<RelatedCommandAttribute>(AttributeHelper.GetAttributes<RelatedCommandAttribute>(commandObject.GetType()));

            List<BaseOptionAttribute> optionList = new List<BaseOptionAttribute>();

            foreach (var ro in requiredOptions)
            {
                optionList.Add(ro);
            }

            foreach (var oo in optionalOptions)
            {
                optionList.Add(oo);
            }

            // A class without CommandAttribute is named as the CLI names it.
            if (cmdAttr == null)
            {
                cmdAttr = new CommandAttribute(new CommandInfo(commandObject.GetType().AssemblyQualifiedName).Name);
            }

            // The ?? guards cover attributes that were built with null text.
            string command = ReplaceVariables(cmdAttr.Command ?? "");
            string commandSummary = ReplaceVariables(sumAttr.Summary ?? "");
            string commandDescription = ReplaceVariables(descAttr.Description ?? "");

            HelpText.AppendLine();
            HelpText.Append(command);

            // Summary
            if (sumAttr != null && commandSummary.Length > 0)
            {
                // The separator ' -- ' is 4 characters, hence the indent command.Length + 4 below;
                // for Batch that indent is 9.
                HelpText.Append(" -- ");
                HelpText.Append(TextHelper.FormatTextForConsole(commandSummary, ConsoleWidth, command.Length + 4, 1, 0).TrimStart());
            }

            HelpText.AppendLine();
            HelpText.AppendLine();

            // Command syntax
            string syntaxLabel = String.Format("   Syntax: {1} {0} ", command, CLI.Instance.AppInfo.ProcessName);
            // The label puts the process name before the command. For example, '   Syntax: tool
            // Batch ' is 22 characters long, and that length is the indent passed for the option
            // text.
            HelpText.AppendFormat(syntaxLabel);
            int maxOptionWidth = 0;
            StringBuilder syntaxBuilder = new StringBuilder();
            foreach (var option in optionList)
            {
                // maxOptionWidth tracks the longest '/Option=Hint'; Batch's '/File=[batch file]'
                // gives 18. Optional options are wrapped in brackets, required ones are not.
                var optionText = String.Format("/{0}={1}", option.Option, option.ValueHint);
                maxOptionWidth = Math.Max(maxOptionWidth, optionText.Length);
                if (option is OptionalOptionAttribute)
                {
                    syntaxBuilder.AppendFormat(" [{0}]", optionText);
                }
                else
                {
                    syntaxBuilder.AppendFormat(" {0}", optionText);
                }
            }

            HelpText.AppendLine(TextHelper.FormatTextForConsole(syntaxBuilder.ToString(), ConsoleWidth, syntaxLabel.Length, 1, 0).TrimStart());
            HelpText.AppendLine();

            // Command description
            if (descAttr != null)
            {
                // Runs even when the class has no DescriptionAttribute, because descAttr was
                // defaulted to an empty one; in that case only blank lines result.
                HelpText.AppendLine(TextHelper.FormatTextForConsole(commandDescription, ConsoleWidth, 3, 1, 0));
                HelpText.AppendLine();
            }

            // Command options
            if (optionList != null & optionList.Count > 0)
            {
                foreach (var option in optionList)
                {
                    // Option descriptions start at column maxOptionWidth + 5: three leading
                    // spaces, the option text padded to maxOptionWidth, then two spaces.
                    var indent = maxOptionWidth + 5;
                    var optionText = String.Format("   /{0}={1}", option.Option, option.ValueHint);
                    HelpText.Append(optionText);
                    // With maxOptionWidth 18, '   /File=[batch file]' (21 characters) gets 18 - 18
                    // + 2 = 2 spaces, which puts the description at column 23.
                    HelpText.Append(' ', ((maxOptionWidth - (optionText.Length - 3)) + 2));  // We align options text in case the options flow over more than one line
                    HelpText.AppendLine(TextHelper.FormatTextForConsole(ReplaceVariables(option.Description), ConsoleWidth, indent, 1, 0).TrimStart());
                    HelpText.AppendLine();

                    // The 'Examples of' label is written for every option, even one with no
                    // examples; each example is indented three columns further.
                    HelpText.AppendLine(TextHelper.FormatTextForConsole(String.Format("Examples of /{0}:", option.Option), ConsoleWidth, indent, 1, 0));
                    foreach (var optionExample in option.Examples)
                    {
                        HelpText.AppendLine(TextHelper.FormatTextForConsole(ReplaceVariables(optionExample), ConsoleWidth, indent + 3, 1, 0));
                    }

                    HelpText.AppendLine();
                }
            }

            // Examples if provided
            if (examples != null && examples.Count > 0)
            {
                HelpText.AppendFormat("   Usage examples of {0}:", command);
                HelpText.AppendLine();
                HelpText.AppendLine();

                foreach (var example in examples)
                {
                    // Each usage example prints its comment at indent 6, then the example text at
                    // indent 12.
                    HelpText.AppendLine(TextHelper.FormatTextForConsole(ReplaceVariables(example.Comment), ConsoleWidth, 6, 1, 0));
                    HelpText.AppendLine();
                    HelpText.AppendLine(TextHelper.FormatTextForConsole(ReplaceVariables(example.Example), ConsoleWidth, 12, 1, -3));
                    HelpText.AppendLine();
                }
            }

            // Related commands
            if (relatedCommandList != null && relatedCommandList.Count > 0)
            {
                HelpText.AppendLine("   Related Commands:");
                HelpText.AppendLine();

                StringBuilder relatedCommands = new StringBuilder();
                // Joins the related command names with ', ', adding the separator only before the
                // second and later names, then wraps the result at indent 6.
                foreach (var relatedCommand in relatedCommandList)
                {
                    if (relatedCommands.Length > 0)
                    {
                        relatedCommands.Append(", ");
                    }

                    relatedCommands.Append(relatedCommand.Command);
                }

                HelpText.AppendLine(TextHelper.FormatTextForConsole((ReplaceVariables(relatedCommands.ToString())), ConsoleWidth, 6, 1, 0));
                HelpText.AppendLine();
            }



            HelpText.AppendLine();
        }


        /// <summary>
        /// Scans commands in GetSortedCommands(true) order and takes the first whose name is a
        /// CmdLine key with a value that BooleanString.StringToBool reads as true. If several
        /// commands are named, only the earliest in that order gets help. When none match, it
        /// returns false and commandObject stays null.
        /// </summary>
        private bool GetSpecificHelpCommandFromCommandLine(out ICLICommand commandObject)
        {
            commandObject = null;
            var commandList = CLI.Instance.GetSortedCommands(true);
            foreach (var command in commandList)
            {
                if (CmdLine.ContainsKey(command.Name) && BooleanString.StringToBool(CmdLine[command.Name].Value))
                {
                    commandObject = command.GetCommandObject();
                    break;
                }
            }

            return (commandObject != null);
        }

        /// <summary>
        /// Appends full help for every command to the same HelpText, in GetSortedCommands(true)
        /// order.
        /// </summary>
        private void GenerateCommandHelpForAllCommands()
        {
            var commandList = CLI.Instance.GetSortedCommands(true);
            commandList.ForEach(command =>
            {
                var commandObject = command.GetCommandObject();
                GenerateCommandHelp(commandObject);
            });
        }


        #region ICLICommand Members

        /// <summary>
        /// The mode keys are checked in a fixed order: Options, then Commands, then All. Only a
        /// key's presence matters, not its value, so with both Options and All present only the
        /// options list is produced.
        /// </summary>
        public void Execute()
        {
            if (CmdLine.ContainsKey("Options"))
            {
                GenerateOptionsHelp();
            }
            else if (CmdLine.ContainsKey("Commands"))
            {
                GenerateCommandsHelp();
            }
            else if (CmdLine.ContainsKey("All"))
            {
                GenerateCommandHelpForAllCommands();
            }
            else
            {
                ICLICommand commandObject;
                if (GetSpecificHelpCommandFromCommandLine(out commandObject))
                    GenerateCommandHelp(commandObject);
                else
                    GenerateBasicHelp();
            }

            // Everything built above is written in this one call.
            CLI.Instance.WriteLine(this.HelpText.ToString());
        }


        #endregion
    }
}
