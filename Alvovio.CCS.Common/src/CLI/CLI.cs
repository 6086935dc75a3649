using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Alvovio.CCS.Common.CLI.Exceptions;
using Alvovio.CCS.Common.CommandLine;
using Alvovio.CCS.Common.Logging;
using Alvovio.Core;
using Alvovio.Logging;

namespace Alvovio.CCS.Common.CLI
{
    /// <summary>
    /// Used to make commands with command line options.
    /// </summary>
    public class CLI
    {
        /// <summary>
        /// Used to gather info about your app
        /// </summary>
        private CLIAppInfo _AppInfo = new CLIAppInfo();
        /// <summary>
        /// Process the app's commmand. All error handling is here so the app has only to call Execute().
        /// Everything else should not throw
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public int Execute(string[] args)
        {
            // Exit code: 0 on success, 1 when any step throws; every failure is caught and
            // reported here rather than escaping to the host.
            int retval = 0;
            Logger log = null;
            try
            {
                SuiteHelper.Utility.SetLoggingSuiteVersion();
                ParseCommandLine(args);

                // Help can be asked for either as the command value or as a -Help option; in both
                // cases the prolog and epilog commands are skipped.
                bool displayHelp = StringComparer.InvariantCultureIgnoreCase.Compare(CommandLine.CommandLine.Instance["Command"].Value, "Help") == 0 || CommandLine.CommandLine.Instance.ContainsKey("Help");

                Step();

                // The logger subscribes to log events only from here on, so anything logged during
                // parsing is not echoed to the console by it.
                log = new Logger();

                if (!displayHelp)
                {
                    // allow commands which needs to be executed first e.g. Logging
                    foreach (ICLICommandInfo ci in PrologCommands)
                    {
                        Step();
                        ProcessCommand(ci, CommandLine.CommandLine.Instance);
                    }
                }

                // The main command runs even in help mode, since GetCommandName maps help mode to
                // the Help command.
                Step();
                // execute the command, which will spew out lots of stuff...
                ProcessCommand();

                Step();
                if (!displayHelp)
                {
                    // allow commands which needs to be executed last e.g. Copy OvalDefinition file
                    foreach (ICLICommandInfo ci in EpilogCommands)
                    {
                        Step();
                        ProcessCommand(ci, CommandLine.CommandLine.Instance);
                    }
                }

                Step();
            }
            catch (Exception ex)
            {
                // DisplayError also reads the parsed parameters, so an exception thrown during
                // parsing shows whatever the parser had collected so far.
                DisplayError(ex);
                retval = 1;
            }
            finally
            {
                // Flushing comes before the writers are cleared and the logger is unsubscribed, so
                // buffered messages are still written out.
                LogSingleton.Instance.Flush();
                LogSingleton.Instance.ClearLogWriters(false);
                if (null != log)
                {
                    log.Dispose();
                    log = null;
                }
            }
            return retval;
        }

        /// <summary>
        /// Runs only when a Step option was parsed and reads as true; ReadKey(true) keeps the key
        /// press from being echoed.
        /// </summary>
        private void Step()
        {
            // pause the console when step mode is enabled
            if(CommandLine.CommandLine.Instance.ContainsKey("Step")
                && BooleanString.StringToBool(CommandLine.CommandLine.Instance["Step"].Value))
            {
                String message = "Step Mode: Press any key to continue...";
                System.Console.Write(message);
                System.Console.ReadKey(true);
                // Overwrites the prompt with spaces and returns the cursor, so the next output
                // starts on a clean line.
                System.Console.CursorLeft = 0;
                System.Console.Write(new string(' ', message.Length));
                System.Console.CursorLeft = 0;
            }
        }

