// The Common example: a command-line tool built on the CLI framework, with two commands of its own.
using System.Reflection;
using Alvovio.CCS.Common.CLI;
using Alvovio.CCS.Common.CLI.Attributes;

[assembly: AssemblyTitle("Common Example")]
[assembly: AssemblyDescription("A command-line tool built on the CLI framework")]
[assembly: AssemblyCopyright("Copyright © Alvovio")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace CommonExample
{
    [Command("Greet")]
    [CommandType(CommandType.Normal)]
    [Summary("Greets the name given with /Name.")]
    [OptionalOption("Name", "[name]", "Who to greet.", "/Name=World")]
    public class GreetCommand : ICLICommand
    {
        public Alvovio.CCS.Common.CommandLine.CommandLine CmdLine { get; set; }

        public void Execute()
        {
            string name = CmdLine.ContainsKey("Name") ? CmdLine["Name"].Value : "World";
            CLI.Instance.WriteLine("Hello, {0}!", name);
        }
    }

    // Without [Command], the CLI names this command after its type.
    [Summary("Answers Pong.")]
    public class Ping : ICLICommand
    {
        public Alvovio.CCS.Common.CommandLine.CommandLine CmdLine { get; set; }

        public void Execute()
        {
            CLI.Instance.WriteLine("Pong");
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            return CLI.Instance.Execute(args);
        }
    }
}
