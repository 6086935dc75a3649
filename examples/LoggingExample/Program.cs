// The Logging example: writes records of several levels to a log file and to the console, as the
// settings in LoggingExample.exe.config say (file from Verbose up, console from Warning up).
using System;
using System.IO;
using System.Reflection;
using Alvovio.Logging;

[assembly: AssemblyVersion("1.0.0.0")]

namespace LoggingExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            LogSingleton.Instance.AddLogWriter(new ConsoleLogger());
            LogSingleton.Instance.SetupLogConfiguration((ILogConfiguration)LogSingleton.LogSettings);
            AssemblyName program = typeof(Program).Assembly.GetName();
            LogSingleton.Instance.SetProductVersionInfo(program.Name, program.Version);

            ILogger log = LogSingleton.Instance["Example"];
            log.Verbose("verbose record");
            log.Message("information record");
            log.Warning("warning record");
            log.Error("error record");
            LogSingleton.Instance.Flush();

            FileLogger file = (FileLogger)LogSingleton.Instance.GetLogWriter(typeof(FileLogger).Name);
            file.Dispose();
            foreach (string path in Directory.GetFiles(file.LogDirectory, file.BaseFilename + ".*"))
            {
                Console.WriteLine("{0}:", path);
                Console.WriteLine(File.ReadAllText(path));
            }
            return 0;
        }
    }
}
