// The Logging example: writes records of several levels to a log file and to the console, as the
// settings in LoggingExample.exe.config say (file from Verbose up, console from Warning up). With
// /wait it first waits for that file to be edited.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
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

            if (args.Length == 1 && args[0] == "/wait")
            {
                // The records below then follow the settings as edited while this waits.
                ManualResetEvent changed = new ManualResetEvent(false);
                LogSingleton.LogSettings.OnLogSettingsChange += delegate { changed.Set(); };
                Console.WriteLine("Waiting for {0} to change", AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                changed.WaitOne();
                Console.WriteLine("OnLogSettingsChange: Log.Severity is now {0}", LogSingleton.Instance.Severity);
            }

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
