/*
 * Exercises assorted Common library helpers end to end: log helpers and exception formatting
 * through the shared log singleton, hashing and certificate-subject rules, performance counter
 * sampling, the internal process launcher reached by reflection, and image, memory-size and
 * cross-thread WinForms helpers. Each test checks only observable results, such as captured log
 * records, returned strings or sizes. Log output is asserted after LogSingleton.Instance.Flush,
 * because writers get their records when the queue is drained.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Alvovio.CCS.Common.Certificate;
using Alvovio.CCS.Common.Exceptions;
using Alvovio.CCS.Common.Logging;
using Alvovio.CCS.Common.PerformanceMonitoring;
using Alvovio.CCS.Common.Security;
using Alvovio.CCS.Common.UI;
using Alvovio.Logging;
using Xunit;

namespace Alvovio.Tests
{
    public class CommonMiscTests
    {
        [Fact]
        public void LogHelpersWriteToTheirCategoriesAndFilters()
        {
            CapturingWriter writer = TestSupport.Capture();
            // The assertions expect Summary and Details output for "Helper" while this scope is
            // open, but no Debug output.
            using (new ConfigurableLogHelper("Helper", ConfigurableLogHelper.MessageType.Summary | ConfigurableLogHelper.MessageType.Details))
            {
                LogHelper helper = new LogHelper("Helper");
                helper.Summary.Message("summary line");
                helper.Details.Message("details line");
                helper.Debug.Message("debug line");

                LoggedListFacade<string> list = new LoggedListFacade<string>("Helper", new List<string>());
                list.Add("x");
                Assert.Equal("x", list[0]);
                // Null entries are allowed: after "x" and null, null sits at index 1 and can be
                // removed again.
                list.Add(null);
                Assert.Equal(1, list.IndexOf(null));
                Assert.True(list.Remove(null));
            }
            // This runs after the scope closes, and the output is expected to hold a "START:
            // Block" record that carries the body.
            new LogHelper("Helper").Debug.VerboseTextBlock("Block", "body");
            // The inner exception is expected in its own record that mentions "InnerException of
            // System.Exception" and the inner message.
            ExceptionHelper.LogException(LogSingleton.Instance["Helper"], new Exception("outer", new InvalidOperationException("inner")), "ignored");
            // The format arguments come from a function, and the rendered text "built 1 2" must be
            // followed by the exception's message.
            LogSingleton.Instance["Helper"].Error(new Exception("lazy"), "built {0} {1}", () => new object[] { 1, 2 });
            LogSingleton.Instance.Flush();

            List<string> texts = writer.Texts();
            Assert.Contains("summary line", texts);
            Assert.Contains("details line", texts);
            Assert.DoesNotContain("debug line", texts);
            // Even with Summary and Details on, the list facade's operations leave no "::Add"
            // text.
            Assert.DoesNotContain(texts, t => t.Contains("::Add"));
            Assert.Contains(texts, t => t.Contains("START: Block") && t.Contains("body"));
            Assert.Contains(texts, t => t.StartsWith("built 1 2") && t.Contains("lazy"));
            Assert.Contains(writer.Messages, m => m.Message.Contains("InnerException of System.Exception") && m.Message.Contains("inner"));
            // The chain is outer, inner, outer, and the repeated "outer" at the end appears only
            // once, so the reason message has two "> " lines, each ending in a newline.
            Assert.Equal("> outer" + Environment.NewLine + "> inner" + Environment.NewLine,
                ExceptionHelper.GetReasonMessage(new Exception("outer", new Exception("inner", new Exception("outer")))));
        }

        [Fact]
        public void HashesAndCertificateSubjects()
        {
            string expected;
            using (SHA256 sha = SHA256.Create())
            {
                // Reference value: SHA-256 of the input's UTF-16 bytes as uppercase hex. The
                // comparison ignores case, so this also fixes UTF-16 as the helper's default
                // encoding.
                expected = string.Concat(sha.ComputeHash(Encoding.Unicode.GetBytes("secret")).Select(b => b.ToString("X2")));
            }
            Assert.Equal(expected, HashHelper.CreateHash("secret", HashHelper.HashType.SHA2_256), StringComparer.OrdinalIgnoreCase);
            // SHA-512 yields 64 bytes, which makes 128 hex characters.
            Assert.Equal(128, HashHelper.CreateHash("secret", HashHelper.HashType.SHA2_512).Length);
            string salted = HashHelper.CreateHash("secret", HashHelper.HashType.SHA2_256, Encoding.UTF8, true);
            // With the salt flag set, two hashes of the same input are expected to differ.
            Assert.NotEqual(salted, HashHelper.CreateHash("secret", HashHelper.HashType.SHA2_256, Encoding.UTF8, true));

            Assert.True(CertUtils.IsValidCertificateSubject("CN=host.example, O=Alvovio (EU)"));
            Assert.False(CertUtils.IsValidCertificateSubject("CN=host_1;x"));
            // The underscore and the semicolon are each replaced with a hyphen, so "CN=host_1;x"
            // becomes "CN=host-1-x".
            Assert.Equal("CN=host-1-x", CertUtils.ReplaceInvalidCharactersForCertificateSubject("CN=host_1;x"));
        }

        [Fact]
        public void PerformanceMonitorSamplesCounters()
        {
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                // The monitor samples in the background, which the WaitFor below relies on, and
                // the stop event is set once the test is done.
                PerformanceMonitor monitor = new PerformanceMonitor(stop, TimeSpan.FromMilliseconds(50));
                PerformanceCounterStatistics stats = new PerformanceCounterStatistics(new PerformanceCounter("Process", "Working Set", Process.GetCurrentProcess().Id.ToString()), 3);
                monitor.AddCounter("ws", stats);
                // A second registration under the same name is rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => monitor.AddCounter("ws", stats));
                // Polls until background sampling has fed the statistics with real readings.
                TestSupport.WaitFor(() => stats.MinValue > 0 && stats.MaxValue < double.MaxValue && stats.MovingAverageValue > 0);
                Assert.True(stats.MinValue <= stats.CurrentValue && stats.CurrentValue <= stats.MaxValue);
                Assert.Same(stats, monitor.GetCounter("ws"));
                Assert.True(monitor.RemoveCounter("ws"));
                stop.Set();
            }
        }

        /// <summary>
        /// One run of /bin/sh through the Common library's internal process launcher.
        /// </summary>
        static string RunShell(object launcher, string script)
        {
            // The script is wrapped in double quotes so sh receives it as the single argument of
            // -c. The last slot is the output parameter, which reflection writes back into this
            // array.
            object[] args = { "/bin/sh", "-c \"" + script + "\"", Environment.CurrentDirectory, null };
            // RunProgram is expected to return 0 for these scripts.
            Assert.Equal(0, launcher.GetType().GetMethod("RunProgram").Invoke(launcher, args));
            return args[3].ToString();
        }

        [Fact]
        public void ProcessLauncherReturnsEveryLineOfEachRun()
        {
            // The launcher type is not public, so it is looked up in the assembly that holds
            // LogHelper and created with a non-public constructor allowed.
            Type type = typeof(LogHelper).Assembly.GetType("Alvovio.CCS.Common.ProcessIO.ProcessLauncher");
            object launcher = Activator.CreateInstance(type, true);
            type.GetProperty("ManuallyRedirectStdErrToStdOut").SetValue(launcher, false);

            // All 2000 lines, each followed by a newline, must come back in order, with none lost
            // or joined.
            Assert.Equal(string.Concat(Enumerable.Range(1, 2000).Select(i => i + Environment.NewLine)), RunShell(launcher, "seq 1 2000"));
            // Cancelling between runs must not spoil the next run, which must still return its
            // full output even though it only writes after a short sleep.
            type.GetMethod("CancelProcess").Invoke(launcher, null);
            Assert.Equal("after cancel" + Environment.NewLine, RunShell(launcher, "sleep 0.2; echo after cancel"));
        }

        static Bitmap WithResolution(Bitmap image)
        {
            image.SetResolution(96, 96);
            return image;
        }

        [Fact]
        public void UiHelpersScaleFormatAndMarshal()
        {
            // Mono makes a bitmap in memory with 0 DPI, which the scaled copy can't take over.
            using (Bitmap image = new Bitmap(40, 20))
            using (Image half = GraphicsHelper.ScaleImage(WithResolution(image), 0.5f))
            using (Bitmap overlay = new Bitmap(10, 10))
            using (Image combined = GraphicsHelper.OverlayImage(image, overlay, new Point(5, 5), 1f))
            {
                // 40 x 20 scaled by 0.5 gives 20 x 10, while the overlay result keeps the base
                // image's size.
                Assert.Equal(new Size(20, 10), half.Size);
                Assert.Equal(image.Size, combined.Size);
            }
            using (Bitmap indexed = new Bitmap(40, 20, System.Drawing.Imaging.PixelFormat.Format8bppIndexed))
            {
                // An 8-bit indexed image is expected to yield null rather than an exception.
                Assert.Null(GraphicsHelper.ScaleImage(WithResolution(indexed), 0.5f));
            }
            // 1536 bytes is 1.5 KB, and the expected strings use the current culture's N1 format.
            Assert.Equal(string.Format("{0:N1} KB", 1.5), UIHelper.MemoryToString(1536));
            // 2048 times 1073741824 bytes still prints as GB, so GB is the largest unit reached
            // here.
            Assert.Equal(string.Format("{0:N1} GB", 2048.0), UIHelper.MemoryToString(2048.0 * 1073741824));

            string result = null;
            // WinForms needs a single-threaded-apartment thread that runs a message loop. The form
            // lives on such a thread and is closed from a worker thread.
            Thread ui = new Thread(() =>
            {
                using (Form form = new Form { Text = "ui form" })
                {
                    form.Load += (s, e) =>
                    {
                        using (new WaitCursor())
                        {
                            Assert.Equal(Cursors.WaitCursor, Cursor.Current);
                        }
                        new Thread(() =>
                        {
                            // Reading form.Text from a worker thread goes through
                            // ExecuteOnControlThread, which is expected to return the title "ui
                            // form".
                            result = UIHelper.ExecuteOnControlThread(form, () => form.Text);
                            // Closing the form ends Application.Run, so the UI thread can finish
                            // and the Join below returns.
                            UIHelper.ExecuteOnControlThread(form, new MethodInvoker(form.Close));
                        }).Start();
                    };
                    Application.Run(form);
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // The wait is bounded so that a stuck message loop fails the test instead of hanging
            // it.
            Assert.True(ui.Join(20000));
            Assert.Equal("ui form", result);
        }
    }
}