        /// <summary>
        /// Used to gather info about your app
        /// </summary>
        public CLIAppInfo AppInfo
        {
            get
            {
                return _AppInfo;
            }
        }
        /// <summary>
        /// The TextWriter output is written to, the console by default.
        /// </summary>
        private TextWriter _Output = System.Console.Out;
        /// <summary>
        /// The TextWriter output is written to.
        /// </summary>
        public TextWriter Output
        {
            get
            {
                return _Output;
            }
            set
            {
                _Output = value;
            }
        }
        /// <summary>
        /// Write a string to the output stream and append the line terminator
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void WriteLine(String format, params object[] args)
        {
            string text = FormatText(format, args);
            // A pending partial line from Write is completed and sent as one line, then cleared so
            // the next WriteLine starts fresh.
            if (null != line)
            {
                // flush the partial line
                line.Append(text);
                Output.WriteLine(line.ToString());
                line = null;
            }
            else
            {
                Output.WriteLine(text);
            }
        }
        /// <summary>
        /// Write a blank line to the output stream.
        /// </summary>
        public void WriteLine()
        {
            WriteLine("");
        }
        /// <summary>
        /// Starts non-null, so a WriteLine before any Write goes through the partial-line branch
        /// and emits the line on its own.
        /// </summary>
        StringBuilder line = new StringBuilder();
        /// <summary>
        /// Write a partial line to the output stream
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Write(String format, params object[] args)
        {
            // The buffer is null after a WriteLine and is rebuilt on the next Write.
            if (null == line)
            {
                line = new StringBuilder();
            }
            line.Append(FormatText(format, args));
        }

        /// <summary>
        /// Text given without arguments is written as it is, braces included.
        /// </summary>
        static string FormatText(String format, object[] args)
        {
            return (args.Length == 0) ? format : String.Format(format, args);
        }

        /// <summary>
        /// The singleton instance of the CLI
        /// </summary>
        private static CLI _Instance = new CLI();
        /// <summary>
        /// The singleton instance of the CLI
        /// </summary>
        public static CLI Instance
        {
            get
            {
                return _Instance;
            }
        }

        private CLI()
        { }
        /// <summary>
        /// This is simplified it increases in increments of 3
        /// </summary>
        int _Indent = 0;
        /// <summary>
        /// Increase the indent level. This is simplified; it increases in increments of 3
        /// </summary>
        public void Indent()
        {
            _Indent += 3;
        }
        /// <summary>
        /// Decrease the indent level. This is simplified; it decreases in increments of 3
        /// </summary>
        public void Outdent()
        {
            // The indent is clamped at zero, so extra Outdent calls are harmless.
            _Indent -= 3;
            if (_Indent < 0)
            {
                _Indent = 0;
            }
        }

        Logging.LogHelper _Log;
        /// <summary>
        /// Used the gather and report information about what's going on.
        /// This log is tied to the Debug, Simple and Summary log helpers.
        /// </summary>
        public Logging.LogHelper Log
        {
            get
            {
                // Created on first use with AppInfo.Name, so setting Name after the first Log
                // access has no effect on the log.
                if (_Log == null)
                {
                    _Log = new Logging.LogHelper(AppInfo.Name);
                }
                return _Log;
            }
        }

        internal void DisplayError(System.Exception ex)
        {
            // Redirected output has no console buffer; 0 gives the text helper's default width.
            int consoleWidth = Console.IsOutputRedirected ? 0 : Console.BufferWidth;
            WriteLine("Error:");
            WriteLine(Text.TextHelper.FormatTextForConsole(ex.Message, consoleWidth, 3));
            WriteLine();
            WriteLine("Exception:");
            WriteLine(Text.TextHelper.FormatTextForConsole(ex.ToString(), consoleWidth, 3));
            Log.Summary.Error(ex, "An error occurred:");

            // When we have an exception, display the options we've used...
            Log.Debug.Verbose("   Program options in effect:");
            // A parameter name can appear more than once; only its first value is kept, and width
            // is the longest name so the values line up.
            Dictionary<string, string> processed = new Dictionary<string, string>();
            int width = 0;
            // We've probably made a mess of the command line parsing, so process the parameters it has found
            foreach (CommandLineParameter param in CommandLine.CommandLine.Instance.Parameters)
            {
                if (!processed.ContainsKey(param.Name))
                {
                    processed.Add(param.Name, param.Value);
                    width = Math.Max(width, param.Name.Length);
                }
            }
            foreach (string key in processed.Keys)
            {
                Log.Debug.Verbose("      {0}{1} = {2}",
                    key.ToLower(),
                    new string(' ', width - key.Length),
                    Text.TextHelper.FormatTextForConsole(processed[key], consoleWidth, width + 9).Trim()
                    );
            }
            WriteLine();
        }


