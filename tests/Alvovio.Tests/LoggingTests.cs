/*
 * Checks the logging library through the process-wide LogSingleton: level and category filtering,
 * file rollover, purging and attachments, console, text, trace and event-log writers, scope
 * loggers, flushing, counting, and settings from the config file or the environment. Records are
 * queued and reach writers on Flush, so every output assertion comes after a Flush. The singleton
 * is shared across tests, so most tests remove the writers they add and put edited settings back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Alvovio.Logging;
using Alvovio.Logging.CustomEventLog;
using Alvovio.Logging.Utility;
using Xunit;

namespace Alvovio.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void CategoryLoggersFilterByLevelAndCategory()
        {
            CapturingWriter all = TestSupport.Capture();
            // A second capture at Warning shows the per-writer level applied on top of the global
            // one.
            CapturingWriter warnings = TestSupport.Capture(LogMessageLevels.Warning);
            LogSingleton.Instance.Severity = LogMessageLevels.Information;
            // Verbose is below the global Information level, so no writer sees this record.
            LogSingleton.Instance["Cat"].Verbose("hidden by the global level");
            LogSingleton.Instance["Cat"].Message("info {0}", 1);
            LogSingleton.Instance["Cat"].Error("error {0}", 2);

            // A category listed in the filter string is dropped, and clearing the string lets it
            // through again.
            LogSingleton.Instance.CategoryFilterString = "Noisy";
            LogSingleton.Instance["Noisy"].Error("filtered category");
            LogSingleton.Instance.CategoryFilterString = "";
            // With an enabled list set, only listed categories log: "Other" is dropped and "Only"
            // passes.
            LogSingleton.Instance.CategoryEnabledString = "Only";
            LogSingleton.Instance["Other"].Error("not enabled");
            LogSingleton.Instance["Only"].Error("enabled");
            LogSingleton.Instance.CategoryEnabledString = "";
            // A message with no format arguments keeps its braces, and the exception is appended
            // after " : ", as the expected text below shows.
            LogSingleton.Instance["Cat"].Error(new ApplicationException("boom"), "braces {kept}");
            LogSingleton.Instance.Flush();

            Assert.Equal(new[] { "info 1", "error 2", "enabled", "braces {kept} : System.ApplicationException: boom" }, all.Texts());
            // The Warning writer gets the same records minus the informational one.
            Assert.Equal(new[] { "error 2", "enabled", "braces {kept} : System.ApplicationException: boom" }, warnings.Texts());
        }

        [Fact]
        public void FileLoggerRollsOverPurgesAndAttaches()
        {
            string dir = TestSupport.TempDir();
            // 100 records per file and at most 5 historical files.
            FileLogger file = new FileLogger("rolling") { LogDirectory = dir, MaxLogfileRecords = 100, MaxHistoricalLogfileCount = 5, Severity = LogMessageLevels.Verbose };
            LogSingleton.Instance.Severity = LogMessageLevels.Verbose;
            LogSingleton.Instance.AddLogWriter("rolling", file);
            ILogger log = LogSingleton.Instance["Roll"];
            // 250 records at 100 per file fill two files and start a third, which gives the 3
            // files checked below.
            for (int i = 0; i < 250; i++)
            {
                log.Message("record {0}", i);
            }
            string attachment = Path.Combine(TestSupport.TempDir(), "note.txt");
            File.WriteAllText(attachment, "attached");
            // The attachment is copied into a "rolling_attachments" folder beside the logs, and
            // with false the source file stays in place.
            log.Attach(attachment, false);
            LogSingleton.Instance.Flush();

            string[] files = Directory.GetFiles(dir, "rolling.*.csv");
            Assert.Equal(3, files.Length);
            string all = string.Join("\n", files.Select(File.ReadAllText));
            Assert.Contains("record 0", all);
            Assert.Contains("record 249", all);
            Assert.Equal("attached", File.ReadAllText(Path.Combine(dir, "rolling_attachments", "note.txt")));
            Assert.True(File.Exists(attachment));

            // 850 records in all would make 9 files. Purging keeps the count at 6 or fewer, and
            // WaitFor lets the purge finish after the flush.
            for (int i = 0; i < 600; i++)
            {
                log.Message("more {0}", i);
            }
            LogSingleton.Instance.Flush();
            TestSupport.WaitFor(() => Directory.GetFiles(dir, "rolling.*.csv").Length <= 6);
            LogSingleton.Instance.RemoveLogWriter("rolling");
            file.Dispose();
        }

        [Fact]
        public void FileLoggerWithSizeLimitAndNoFlushIntervalKeepsEveryRecord()
        {
            string dir = TestSupport.TempDir();
            // This combines a size limit of 1 with no flush interval, and all three records must
            // still reach a single file, the last one included.
            FileLogger file = new FileLogger("unflushed") { LogDirectory = dir, MaxLogfileSize = 1, MaxRecordsBetweenFlushes = 0, Severity = LogMessageLevels.Verbose };
            LogSingleton.Instance.Severity = LogMessageLevels.Verbose;
            LogSingleton.Instance.AddLogWriter("unflushed", file);
            for (int i = 0; i < 3; i++)
            {
                LogSingleton.Instance["Unflushed"].Message("kept {0}", i);
            }
            LogSingleton.Instance.Flush();
            LogSingleton.Instance.RemoveLogWriter("unflushed");
            file.Dispose();

            // Single also proves that only one file was written.
            Assert.Contains("kept 2", File.ReadAllText(Directory.GetFiles(dir).Single()));
        }

        [Fact]
        public void ConsoleTextAndTraceWritersWriteRenderedLines()
        {
            StringWriter text = new StringWriter();
            StringWriter console = new StringWriter();
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            TextWriter stdout = Console.Out;
            // Console output is redirected and then restored in finally, so the console writers
            // can be read back without touching the real console.
            Console.SetOut(console);
            try
            {
                LogSingleton.Instance.Severity = LogMessageLevels.Verbose;
                // Each writer has its own level: text at Warning, both console writers at Verbose
                // and trace at Error.
                LogSingleton.Instance.AddLogWriter("text", new TextWriterLogger(text) { Severity = LogMessageLevels.Warning });
                LogSingleton.Instance.AddLogWriter("console", new ConsoleLogger { Severity = LogMessageLevels.Verbose });
                LogSingleton.Instance.AddLogWriter("color", new Alvovio.Logging.Listeners.ConsoleColorLogger { Severity = LogMessageLevels.Verbose });
                LogSingleton.Instance.AddLogWriter("trace", new TraceLogger { Severity = LogMessageLevels.Error });
                LogSingleton.Instance["Writers"].Message("just info");
                LogSingleton.Instance["Writers"].Error("an error");
                LogSingleton.Instance.Flush();
            }
            finally
            {
                Console.SetOut(stdout);
                Trace.Listeners.Remove(listener);
                foreach (string name in new[] { "text", "console", "color", "trace" })
                {
                    LogSingleton.Instance.RemoveLogWriter(name);
                }
            }
            listener.Flush();
            Assert.DoesNotContain("just info", text.ToString());
            Assert.Contains("an error", text.ToString());
            Assert.Contains("Writers", text.ToString());
            // Both console writers write to Console.Out, so the info line appears there twice.
            Assert.Equal(2, console.ToString().Split('\n').Count(l => l.Contains("just info")));
            Assert.DoesNotContain("just info", trace.ToString());
            Assert.Contains("an error", trace.ToString());
        }

        [Fact]
        public void EventLoggersWriteToTheMachineLog()
        {
            string store = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            // Mono's local event log keeps its entries as files under the folder that follows
            // "local:", and the test scans that folder for recent writes.
            Assert.StartsWith("local:", store);
            string folder = store.Substring("local:".Length);
            // Starts one second back so that entries written in the same second as the start still
            // pass the timestamp filter.
            DateTime start = DateTime.Now.AddSeconds(-1);

            LogSingleton.Instance.Severity = LogMessageLevels.Verbose;
            // The writer is removed right after the flush so later tests do not write to the
            // machine log.
            LogSingleton.Instance.AddLogWriter("evt", new EventLogger { Severity = LogMessageLevels.Warning });
            LogSingleton.Instance["Evt"].Warning("event log warning {0}", 7);
            LogSingleton.Instance.Flush();
            LogSingleton.Instance.RemoveLogWriter("evt");
            // The first call registers the source; Mono has no EventLog.RegisterDisplayName, so
            // that first event is dropped and the next one is written.
            CustomEventLogger.LogEvent("AlvovioTestSource", 1, 42, EventLogEntryType.Warning, "registering");
            CustomEventLogger.LogEvent("AlvovioTestSource", 1, 42, EventLogEntryType.Warning, "custom value");

            string[] written = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => File.GetLastWriteTime(f) >= start).Select(File.ReadAllText).ToArray();
            Assert.Contains(written, t => t.Contains("event log warning 7"));
            Assert.Contains(written, t => t.Contains("custom value"));
        }

        [Fact]
        public void ScopeLoggersWriteEntryExitAndScopedCategory()
        {
            CapturingWriter writer = TestSupport.Capture();
            ILogger log = LogSingleton.Instance["Scopes"];
            using (new ScopeLogger(new LogMessageCategory("Scopes"), "plain {0}", 1)) { }
            using (new TimedScopeLogger(log, true, "timed")) { }
            using (CountedScopeLogger counted = new CountedScopeLogger(log, "counted")) { }
            // The class scope logger names the method on exit and prefixes its messages with " -
            // ", as the expected texts show.
            using (ClassScopeLogger scope = new ClassLogger(log, this).CreateScopeLogger("Method")) { scope.Message("inside"); }
            using (new ScopedLogMessageCategory("Pushed"))
            {
                // LogSingleton.Log uses the category pushed by the enclosing scope, "Pushed".
                LogSingleton.Log.Message("in pushed category");
            }
            LogSingleton.Instance.Flush();
            
            string[] texts = writer.Texts().ToArray();
            // Each kind of scope logger has its own entry or exit format.
            Assert.Contains(texts, t => t.StartsWith("Entering ") && t.EndsWith("plain 1"));
            Assert.Contains(texts, t => t.StartsWith("<timed; Time: "));
            Assert.Contains(texts, t => t.StartsWith("<<<<(1): counted"));
            Assert.Contains(texts, t => t.Contains("Leaving ScopeLoggersWriteEntryExitAndScopedCategory"));
            Assert.Contains(texts, t => t.EndsWith(" - inside"));
            Assert.Equal("Pushed", writer.Messages.First(m => m.Message == "in pushed category").Category.Name);

            // A flush in the middle of a scope must not reset its indent, so the records before
            // and after it both stay at level 1.
            using (new ScopeLogger(new LogMessageCategory("Scopes"), "flushed"))
            {
                LogSingleton.Log.Message("before the flush");
                LogSingleton.Instance.Flush();
                LogSingleton.Log.Message("after the flush");
            }
            LogSingleton.Instance.Flush();
            Assert.Equal(1, writer.Messages.Single(m => m.Message == "before the flush").IndentLevel);
            Assert.Equal(1, writer.Messages.Single(m => m.Message == "after the flush").IndentLevel);
        }

        [Fact]
        public void FlushReturnsOnlyOnceTheWritersHaveEveryRecord()
        {
            // A writer's flush at the end of each drain takes a while, as a disk's can; a record
            // queued meanwhile used to lose its reset.
            LogSingleton.Instance.AddLogWriter("flushing", new TextWriterLogger(new SlowFlushWriter()));
            CapturingWriter writer = TestSupport.Capture();
            // late counts the rounds where Flush returned before the capture held both records.
            // WaitFor then catches up so the next round's count is exact: round 0 expects 2 texts,
            // round 1 expects 4, and so on.
            int late = 0;
            for (int round = 0; round < 100; round++)
            {
                LogSingleton.Instance["Flush"].Message("first {0}", round);
                LogSingleton.Instance["Flush"].Message("second {0}", round);
                LogSingleton.Instance.Flush();
                late += (writer.Texts().Count < 2 * (round + 1)) ? 1 : 0;
                TestSupport.WaitFor(() => writer.Texts().Count == 2 * (round + 1));
            }
            LogSingleton.Instance.RemoveLogWriter("flushing");
            Assert.Equal(0, late);
        }

        [Fact]
        public void CounterAndWriteEventSeeEveryMessage()
        {
            // The counter is a writer that counts records by level, and the wrapped capture sees
            // records only while the wrapper scope is open.
            LogMessageCounter counter = new LogMessageCounter();
            CapturingWriter wrapped = new CapturingWriter();
            LogSingleton.Instance.Severity = LogMessageLevels.Verbose;
            LogSingleton.Instance.AddLogWriter("counter", counter);
            using (new LogDelegateWrapper(wrapped))
            {
                LogSingleton.Instance["Count"].Warning("w1");
                LogSingleton.Instance["Count"].Warning("w2");
                LogSingleton.Instance["Count"].Error("e1");
                LogSingleton.Instance.Flush();
            }
            LogSingleton.Instance["Count"].Error("after the wrapper");
            LogSingleton.Instance.Flush();
            LogSingleton.Instance.RemoveLogWriter("counter");

            Assert.Equal(2, counter.MessageCounts[LogMessageLevels.Warning]);
            // There are two errors: "e1" and the one logged after the wrapper closed.
            Assert.Equal(2, counter.MessageCounts[LogMessageLevels.Error]);
            // The wrapper closed before the last error, so it saw only the first three records.
            Assert.Equal(new[] { "w1", "w2", "e1" }, wrapped.Texts());
            counter.Reset();
            Assert.Equal(0, counter.MessageCounts[LogMessageLevels.Error]);
        }

        [Fact]
        public void ProductVersionIsRecordedInTheLogFile()
        {
            string dir = TestSupport.TempDir();
            FileLogger file = new FileLogger("version") { LogDirectory = dir, Severity = LogMessageLevels.Verbose };
            LogSingleton.Instance.AddLogWriter("version", file);
            LogSingleton.Instance["Version"].Error("first record");
            LogSingleton.Instance.SetProductVersionInfo("VersionApp", new Version(1, 2, 3, 4));
            LogSingleton.Instance.Flush();
            LogSingleton.Instance.RemoveLogWriter("version");
            file.Dispose();

            string content = File.ReadAllText(Directory.GetFiles(dir).Single());
            Assert.Contains("VersionApp", content);
            Assert.Contains("1.2.3.4", content);
        }

        [Fact]
        public void SettingsComeFromTheConfigFile()
        {
            // These writers and their values come from the test host's config file, under these
            // names.
            FileLogger file = (FileLogger)LogSingleton.Instance.GetLogWriter("FileLogger");
            TraceLogger trace = (TraceLogger)LogSingleton.Instance.GetLogWriter("TraceLogger");
            Assert.Equal("alvoviotests", file.BaseFilename);
            Assert.Equal(LogMessageLevels.Critical, trace.Severity);
        }

        [Fact]
        public void EditedConfigFileIsReappliedWhileRunning()
        {
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string original = File.ReadAllText(config);
            int changes = 0;
            // The handler counts reloads. Each edit waits for the count to rise before logging, so
            // the new level is in force.
            LogSettingsChangeHandler counter = delegate { changes++; };
            LogSingleton.LogSettings.OnLogSettingsChange += counter;
            CapturingWriter writer = TestSupport.Capture();
            try
            {
                foreach (string level in new[] { "Warning", "Verbose" })
                {
                    int before = changes;
                    // Adds a Log.Severity entry right after the opening logging element. At
                    // Warning the verbose record is dropped, and at Verbose it is kept.
                    File.WriteAllText(config, original.Replace("<logging>", "<logging><add key=\"Log.Severity\" value=\"" + level + "\" />"));
                    TestSupport.WaitFor(() => changes > before);
                    LogSingleton.Instance["Edited"].Verbose("logged at {0}", level);
                }
                LogSingleton.Instance.Flush();
                Assert.Equal(new[] { "logged at Verbose" }, writer.Texts());
            }
            finally
            {
                // Restoring the original file and waiting for its reload leaves later tests with
                // the original settings.
                int before = changes;
                File.WriteAllText(config, original);
                TestSupport.WaitFor(() => changes > before);
                LogSingleton.LogSettings.OnLogSettingsChange -= counter;
            }
        }

        [Fact]
        public void ReapplyWithoutDisableTurnsCategoryLoggersBackOn()
        {
            CapturingWriter writer = TestSupport.Capture();
            ILogger log = LogSingleton.Instance["Reapplied"];
            // Log.Disable is read from the environment when the configuration is applied, and the
            // logger obtained earlier is expected to follow each reapply.
            Environment.SetEnvironmentVariable("Log.Disable", "yes");
            LogSingleton.Instance.SetupLogConfiguration(new LogConfiguration());
            log.Error("while disabled");
            Environment.SetEnvironmentVariable("Log.Disable", null);
            LogSingleton.Instance.SetupLogConfiguration(new LogConfiguration());
            log.Error("enabled again");
            LogSingleton.Instance.Flush();
            // Only the record logged after the second reapply comes through.
            Assert.Equal(new[] { "enabled again" }, writer.Texts());
        }
    }
}
