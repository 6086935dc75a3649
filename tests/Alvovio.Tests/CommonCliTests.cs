/*
 * Checks the command-line layer in two ways. Run starts CommonExample.exe under mono in a child
 * process, and the tests assert its exit code and console output for help, batch files, unknown
 * commands and the global options. The rest runs in this process: CommandInfoAttribute, parsing
 * and validating with CommandLine, and text wrapping with TextHelper. Each Run is a fresh process,
 * so no CLI state carries over from one call to the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Alvovio.CCS.Common.CLI;
using Alvovio.CCS.Common.CLI.Attributes;
using Alvovio.CCS.Common.CommandLine;
using Alvovio.CCS.Common.Text;
using Xunit;

namespace Alvovio.Tests
{
    public class CommonCliTests
    {
        /// <summary>
        /// Command info of a type outside the Common library.
        /// </summary>
        public class GreetInfo : CommandInfo
        {
            /// <summary>
            /// The test further down expects this info's Name to be "Greet".
            /// </summary>
            public GreetInfo() : base(typeof(CommonExample.GreetCommand).AssemblyQualifiedName) { }
        }

        /// <summary>
        /// One run of the Common example, a program whose Main hands its arguments to the CLI
        /// (the CLI reads the program's own assembly, so it runs in a process of its own).
        /// </summary>
        static int Run(out string output, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonExample.exe");
            // Only the exe path is quoted and the arguments are joined with single spaces, so a
            // test that needs an argument kept whole must pass its own quotes, as
            // UnknownCommandExitsWithOne does.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(start))
            {
                // Standard output is read to its end before WaitForExit, so the child cannot stall
                // on a full output pipe while this waits.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void HelpShowsBasicCommandOptionAndSingleCommandHelp()
        {
            string output;
            // Plain "help" must list the help commands hint and exit with 0.
            Assert.Equal(0, Run(out output, "help"));
            Assert.Contains("help commands", output);

            Assert.Equal(0, Run(out output, "help", "commands"));
            Assert.Contains("Batch", output);
            Assert.Contains("Executes a series of", output);

            Assert.Equal(0, Run(out output, "help", "options"));
            Assert.Contains("/Silent", output);
            Assert.Contains("/NoBanner", output);

            Assert.Equal(0, Run(out output, "help", "batch", "/nobanner"));
            Assert.Contains("Batch -- Executes a series of", output);
            Assert.Contains("/File", output);

            // Ping has no [Command] and its type name does not end in "Command".
            Assert.Equal(0, Run(out output, "help", "ping", "/nobanner"));
            Assert.Contains("Ping -- Answers Pong.", output);
            Assert.Equal(0, Run(out output, "help", "all", "/nobanner"));
            Assert.Contains("Ping -- Answers Pong.", output);
        }

        [Fact]
        public void BatchRunsEachLineOfItsFile()
        {
            string file = Path.Combine(TestSupport.TempDir(), "commands.txt");
            // The file mixes a ";" comment line, a blank line and a command with two spaces before
            // its option; the asserts below expect exit 0 with the output of both real commands.
            File.WriteAllLines(file, new[] { "; a comment", "", "help commands", "greet  /name=Ada" });
            string output;
            Assert.Equal(0, Run(out output, "batch", "/file=" + file, "/nobanner"));
            Assert.Contains("Executes a series of", output);
            Assert.Contains("Hello, Ada!", output);

            // A batch file that does not exist gives exit code 1 and the "Could not find" message.
            Assert.Equal(1, Run(out output, "batch", "/file=" + file + ".missing"));
            Assert.Contains("Could not find batch command file", output);
        }

        [Fact]
        public void UnknownCommandExitsWithOne()
        {
            string output;
            // The /command= key names the command instead of a leading word.
            Assert.Equal(1, Run(out output, "/command=nosuchcommand"));
            Assert.Contains("Unable to find command", output);
            // The quotes keep the argument whole through the shell. The message must echo "{x}"
            // exactly, so the name is not treated as a format placeholder.
            Assert.Equal(1, Run(out output, "\"/command={x}\""));
            Assert.Contains("Unable to find command: {x}", output);
        }

        [Fact]
        public void GlobalOptionsChangeTheRun()
        {
            string output;
            Assert.Equal(0, Run(out output, "greet", "/name=Ada"));
            Assert.Contains("Common Example 1.0.0.0", output);
            Assert.Contains("Copyright (c) Alvovio", output);
            Assert.Contains("Hello, Ada!", output);
            Assert.Equal(0, Run(out output, "greet", "/nologo"));
            Assert.Equal("Hello, World!", output.Trim());
            // /nologo leaves only the greeting; /quiet leaves no output at all.
            Assert.Equal(0, Run(out output, "greet", "/quiet"));
            Assert.Equal("", output);
            // Boolean options given as =false and a known culture still run with exit 0; an
            // unknown culture gives exit 1.
            Assert.Equal(0, Run(out output, "greet", "/nb", "/debug=false", "/step=false", "/culture=de-DE"));
            Assert.Equal(1, Run(out output, "greet", "/culture=xx-NOPE"));
        }

        [Fact]
        public void CommandInfoAttributeCreatesInfoOfTheGivenType()
        {
            Assert.Equal("Greet", new CommandInfoAttribute(typeof(GreetInfo)).Info.Name);
        }

        [Fact]
        public void CommandLineParsesKeysSwitchesQuotesAndRepeats()
        {
            CommandLine line = new CommandLine();
            // "h" is an alias of Host.
            line.AddParameterHint(CommandLineParameterType.Required, "Host", new[] { "h" }, null);
            // The -verbose switch has no value and reads back as "True". /Tag and /tag land under
            // one key, whatever the case, with both values in order.
            line.Parse("/h=\"app server\" -verbose /Tag=a /tag=b");
            Assert.Equal("app server", line["Host"].Value);
            Assert.Equal("True", line["Verbose"].Value);
            Assert.Equal(new[] { "a", "b" }, line["tag"].Values);
            Assert.True(line.Validate());

            // A long key followed by an unmatched quote must finish parsing within five seconds.
            Assert.True(Task.Run(() => new CommandLine().Parse(new[] { "/aaaaaaaaaaaaaaaaaaaaaaaaaa\"b" })).Wait(5000));

            CommandLine missing = new CommandLine();
            // A required parameter with no aliases that never appears makes Validate throw, not
            // return false.
            missing.AddParameterHint(CommandLineParameterType.Required, "File", new string[0], null);
            Assert.Throws<MissingRequiredCommandLineException>(() => missing.Validate());
        }

        [Fact]
        public void TextIsWrappedToTheConsoleWidth()
        {
            // The asserts here show that lines stay at most width − 1 characters. "  one two
            // three" would be 15 characters, over the 13 allowed, so "three" starts the next line.
            string text = TextHelper.FormatTextForConsole("one two three four five six", 14, 2);
            Assert.Equal(new[] { "  one two", "  three four", "  five six" }, text.Replace("\r", "").Split('\n'));
            // A word too long for a line is cut into pieces of width − indent − 1 characters: 8 −
            // 3 − 1 = 4, giving "abcd" and "efgh".
            Assert.Equal("   abcd\n   efgh", TextHelper.FormatTextForConsole("abcdefgh", 8, 3).Replace("\r", ""));
            // A width of 0 gives the indented text with no wrapping.
            Assert.Equal("  short", TextHelper.FormatTextForConsole("short", 0, 2));
            string word = new string('w', 50);
            // Width 24 with no indent lets 23 characters per line. "ab" stays alone, and the
            // 50-character word splits into 23, 23 and 4.
            Assert.Equal(new[] { "ab", word.Substring(0, 23), word.Substring(23, 23), word.Substring(46) },
                TextHelper.FormatTextForConsole("ab " + word, 24, 0).Replace("\r", "").Split('\n'));
        }
    }
}