        /// <summary>
        /// Every access rescans the assemblies through reflection; nothing is cached.
        /// </summary>
        public IEnumerable<ICLICommandInfo> Options
        {
            get
            {
                // so create an ordered list of allowedTypes
                return CommandInfo.FindCommands().Where(
                    (option) =>
                    {
                        return option.IsOption;
                    }).OrderBy((option) =>
                    {
                        return option.Order;
                    });
            }
        }
        public IEnumerable<ICLICommandInfo> Commands
        {
            get
            {
                return CommandsOfType(CommandType.Normal).OrderBy((option) =>
                {
                    return option.Order;
                });
            }
        }
        /// <summary>
        /// A command matches when its type shares flags with the requested type.
        /// </summary>
        static IEnumerable<ICLICommandInfo> CommandsOfType(CommandType types)
        {
            return CommandInfo.FindCommands().Where(
                (option) =>
                {
                    // OR the types of the option and the options to create
                    //   contition to filter the set with...
                    return CSharp.Enum<CommandType>.IsFlagSet(types,
                                                       option.CommandType);
                }).OrderBy((option) =>
                {
                    return option.Order;
                });
        }
        public IEnumerable<ICLICommandInfo> PrologCommands
        {
            get
            {
                return CommandsOfType(CommandType.Prolog).OrderBy((option) =>
                {
                    return option.Order;
                });
            }
        }
        public IEnumerable<ICLICommandInfo> EpilogCommands
        {
            get
            {
                return CommandsOfType(CommandType.Epilog).OrderBy((option) =>
                {
                    return option.Order;
                });
            }
        }

        /// <summary>
        /// Parse the command line and setup properties to be used by the commands
        /// </summary>
        /// <param name="cmdLineStr"></param>
        public void ParseCommandLine(String cmdLineStr)
        {
            ParseCommandLine(CommandLine.CommandLine.Split(cmdLineStr));
        }
        /// <summary>
        /// Parse the command line and setup properties to be used by the commands
        /// </summary>
        /// <param name="args"></param>
        public void ParseCommandLine(String[] args)
        {
            ParseCommandLine(args, CommandLine.CommandLine.Instance);
        }
        public void ParseCommandLine(String[] args, CommandLine.CommandLine commandLine)
        {
            foreach (ICLICommandInfo option in this.Options)
            {
                // Only an exact OptionalOption type gives an optional parameter; any other option
                // type, including combined flags, is treated as required.
                CommandLineParameterType type = option.CommandType == CommandType.OptionalOption ? CommandLineParameterType.Optional : CommandLineParameterType.Required;
                commandLine.AddParameterHint(
                        type,
                        option.Name,
                        option.Aliases,
                        option.DefaultOptionValue
                        );
            }
            // add in the base "command" parameter, don't use built-in DefaultParameter
            commandLine.AddParameterHint(CommandLineParameterType.Optional, "command", new string[] { "cmd", "c" }, "Help");
            commandLine.AddParameterHint(CommandLineParameterType.Optional, "file", new string[] { "f" }, "");
            commandLine.DefaultParameter = "command";
            // have the command line object actually parse the command line, validating against the hints...
            commandLine.Parse(args);

            // Help is left out here, so -Help stays an ordinary option and help mode is detected
            // later.
            List<ICLICommandInfo> commands = Instance.GetSortedCommands(true);

            // A command given as a boolean switch such as -Name true replaces the Command value.
            // SingleOrDefault throws if more than one such switch is set.
            commands.SingleOrDefault(
                        (command) =>
                        {
                            if (commandLine.ContainsKey(command.Name) &&
                                BooleanString.StringToBool(
                                    commandLine[command.Name].Value
                                    )
                                )
                            {
                                CommandLineParameter param = null;
                                if (commandLine.TryGetValue("Command", out param))
                                {
                                    param.Value = command.Name;
                                }
                                else
                                {
                                    commandLine.Add("Command",
                                        new CommandLineParameter(
                                            CommandLineParameterType.Required,
                                            "Command",
                                            "",
                                            command.Name
                                            )
                                        );
                                }
                                return true;
                            }
                            return false;
                        }
                    );

            // have each option process it's command line - it's quite likely that the command (e.g. Help) 
            //   has been specified as a command (-Help) command option

            foreach (ICLICommandInfo option in Options)
            {
                // Each option's command object is run against the parsed line, which lets options
                // such as Help act before any command runs.
                ProcessCommand(option, commandLine);
            }
        }

