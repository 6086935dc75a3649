using System;
using System.IO;
using Alvovio.Logging;
using Xunit;

namespace Alvovio.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void CategoryLoggerWritesToTextWriter()
        {
            StringWriter sw = new StringWriter();
            LogSingleton.Instance.Severity = LogMessageLevels.Verbose;
            LogSingleton.Instance.AddLogWriter("tw", new TextWriterLogger(sw));
            LogSingleton.Instance["Cat"].Message("hello {0}", 42);
            LogSingleton.Instance.Flush();
            Assert.Contains("hello 42", sw.ToString());
        }
    }
}
