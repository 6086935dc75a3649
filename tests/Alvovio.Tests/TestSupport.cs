/*
 * Test helpers for the logging code: a log writer that records every message at or above its own
 * severity, a text writer whose Flush sleeps, and static helpers for temporary directories,
 * capture writers and polling. Capture registers writers on the shared LogSingleton and changes
 * its severity, and the assembly attribute runs all tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Alvovio.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alvovio.Tests
{
    /// <summary>
    /// Collects the messages that reach the log writers.
    /// </summary>
    class CapturingWriter : LogWriterImpl
    {
        public readonly List<ILogMessage> Messages = new List<ILogMessage>();

        public override void Instance_OnMessage(object sender, ILogMessage ea)
        {
            // Null messages are dropped, and a message is kept only when its type's integer value
            // is at least this writer's severity.
            if (ea != null && (int)ea.MessageType >= _Severity)
            {
                lock (Messages) Messages.Add(ea);
            }
        }

        public List<string> Texts()
        {
            // Taken under the same lock as Add, and ConvertAll returns a new list.
            lock (Messages) return Messages.ConvertAll(m => m.Message);
        }
    }

    /// <summary>
    /// A text writer whose Flush takes a while, as a disk's can.
    /// </summary>
    class SlowFlushWriter : StringWriter
    {
        public override void Flush()
        {
            Thread.Sleep(5);
        }
    }

    static class TestSupport
    {
        public static string TempDir()
        {
            // A "N" GUID gives each call its own directory.
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Adds a capturing writer under a fresh name, everything enabled.
        /// </summary>
        public static CapturingWriter Capture(LogMessageLevels severity = LogMessageLevels.VerboseData)
        {
            // This changes the singleton for every later test, while the writer filters with its
            // own severity.
            LogSingleton.Instance.Severity = LogMessageLevels.VerboseData;
            CapturingWriter writer = new CapturingWriter { Severity = severity };
            // A new GUID name on each call registers a separate writer.
            LogSingleton.Instance.AddLogWriter(Guid.NewGuid().ToString(), writer);
            return writer;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, then asserts so a timeout fails
            // the test.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }
    }
}