        /// <summary>
        /// Get a sorted list of the command for display
        /// </summary>
        /// <returns>A sorted list of commands</returns>
        public List<ICLICommandInfo> GetSortedCommands(bool ignoreHelpCommand)
        {
            List<ICLICommandInfo> result = new List<ICLICommandInfo>();
            foreach (ICLICommandInfo ci in Instance.Commands)
            {
                if (ignoreHelpCommand && ci.Name.Equals("Help"))
                {
                    continue;
                }
                result.Add(ci);
            }
            // Sorts by name, using CommandInfo.CompareTo.
            result.Sort();
            return result;
        }

        /// <summary>
        /// Get the command name that's embedded in the command line
        /// </summary>
        /// <param name="cmdLine"></param>
        /// <returns></returns>
        public ICLICommandInfo GetCommandName(CommandLine.CommandLine cmdLine)
        {
            string commandName;
            // Help mode is decided from the global singleton command line, not from cmdLine, so
            // RunCommand with its own line still follows the global Help state.
            if (StringComparer.InvariantCultureIgnoreCase.Compare(CommandLine.CommandLine.Instance["Command"].Value, "Help") == 0
                || CommandLine.CommandLine.Instance.ContainsKey("Help"))
            {
                commandName = "Help";
            }
            else
            {
                commandName = cmdLine["Command"].Value;
            }

            ICLICommandInfo ci = null;

            try
            {
                // Command names are matched ignoring case; when nothing matches, the exception
                // from First is wrapped as CommandNotFoundException.
                ci = Commands.Where((command) =>
                {
                    return command.Name.Equals(commandName, StringComparison.InvariantCultureIgnoreCase);
                }).First();
            }
            catch (Exception ex)
            {
                throw new CommandNotFoundException(string.Format("Unable to find command: {0}", commandName), ex);
            }
            return ci;
        }
        /// <summary>
        /// Execute the command specified in the command line
        /// </summary>
        public void ProcessCommand()
        {
            ICLICommandInfo ci = GetCommandName(CommandLine.CommandLine.Instance);
            ProcessCommand(ci, CommandLine.CommandLine.Instance);
        }

        public void ProcessCommand(ICLICommandInfo ci, CommandLine.CommandLine cmdLine)
        {
            ICLICommand command = ci.GetCommandObject();
            // GetCommandObject throws rather than return null, so this check only matters for
            // other ICLICommandInfo types.
            if (command != null)
            {
                command.CmdLine = cmdLine;
                command.Execute();
            }
        }

        /// <summary>
        /// Parse and Execute the specified command string
        /// </summary>
        /// <param name="cmdLineStr"></param>
        public void RunCommand(String cmdLineStr)
        {
            // Blank lines and lines starting with ';' are ignored, so a script file can hold
            // comments.
            string commandLine = cmdLineStr.Trim();

            // If there's nothing to process, exit
            if (commandLine.Length == 0)
            {
                return;
            }

            // Skip comments.
            if (commandLine.StartsWith(";"))
            {
                return;
            }

            // A new CommandLine is used for each call, so options from one script line never leak
            // into the next.
            var cmdLine = new CommandLine.CommandLine();
            Instance.ParseCommandLine(CommandLine.CommandLine.Split(commandLine), cmdLine);

            var cmdName = Instance.GetCommandName(cmdLine);
            Instance.ProcessCommand(cmdName, cmdLine);
        }
    }

}
